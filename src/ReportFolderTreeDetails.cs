namespace Torritix.DordeTor.Client.Plugin.UICore
{
    /// <summary>
    /// Enum for report folder tree details
    /// </summary>
    public enum ReportFolderTreeDetails
    {
        /// <summary>
        /// RootDirectory
        /// </summary>
        RootDirectory,

        /// <summary>
        /// Category
        /// </summary>
        Category
    }
}
