namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for secondary button labels
    /// </summary>
    public enum ESecondaryButtonLabel
    {
        /// <summary>
        /// Back
        /// </summary>
        Back,

        /// <summary>
        /// Cancel
        /// </summary>
        Cancel,

        /// <summary>
        /// RestartLater
        /// </summary>
        RestartLater,

        /// <summary>
        /// None
        /// </summary>
        None
    }
}
