/*
 * Handles a cancel request from the UI using the same single state lookup, the same
 * acknowledgement rule and the same branch priority as SoftwareScanCancelScanHandler: hardware
 * scan, then software scan, then driver update. The difference is that the run-all cancel flag is
 * raised only after a run-all has been triggered. The cancel calls are not awaited.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Microsoft.Win32;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers
{
    /// <summary>
    /// Handler class for Cancel Scan, resolving its plugins through the resolver each time Invoke
    /// runs.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class SystemOptimizationCancelScanHandler : BaseHandler
    {
        /// <summary>
        /// Data store plugin reference
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SystemOptimizationCancelScanHandler));

        /// <summary>
        /// Stops the software-diagnostics side of a scan, given the incoming message.
        /// </summary>
        private readonly ISoftwareDiagsInvokeProcessor _softwareDiagsInvokeProcessor;

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="messageRouterManager">IMessageRouterManager ref</param>
        public SystemOptimizationCancelScanHandler(IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver, ISoftwareDiagsInvokeProcessor softwareDiagsInvokeProcessor) : base(messageRouterManager)
        {
            PluginResolver = pluginResolver;
            _softwareDiagsInvokeProcessor = softwareDiagsInvokeProcessor;
        }

        /// <summary>
        /// Invokes the logic, cancelling at most one running operation chosen from a single
        /// snapshot of app state.
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            Logger.Info("Start processing Cancel scan request received from UI.");
            // When no run-all is in progress the flag is left as it is, so a plain cancel does not
            // mark a later run-all as cancelled.
            if (UiPluginHelper.IsRunAllTriggered)
            {
                UiPluginHelper.IsRunAllCancelled = true;
            }
            // Resolves the data store and waits synchronously for the current app state. Every
            // later check reads this one list.
            var stateInfoList = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetCurrentAppStateAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The ack is skipped only when a hardware scan is running under RunAllDiags. For
            // example, a driver update in any flow gets the ack.
            if (!stateInfoList.Any(item => item.OperationType == EOperationType.HardwareScan) || UIConstants.DiagnosticScanInformation.DiagnosticFlowType != EDiagnosticFlowType.RunAllDiags)
            {
                // Send ack message before cancelling as cancel resets all the state info
                base.SendAckMessageToExternalClient(message);
            }
            // The hardware scan wins over the other branches. If the list holds no matching
            // operation type, nothing is cancelled, although the ack was already sent.
            if (stateInfoList.Any(item => item.OperationType == EOperationType.HardwareScan))
            {
                Logger.Info("Calling Cancel Job for Hardware Scan");
                var hardwareDiagnostics = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.DiagsSoftwareService) as IHardwareDiagnostics;
                // The request id is looked up from the job details of the start-scan message.
                // LaunchContext UI and ScanSource Local describe where the cancel comes from.
                hardwareDiagnostics.CancelJobAsync(new RequestDetails
                {
                    RequestId = HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.GetStartScan),
                    LaunchContext = ELaunchContext.UI,
                    ScanSource = EScanSource.Local
                });
            }
            else if (stateInfoList.Any(item => item.OperationType == EOperationType.SoftwareScan))
            {
                Logger.Info("Calling Cancel Job for Software Scan");
                // The processor receives the original message before the IoT plugin, when it
                // resolves, stops its own software scan.
                _softwareDiagsInvokeProcessor.CancelHandlerInvokeProcessor(message);
                var iotPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                if (iotPlugin != null)
                    iotPlugin.CancelSoftwareScanAsync();
            }
            else if (stateInfoList.Any(item => item.OperationType == EOperationType.DriverUpdate))
            {
                Logger.Info("Calling Cancel Job for DriverUpdate Scan");
                var driverManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
                // The in-progress "Driver" job id is converted to a string and sent with the
                // session id.
                driverManager.CancelAsync(new RequestDetails
                {
                    RequestId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress("Driver").ToString(),
                    ScanSource = EScanSource.Local
                }, ApplicationConstants.SessionId);
            }
                
        }
    }
}
