/*
 * Restarts the machine on a UI request. Invoke sends an acknowledgement when asked, saves
 * IsOperationCompleted as "true" in the central data store, and then launches the Windows shutdown
 * tool from the system directory with the -r switch. Failures are only logged, and no error reply
 * goes back to the UI.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.IO;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Handlers
{
    [SupportedOSPlatform("windows")]
    /// <summary>
    /// this class handles restart of system
    /// </summary>
    public class DriversDownloadReStartHandler : BaseHandler
    {
        private readonly IPluginResolver _pluginResolver;
        private readonly IServiceWindowLauncher serviceWindowLauncher;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriversDownloadReStartHandler));
        /// <summary>
        /// Resolved from the plugin resolver on every read rather than cached in a field.
        /// </summary>
        public ICentralDataStore CentralDataStore
        {
            get
            {
                return (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore))) as ICentralDataStore;
            }
        }


        /// <summary>
        /// Initialize a new instance of the<see cref="DriversDownloadReStartHandler"/> class.
        /// </summary>  
        /// <param name="_ServiceWindowLauncher">Service window launcher</param> 
        /// <param name="messageRouterManager">Message router manager</param>
        /// <param name="pluginResolver">plugin Resolver</param> 
        public DriversDownloadReStartHandler(IServiceWindowLauncher _ServiceWindowLauncher, IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            serviceWindowLauncher = _ServiceWindowLauncher;
            _pluginResolver = pluginResolver;
        }

        /// <summary>
        /// Start the handle process for system restart request.
        /// </summary>
        /// <param name="message">Ui input</param>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"Request came for Restart system.");

                // The acknowledgement is sent before the restart is attempted, so the UI receives
                // it even if the restart fails.
                if (message.MetaData.AckRequired)
                {
                    Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                    base.SendAckMessageToExternalClient(message);
                }
                //driver plugin must not display the ui after restart 
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.IsOperationCompleted, "true");
                // The setting save is started before the restart is launched; "-r" asks the
                // shutdown tool to restart rather than power off.
                serviceWindowLauncher.StartProcess(
                         Path.Combine(Environment.SystemDirectory, "ShutDown"),
                         "-r",
                         true);
            }
            catch (Exception exception)
            {
                // Unlike the other driver handlers, an exception here sends no reply, clears no
                // data and uploads no logs.
                Logger.Error($"Error occurred while processing  message from source:{message.MetaData.Source} {Environment.NewLine} Details:{exception.Message}");
            }
        }

    }
}
