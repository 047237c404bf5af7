namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for last scan state
    /// </summary>
    public enum LastScanState
    {
        /// <summary>
        /// Success
        /// </summary>
        Success,

        /// <summary>
        /// Warning
        /// </summary>
        Warning,

        /// <summary>
        /// Danger
        /// </summary>
        Danger,

        /// <summary>
        /// Default
        /// </summary>
        Default
    }
}
