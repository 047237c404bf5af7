namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for feature pages
    /// </summary>
    public enum FeaturePage
    {
        /// <summary>
        /// About
        /// </summary>
        About,

        /// <summary>
        /// Init
        /// </summary>
        Init,

        /// <summary>
        /// Home
        /// </summary>
        Home,

        /// <summary>
        /// TroubleShooting
        /// </summary>
        TroubleShooting,

        /// <summary>
        /// Settings
        /// </summary>
        Settings,

        /// <summary>
        /// GetSupport
        /// </summary>
        GetSupport,

        /// <summary>
        /// History
        /// </summary>
        History,

        /// <summary>
        /// SreOptimization
        /// </summary>
        SreOptimization,

        /// <summary>
        /// None
        /// </summary>
        None
    }
}
