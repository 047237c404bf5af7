/*
 * Opens the UI on an IoT page in response to a routed message. Invoke asks the IoT plugin for a
 * page name, passing true as the terms-selection flag. If a name comes back, it builds GUI-mode
 * launch arguments with notification off and hands them to UiPluginHelper.CheckAndLaunchUI, tagged
 * with the IOT scan source. Failures are only logged; no reply is sent to the caller.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Iot
{
    [SupportedOSPlatform("windows")]
    public class IotRemoteActionApi : BaseHandler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(IotRemoteActionApi));

        /// <summary>
        /// Public, unlike the launcher field; it is used to resolve both the IoT plugin and the
        /// central data store.
        /// </summary>
        public readonly IPluginResolver _pluginResolver;
        private readonly IServiceWindowLauncher _serviceWindowLauncher;
        public IotRemoteActionApi(
           IMessageRouterManager messageRouterManager,
            IPluginResolver pluginResolver,
            IServiceWindowLauncher serviceWindowLauncher) : base(messageRouterManager)
        {
            _pluginResolver = pluginResolver;
            _serviceWindowLauncher = serviceWindowLauncher;
        }

        /// <summary>
        /// Launches UI on the IOT page based on the request received
        /// </summary>
        /// <param name="message">The received message</param>
        public override void Invoke(MessageResponse message)
        {
            try
            {
                IIotPlugin iotPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                // Passes true, the same argument IotTermsAndConditionHandler passes when the terms
                // were accepted. The call blocks on the async result.
                string pageName = iotPlugin.GetIotCmdNameOnTncSelectionAsync(true).ConfigureAwait(false).GetAwaiter().GetResult();
                Logger.Info("Sending page name to UI " + pageName);
                // A null, empty or whitespace page name means there is nothing to open, so no
                // launch happens.
                if (!string.IsNullOrWhiteSpace(pageName))
                {
                    CommandLineArgs commandLineArgs = new CommandLineArgs();
                    commandLineArgs.Action = pageName;
                    commandLineArgs.Mode = LaunchMode.GUI.ToString();
                    commandLineArgs.Notification = false;
                    ICentralDataStore dataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    UiPluginHelper.CheckAndLaunchUI(commandLineArgs, MessageRouter, _serviceWindowLauncher, dataStore, EScanSource.IOT);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while sending the pagename to UI - " + ex.Message);
            }
        }
    }
}
