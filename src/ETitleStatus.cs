namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for title status
    /// </summary>
    public enum ETitleStatus
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal,

        /// <summary>
        /// Error
        /// </summary>
        Error,

        /// <summary>
        /// Warning
        /// </summary>
        Warning
    }
}
