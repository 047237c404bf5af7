/*
 * Handles enumeration responses coming back from the hardware diagnostics agent, in three mutually
 * exclusive cases. A response with error details is logged and the enumeration tracking data is
 * flushed. A response below 100 progress only resets the message tracker entry for the enumeration
 * key. A complete response is logged and, when its data is a SystemInformation, written into the
 * cached enumeration through HardwareDiagsHelper before the same flush.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class HardwareDeviceApi : BaseHandler
    {

        private readonly IMessageTracker MessageTracker;
        private readonly IDiagsHelper DiagsHelper;
        private readonly IPluginResolver PluginResolver;

        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDeviceApi));

        ///Constructor 
        public HardwareDeviceApi(IDiagsHelper diagsHelper, IMessageTracker messageTracker, IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver) :
            base(messageRouterManager)
        {
            MessageTracker = messageTracker;
            DiagsHelper = diagsHelper;
            PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Indicate message received in handler
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(MessageResponse message)
        {
            Logger.Debug("Got response from HW Diagnostic for Enumeration.");
            // Errors are checked first, so a response carrying both error details and progress 100
            // is never cached; it is only flushed.
            if (message.ErrorDetails != null)
            {
                Logger.Error("Error occurred while doing enumeration with error code" + message.ErrorDetails.Code + " and description " + message.ErrorDetails.Description);
                HardwareDiagsHelper.FlushEnumerationData(PluginResolver, MessageTracker);
            }
            else if (message.Progress < 100)
            {
                // Runs for each intermediate message, so a long enumeration that keeps reporting
                // progress keeps refreshing its tracker entry instead of being treated as stalled.
                MessageTracker.ResetProgress(EMessageTrackerkey.HWDiagEnumeration);
            }
            else
            {
                var centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                Logger.Info("Received 100/100 progress message from HwDiagAgent");
                // The concatenated string, including the full JSON serialization of the message,
                // is built before Debug is called, whatever the log level.
                Logger.Debug("Final Enumeration response from HWDiagAgent is :" + System.Text.Json.JsonSerializer.Serialize(message));
                // Any other response data type skips the cache update, but it still falls through
                // to the flush below.
                if (message.ResponseData is DomainModel.SystemInformation)
                {
                    HardwareDiagsHelper.UpdateCachedEnumeration(message.ResponseData, DiagsHelper, centralDataStore, PluginResolver, MessageRouter);
                }
                HardwareDiagsHelper.FlushEnumerationData(PluginResolver, MessageTracker);
            }
        }
    }
}
