// Stand-in for the framework's auto-update checker (AutoUpdateUtilities): asks the update feed (a file per project type, or a server) for the latest version.
using System.Net;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.AutoUpdateUtilities
{
    public class AutoUpdate : IAutoUpdate
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(AutoUpdate));

        /// <summary>
        /// The feed answers {FtpServerPath}{projectType} with the latest version ("1.2.3.4");
        /// the installed version is currentVersion, or the registry's when that is empty.
        /// </summary>
        public bool CheckForAutoUpdate(string currentVersion, string projectType, string registryVersion, IWebProxy proxy)
        {
            AutoUpdateConstants.ProductToBeInstalled = null;
            try
            {
                var latest = Version.Parse(System.Text.Encoding.UTF8.GetString(Fetch(AutoUpdateConstants.FtpServerPath + projectType, proxy)).Trim());
                var installed = Version.Parse(string.IsNullOrEmpty(currentVersion) ? registryVersion : currentVersion);
                if (latest <= installed)
                {
                    return false;
                }

                AutoUpdateConstants.ProductToBeInstalled = new AutoUpdateConstants.ProductDetails
                {
                    Version = new AutoUpdateConstants.ProductVersion
                    {
                        MajorVersion = latest.Major,
                        MinorVersion = latest.Minor,
                        BuildNumber = Math.Max(latest.Build, 0),
                        Revision = Math.Max(latest.Revision, 0)
                    }
                };
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Update check for {projectType} failed: {ex.Message}");
                return false;
            }
        }

        public void DownloadHashDb(string url, IWebProxy proxy)
        {
            try
            {
                var bytes = Fetch(url, proxy);
                var path = Path.Combine(AppContext.BaseDirectory, Path.GetFileName(new Uri(url).LocalPath));
                File.WriteAllBytes(path, bytes);
                Logger.Info($"Hash DB saved to {path}.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Hash DB download from {url} failed: {ex.Message}");
            }
        }

        /// <summary>Reads a file: address from this machine's disk, any other over HTTP.</summary>
        private static byte[] Fetch(string url, IWebProxy proxy)
        {
            var uri = new Uri(url);
            if (uri.IsFile)
            {
                return File.ReadAllBytes(uri.LocalPath);
            }

            using var client = new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null });
            return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
        }
    }
}
