/*
 * Replies to a UI check-for-update request with a single IsUpdateAvailable flag. Invoke reads the
 * proxy settings from the central data store. IsUpdateAvailable then reads the installed version
 * and project type, and bumps the version's fourth part when a stored UpdateAvailable setting
 * reads "true". It passes these, a registry Version value and the converted proxy to the
 * auto-update component. The reply goes to the external client; any exception, including one from
 * the update check, sends an error acknowledgement instead.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.AutoUpdateUtilities;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Responsible to handle check for update call
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class ManualUpgradeCheckForUpdateHandler : BaseHandler
    {
        #region Private Members
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ManualUpgradeCheckForUpdateHandler), null);
        private readonly IPluginResolver _pluginResolver;
        /// <summary>
        /// Performs the actual update decision inside IsUpdateAvailable.
        /// </summary>
        private readonly IAutoUpdate _autoUpdate;
        /// <summary>
        /// Supplies the Version registry value that is passed to the update check beside the
        /// product version.
        /// </summary>
        private readonly IRegistryUtility _registryUtility;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new <see cref="ManualUpgradeCheckForUpdateHandler"/>
        /// </summary>
        /// <param name="messageRouterManager"></param>
        public ManualUpgradeCheckForUpdateHandler(IRegistryUtility registryUtility, IAutoUpdate autoUpdate, IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _autoUpdate = autoUpdate;
            _registryUtility = registryUtility;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Invokes the manual upgrade checkforupdate message
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                BaseModel response = GetDefaultResponse(message);
                // A fresh dictionary replaces any payload from the default response, so the reply
                // carries only IsUpdateAvailable.
                response.MessageHeader.Message = new System.Collections.Generic.Dictionary<string, object>();
                ICentralDataStore centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // Blocks on the proxy lookup; the proxy is handed down so the update check can use
                // the same network settings.
                Proxy proxyDetails = centralDataStore.GetProxyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                //check for update
                response.MessageHeader.Message.Add("IsUpdateAvailable", IsUpdateAvailable(proxyDetails, centralDataStore));
                // Sent only after the update check has returned, so a slow check delays the reply.
                MessageRouter.SendMessageToExternalClient(response);
                Logger.Info("Response sent for MessageID = " + message.MessageHeader.MessageID + ", and Command = " + message.MessageHeader.Command);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured while processing request " + ex.Message);
                SendAckMessageOnErrorToExternalClient(message);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// To check availability of update
        /// </summary>
        /// <param name="currentproxyDetails"></param>
        /// <returns></returns>
        private bool IsUpdateAvailable(Proxy currentproxyDetails, ICentralDataStore centralDataStore)
        {
            // Gets Product version
            string productVersion = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Version.ToString();
            // Gets UpdateAvailable
            if (centralDataStore.GetAppSettingsValueAsync(EAppSetting.UpdateAvailable).ConfigureAwait(false).GetAwaiter().GetResult().ToString() == "true" && !string.IsNullOrEmpty(productVersion))
            {
                // Reached only when the setting's text is exactly lowercase "true" and the version
                // is non-empty. The version needs at least four dot-separated parts; "1.2.3" makes
                // index 3 throw, which ends up in Invoke's catch.
                string[] splitVersions = productVersion.Split('.');
                splitVersions[3] = Convert.ToString(Convert.ToInt32(splitVersions[3]) + 1);
                productVersion = string.Join(".", splitVersions);
            }
            // Gets ProjectType
            EProjectType projectType = centralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ProjectType;
            // The install details are fetched a second time for ProjectType. The version string
            // passed may be the bumped one, while the registry Version value is passed as read.
            return _autoUpdate.CheckForAutoUpdate(productVersion, projectType.ToString(), _registryUtility.GetPropertyValue("Version"), ProxyUtility.ConvertProxyToWebProxy(currentproxyDetails));
        }
        #endregion
    }
}
