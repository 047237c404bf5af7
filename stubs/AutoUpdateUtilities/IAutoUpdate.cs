// Stand-in for the framework's auto-update contract (AutoUpdateUtilities).
using System.Net;

namespace Torritix.DordeTor.Client.AutoUpdateUtilities
{
    public interface IAutoUpdate
    {
        /// <summary>True when the update server offers a newer version of the product than currentVersion.</summary>
        bool CheckForAutoUpdate(string currentVersion, string projectType, string registryVersion, IWebProxy proxy);

        /// <summary>Downloads the hash database file next to the plug-in.</summary>
        void DownloadHashDb(string url, IWebProxy proxy);
    }
}
