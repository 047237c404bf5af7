/*
 * Handles a UI request to cancel hardware remediation. It acknowledges the request when asked to,
 * and for IoT remote scans it reports a Stop status through the IoT plugin. Any exception is
 * logged and reported to that plugin as Failed.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    [SupportedOSPlatform("windows")]
    public class HwRemediationCancelHandler : BaseHandler
    {
        private readonly IPluginResolver PluginResolver;
        /// <summary>
        /// The plugin is resolved again on each access, so the catch block does its own lookup.
        /// </summary>
        private IIotPlugin IotPlugin => PluginResolver.GetInternalPlugin(UIPlugin.UIAgent,typeof(IIotPlugin)) as IIotPlugin;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HwRemediationCancelHandler));

        public HwRemediationCancelHandler(IPluginResolver pluginResolver, IMessageRouterManager messageRouter) : base(messageRouter)
        {
            PluginResolver = pluginResolver;
        }
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"Request message received at Plugin.UICore for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command}");
                // The acknowledgement is sent only when the metadata requests one.
                if (message.MetaData.AckRequired )
                {
                    SendAckMessageToExternalClient(message);
                }
                // Only the ScanSource value IOTREMOTESCAN, compared ignoring case under the
                // current culture, sends a status. Any other cancellation is only acknowledged.
                if (message.MessageHeader.Message != null && 
                    message.MessageHeader.Message.TryGetValue("ScanSource", out var scanSource) && 
                    scanSource.ToString().Equals("IOTREMOTESCAN", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    // The returned task is not awaited, so the catch below sees only exceptions
                    // thrown before this call returns.
                    IotPlugin.SendIotHWRemediationStatusAsync(IotCaseCreationStatus.Stop, "");
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error($"Exception occurred in while processing HwRemediation Cancel request. Details: {ex.Message}");
                // Any exception caught here, including one from the acknowledgement step, is
                // reported as Failed, whatever the scan source.
                IotPlugin.SendIotHWRemediationStatusAsync(IotCaseCreationStatus.Failed, "");
            }
        }
    }
}
