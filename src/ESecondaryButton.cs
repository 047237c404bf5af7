namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for secondary buttons
    /// </summary>
    public enum ESecondaryButton
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// AllowOptimization
        /// </summary>
        AllowOptimization,

        /// <summary>
        /// Skip
        /// </summary>
        Skip,

        /// <summary>
        /// NotNow
        /// </summary>
        NotNow,

        /// <summary>
        /// Ok
        /// </summary>
        Ok
    }
}
