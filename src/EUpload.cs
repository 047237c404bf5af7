namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for upload keys
    /// </summary>
    public enum EUpload
    {
        /// <summary>
        /// Path
        /// </summary>
        Path,

        /// <summary>
        /// Action
        /// </summary>
        Action
    }
}
