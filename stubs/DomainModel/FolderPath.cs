// Stand-in for the framework's well-known folder and file path helper (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <summary>
    /// Builds the path of a feature's folder or executable under the base directory the caller
    /// passes (install bin dir, program data dir or SRE data dir).
    /// </summary>
    public static class FolderPath
    {
        public static string GetFolderPath(EFeaurePath feature, string baseDirectory)
        {
            return Path.Combine(baseDirectory ?? string.Empty, feature switch
            {
                EFeaurePath.Certificate => "Certificates",
                EFeaurePath.SADataPath => "Data",
                _ => throw new ArgumentOutOfRangeException(nameof(feature), feature, "Not a folder feature")
            });
        }

        public static string GetExecutableFilePath(EFeaurePath feature, string baseDirectory)
        {
            return Path.Combine(baseDirectory ?? string.Empty, feature switch
            {
                EFeaurePath.Installer => "DordeTorInstaller.exe",
                EFeaurePath.OSR_UIPLUGIN => "OSRecoveryPlugin.exe",
                _ => throw new ArgumentOutOfRangeException(nameof(feature), feature, "Not an executable feature")
            });
        }

        public static string GetSREPath(EFeaurePath feature, string sreDirectory)
        {
            return Path.Combine(sreDirectory ?? string.Empty, feature switch
            {
                EFeaurePath.HashDB => "HashDB",
                _ => throw new ArgumentOutOfRangeException(nameof(feature), feature, "Not an SRE feature")
            });
        }
    }
}
