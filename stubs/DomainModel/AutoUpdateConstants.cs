// Stand-in for the framework's shared auto-update state (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public static class AutoUpdateConstants
    {
        /// <summary>
        /// Base address that the update feed and download paths (e.g. the hash DB's) are relative to: here the
        /// stand-in feed beside the built assembly (a file per project type that holds its latest version).
        /// </summary>
        public static string FtpServerPath { get; set; } = new Uri(Path.Combine(AppContext.BaseDirectory, "UpdateFeed") + Path.DirectorySeparatorChar).AbsoluteUri;

        /// <summary>The newer product found by the last update check; null when none.</summary>
        public static ProductDetails ProductToBeInstalled { get; set; }

        public class ProductDetails
        {
            public ProductVersion Version { get; set; }
        }

        public class ProductVersion
        {
            public int MajorVersion { get; set; }
            public int MinorVersion { get; set; }
            public int BuildNumber { get; set; }
            public int Revision { get; set; }
        }
    }
}
