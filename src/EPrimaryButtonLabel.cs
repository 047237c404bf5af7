namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for primary button labels
    /// </summary>
    public enum EPrimaryButtonLabel
    {
        /// <summary>
        /// Install
        /// </summary>
        Install,

        /// <summary>
        /// Home
        /// </summary>
        Home,

        /// <summary>
        /// RestartNow
        /// </summary>
        RestartNow,

        /// <summary>
        /// GotIt
        /// </summary>
        GotIt
    }
}
