namespace Torritix.DordeTor.Client.Plugin.UICore
{
    ///<Summary>
    ///Values for install progress.
    /// </summary
    public enum EInstallProgressValues
    {
        /// <summary>
		/// Value of Minimum
		/// </summary>
		Minimum = 0,

        /// <summary>
        /// Value of Maximum
        /// </summary>
        Maximum = 100,

		/// <summary>
		/// Value of CurrentStepSecond
		/// </summary>
		CurrentStepSecond = 2,

		/// <summary>
		/// Value of CurrentStepfirst
		/// </summary>
		CurrentStepFirst = 1,

        /// <summary>
        /// Value of CurrentStepThird
        /// </summary>
        CurrentStepThird = 3,

        /// <summary>
        /// Value of FinalStep
        /// </summary>
        FinalStep = 4
    }
}
