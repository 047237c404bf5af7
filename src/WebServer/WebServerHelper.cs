/*
 * Holds state shared across the web server: the process id that the middleware stores for the
 * controller, the static-file folder, and the cloud UI address, which is decrypted from
 * configuration on each read.
 */
using Torritix.DordeTor.Client.SecurityHelper;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.KeyCodeConverters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using logger = Torritix.DordeTor.Client.Logger.LogManager;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.WebServer
{
    /// <summary>
    /// This class contain some helper methods for web server
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static class WebServerHelper
    {
        #region Properties
        internal static string ProcessId { get; set; } 
        /// <summary>
        /// Resolved against the current working directory, not the executable's folder.
        /// </summary>
        internal static string GetAppFolderPath => Path.Combine(Directory.GetCurrentDirectory(), @"app");
        internal static string GetSANextGenUrl
        {
            get
            {
                IEncryptionDecryption enDec = UIPlugin.DependencyContainer.GetService<IEncryptionDecryption>();
                // Takes the first registered configuration that defines SANextGenUrl; if none
                // does, the value passed on for decryption is null.
                IConfigurationRoot setting = UIPlugin.DependencyContainer.GetServices<IConfigurationRoot>().FirstOrDefault(x => x["SANextGenUrl"] is not null);
                string encUrl = setting?["SANextGenUrl"];
                return enDec.DecryptString(encUrl, TorritixServerAccessProvider.AccessProviderKey);

            }
        }
        #endregion
    }
}
