namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for primary buttons
    /// </summary>
    public enum EPrimaryButton
    {
        /// <summary>
        /// None
        /// </summary>
        None,

        /// <summary>
        /// RunAll
        /// </summary>
        RunAll,

        /// <summary>
        /// RunNow
        /// </summary>
        RunNow,

        /// <summary>
        /// HwFixNow
        /// </summary>
        HwFixNow,

        /// <summary>
        /// Skip
        /// </summary>
        Skip,

        /// <summary>
        /// ManualCase
        /// </summary>
        ManualCase,

        /// <summary>
        /// UpdateAvilable
        /// </summary>
        UpdateAvilable,

        /// <summary>
        /// InternetFiXNow
        /// </summary>
        InternetFiXNow,

        /// <summary>
        /// VirusFixNow
        /// </summary>
        VirusFixNow,

        /// <summary>
        /// Ok
        /// </summary>
        Ok
    }
}
