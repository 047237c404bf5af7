/*
 * Handles a UI request to restart the machine. It sends an acknowledgement if the message asks for
 * one, records in the central data store that a restart was requested, and then has the service
 * window launcher run the Windows shutdown program with the restart switch. The data store is
 * looked up through the plugin resolver each time the property is read. Any exception is logged
 * and answered with a separate error-carrying response sent to the external client.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.IO;
using System.Text.Json;
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    [SupportedOSPlatform("windows")]
    public class SystemReStartHandler : BaseHandler
    {
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Logger interface to use for logging
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SystemReStartHandler));

        private readonly IServiceWindowLauncher serviceWindowLauncher;

        private readonly IMessageRouterManager MessageRouterManager;
        public SystemReStartHandler(IServiceWindowLauncher _ServiceWindowLauncher,
        IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) : base(messageRouterManager)
        {
            serviceWindowLauncher = _ServiceWindowLauncher;
            _pluginResolver = pluginResolver;
            MessageRouterManager = messageRouterManager;
        }

        /// <summary>
        /// Resolved on every read. The `as` cast yields null if the resolver returns anything other
        /// than an ICentralDataStore, and the following call then throws into the catch.
        /// </summary>
        public ICentralDataStore CentralDataStore => _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info("Request came for Restart system.");

                // The acknowledgement goes out before the restart is launched, so the client gets
                // it while the system is still running.
                if (message.MetaData.AckRequired)
                {
                    Logger.Info("Request message received at Plugin.UICore for MessageID-"
                        + message.MessageHeader.MessageID
                        + " and Command-"
                        + message.MessageHeader.Command);

                    SendAckMessageToExternalClient(message);

                }
                CentralDataStore.SaveAppSettingValueAsync(EAppSetting.IsSystemRestarted, "true");

                // Environment.SystemDirectory is the Windows system folder, so this runs shutdown
                // with -r, which reboots the machine.
                serviceWindowLauncher.StartProcess(Path.Combine(Environment.SystemDirectory, "ShutDown"), "-r");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occurred while processing  message from source:{message.MetaData.Source} {Environment.NewLine} Details:{ex.Message}");

                // The error reply is built fresh with no payload. Only its header's ErrorDetails
                // carries the failure, with InvalidOperationErrorCode given both as text and as an
                // int.
                var modelResponse = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.DriverScanStatusHandler, null, null);

                // update the message header with error 
                modelResponse.MessageHeader.ErrorDetails = new ErrorDetails()
                {
                    ErrorNumber = EDriverUpdateErrorCode.InvalidOperationErrorCode.ToString(),
                    Description = "Invalid Operation in Driver Download Restart Handler",
                    Code = (int)EDriverUpdateErrorCode.InvalidOperationErrorCode
                };
                MessageRouterManager.SendMessageToExternalClient(modelResponse);
            }
        }
    }
}
