/*
 * Handles a cancel request from the UI by checking which operation the central data store reports
 * as running and passing the cancel to the component that owns it. Invoke raises the shared
 * run-all cancel flag, reads the app state once, usually acknowledges the request, and then takes
 * at most one branch: hardware scan first, then software scan, then driver update. The cancel
 * calls are started but not awaited, so Invoke returns before they finish.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System.Linq;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Handler class for Cancel Scan
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class SoftwareScanCancelScanHandler : BaseHandler
    {
        /// <summary>
        /// Data store plugin reference
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SoftwareScanCancelScanHandler));

        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="messageRouterManager">IMessageRouterManager ref</param>
        public SoftwareScanCancelScanHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver, ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }

        /// <summary>
        /// Invokes the logic
        /// </summary>
        /// <param name="message">handler will process the message</param>
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Start processing Cancel scan request received from UI.");

            // This is set even when no operation matches, so the run-all flag stays raised for any
            // code that reads UiPluginHelper.
            UiPluginHelper.IsRunAllCancelled = true;
            // Blocks the calling thread on the async state query. The store is used without a null
            // check, so it must resolve.
            var stateInfoList = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetCurrentAppStateAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The ack is held back only when a hardware scan is running in the RunAllDiags flow. A
            // hardware scan in any other flow, or a software scan during RunAllDiags, is
            // acknowledged here.
            if (!stateInfoList.Any(item => item.OperationType == EOperationType.HardwareScan) || UIConstants.DiagnosticScanInformation.DiagnosticFlowType != EDiagnosticFlowType.RunAllDiags)
            {
                // Send ack message before cancelling as cancel resets all the state info
                base.SendAckMessageToExternalClient(message);
            }
            // The branches exclude each other and their order sets priority: if the state lists
            // both a hardware scan and a software scan, only the hardware job is cancelled.
            if (stateInfoList.Any(item => item.OperationType == EOperationType.HardwareScan))
            {
                Logger.Info("Calling Cancel Job for Hardware Scan");
                var hardwareDiagnostics = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.DiagsSoftwareService) as IHardwareDiagnostics;
                // The null-conditional call skips the cancel when the external hardware
                // diagnostics service does not resolve. The request id comes from the job details
                // recorded for the start-scan message.
                hardwareDiagnostics?.CancelJobAsync(new RequestDetails
                {
                    RequestId = HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.GetStartScan),
                    LaunchContext = ELaunchContext.UI,
                    ScanSource = EScanSource.Local
                });
            }
            else if (stateInfoList.Any(item => item.OperationType == EOperationType.SoftwareScan))
            {
                Logger.Info("Calling Cancel Job for Software Scan");

                // The processor gets the original message first. The IoT plugin is then told to
                // stop its own software scan, but only if that plugin resolves.
                _softwareDiagsInvokeProcessor.CancelHandlerInvokeProcessor(message);
                
                var iotPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                if (iotPlugin != null)
                {
                    iotPlugin.CancelSoftwareScanAsync();
                }
            }
            else if (stateInfoList.Any(item => item.OperationType == EOperationType.DriverUpdate))
            {
                Logger.Info("Calling Cancel Job for DriverUpdate Scan");

                var driverManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
                // The driver job is identified by the id of the in-progress job details labelled
                // "Driver", and the cancel is scoped to the current session id.
                driverManager.CancelAsync(new RequestDetails
                {
                    RequestId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress("Driver").ToString(),
                    ScanSource = EScanSource.Local
                }, ApplicationConstants.SessionId);
            }
                
        }
    }
}
