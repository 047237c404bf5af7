// Stand-in for the framework's directory helpers (Utilities).
namespace Torritix.DordeTor.Client.Utilities
{
    public static class DirectoryUtility
    {
        /// <summary>The files directly in the folder whose extension is the given one (".exe" or "exe").</summary>
        public static FileInfo[] GetFileInfos(string folderPath, string extension)
        {
            return new DirectoryInfo(folderPath).GetFiles("*." + extension.TrimStart('*', '.'));
        }
    }
}
