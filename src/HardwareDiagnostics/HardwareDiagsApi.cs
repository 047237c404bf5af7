/*
 * Turns progress messages from a running hardware diagnostics scan into UI messages. Invoke first
 * passes each message to ProcessEnumerationOnRunTest, which consumes error messages and
 * enumeration results. Any other message is checked by diagsHelper for errors and then goes to
 * ProgressMessageToUI. That method sends in-progress updates itself and, at 100 percent, has
 * Handle100PctResponse build and send the result. Flow-type and alert-mode choices read the static
 * UIConstants.DiagnosticScanInformation. A scan is closed by FlushStateAndSendFinalMessage, which
 * runs after an enumeration error, a 100 percent message, or any stop status.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.ServiceRegistry;
using System;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Handles the Hardware Diags Progress 
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HardwareDiagsApi : BaseHandler
    {
        /// <summary>
        /// Hardware diags helper
        /// </summary>
        private readonly IDiagsHelper diagsHelper;

        /// <summary>
        /// Reference Object for Utilpluginresolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Capture event data and if required, flush the same state immediately.
        /// </summary>
        private readonly IHardwareDiagsEventProcessor HardwareDiagsEventProcessor;
        /// <summary>
        /// Used only as an argument to UiPluginHelper.SendFinalMessageToUI when a scan closes.
        /// </summary>
        private readonly IInitExtensionHelper InitExtensionHelper;
        /// <summary>
        /// To log the UI plugin operation
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsApi));

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDiagsApi" /> class.
        /// </summary>
        /// <param name="messageRouter">Message Router to facilitate message transfer</param>
        /// <param name="hardwareDiagsHelper">hardware diags helper</param>
        /// <param name="pluginResolver">Resolver reference to get REST API</param>
        public HardwareDiagsApi(IMessageRouterManager messageRouter, IDiagsHelper hardwareDiagsHelper, IPluginResolver pluginResolver, IHardwareDiagsEventProcessor hardwareDiagsEventProcessor, IInitExtensionHelper initExtensionHelper) : base(messageRouter)
        {
            diagsHelper = hardwareDiagsHelper;
            PluginResolver = pluginResolver;
            InitExtensionHelper = initExtensionHelper;
            HardwareDiagsEventProcessor = hardwareDiagsEventProcessor;
        }

        /// <summary>
        /// Invoke the Hardware Diags Progress
        /// </summary>
        /// <param name="message">Hardware Diag data</param>
        public override void Invoke(MessageResponse message)
        {
            // Messages consumed there, errors and enumeration results, skip all progress handling
            // below.
            if(ProcessEnumerationOnRunTest(message))
            {
                return;
            }

            bool isFinalResponse = false;
            // Starting at the stop value means that if ProcessErrorFromResponse throws before its
            // result is assigned, the finally block still flushes and closes the scan.
            var hwDiagProceedStatus = HardwareDiagsUtility.EHwDiagProceedStatus.StopProceedingSendErrorMsgToUi;
            Logger.Debug($"Ignore log: - written to avoid a sonarqube issue -Default value set for hwDiagProceedStatus as: {hwDiagProceedStatus}");
            try
            {
                if (message != null)
                {
                    // Only exactly 100 counts as final. A message at 99 is treated as an ordinary
                    // progress update.
                    isFinalResponse = message.Progress.Equals(100);
                }

                // Item1 is the proceed status and Item2 holds the error details handed to
                // HandleError when the status says stop.
                var resultModel = diagsHelper.ProcessErrorFromResponse(message, isFinalResponse, UIConstants.DiagnosticScanInformation);
                hwDiagProceedStatus = resultModel.Item1;

                if (hwDiagProceedStatus.Equals(HardwareDiagsUtility.EHwDiagProceedStatus.StopProceedingSendErrorMsgToUi))
                {
                    HardwareDiagsEventProcessor.HandleError(resultModel.Item2);
                }

                // ProgressMessageToUI runs only when the status is Proceed, because the && stops
                // at a false first operand. A false return turns the status into stop, so the
                // finally block flushes.
                if (hwDiagProceedStatus.Equals(HardwareDiagsUtility.EHwDiagProceedStatus.Proceed) &&
                    !ProgressMessageToUI(message))
                {
                    hwDiagProceedStatus = HardwareDiagsUtility.EHwDiagProceedStatus.StopProceedingSendErrorMsgToUi;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured while processing ProcessRunDiagsProgressMessage " + ex.Message);
                Logger.Debug(ex.StackTrace);
                // A failure on a non-final message is only logged. If it is thrown after the
                // status became Proceed, the finally block does not flush either, and the scan
                // carries on.
                if (isFinalResponse && UIConstants.DiagnosticScanInformation != null)
                {
                    HardwareDiagsEventProcessor.HandleError(new ErrorDetails { Code = -1, Description = "Hardware Diagnostics Progress processing failure" });
                }
            }
            finally
            {
                // This runs once per scan, on the 100 percent message or on any stop.
                if (isFinalResponse || hwDiagProceedStatus.Equals(HardwareDiagsUtility.EHwDiagProceedStatus.StopProceedingSendErrorMsgToUi))
                {
                    FlushStateAndSendFinalMessage();
                }
            }
        }

        /// <summary>
        /// Flushes the event state before the final message (which starts a run-all's next scan),
        /// keeping the scan information that message reads.
        /// </summary>
        private void FlushStateAndSendFinalMessage()
        {
            var scanInformation = UIConstants.DiagnosticScanInformation;
            HardwareDiagsEventProcessor.FlushStateAfterScan();
            UIConstants.DiagnosticScanInformation = scanInformation;
            // Every close reports a Scan operation from the SAClientUX source, whatever the flow
            // type.
            UiPluginHelper.SendFinalMessageToUI(MessageRouter, InitExtensionHelper, PluginResolver, EOperationType.Scan, EScanSource.SAClientUX);
        }

        private bool ProgressMessageToUI(MessageResponse message)
        {
            // Component flows answer on the RunComponentStatus mapping and every other flow on
            // RunDefaultStatus. DiagnosticScanInformation must already be set.
            BaseModel response = HardwareDiagsUtility.FormBaseModelReponseToUI(UIConstants.DiagnosticScanInformation.DiagnosticFlowType == EDiagnosticFlowType.Component
                        ? HardwareDiagsUtility.RunComponentStatus
                        : HardwareDiagsUtility.RunDefaultStatus);
            // The as cast gives null when ResponseData is of another type.
            var diagsRunningInformation = message.ResponseData as DiagsRunningInformation;

            // BackButton is always "100", while the Progress key carries the real value from the
            // message.
            response.MessageHeader.Progress.Add(EHwDiagKeys.BackButton.ToString(), "100");

            response.MessageHeader.Progress.Add(EHwDiagKeys.Progress.ToString(), message.Progress);
            //if progress is not 100 then we need to add the current running test information to the response.
            if (!message.Progress.Equals(100))
            {
                // Only the first test of the first running group is reported. If TestsRunning or
                // its first Tests list is empty, the test keys are left out, but the progress
                // value is still sent.
                if (diagsRunningInformation.TestsRunning != null && diagsRunningInformation.TestsRunning.Count > 0 && diagsRunningInformation.TestsRunning[0].Tests != null && diagsRunningInformation.TestsRunning[0].Tests.Count > 0)
                {
                    response.MessageHeader.Message.Add(EHwDiagKeys.CurrentRunningDeviceTestStr.ToString(), diagsRunningInformation.TestsRunning[0].Tests[0].Name);
                    response.MessageHeader.Message.Add(EHwDiagKeys.CurrentRunningDeviceTest.ToString(), diagsHelper.GetCurrentRunningDeviceTestInfo(diagsRunningInformation));
                }

                Logger.Debug("Progress Response to UI is " + JsonSerializer.Serialize(response));
                MessageRouter.SendMessageToExternalClient(response);
            }
            else // if progress is 100 we check for hardware failure
            {
                // At 100 percent the response is sent inside Handle100PctResponse, not in this
                // branch.
                Handle100PctResponse(response, diagsRunningInformation);

                //we save component result to central device. If we save only in final response, we may not
                //save the content as expected if the user presses the respective action immediately after diagnostics.
                diagsHelper.SaveHardwareTestResult(diagsRunningInformation,PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore, UIConstants.DiagnosticScanInformation);
                //Do not send the hardware run details and status if diags running in alert mode.
                var alertFlowStatus = UIConstants.DiagnosticScanInformation?.AlertFlowStatus;
                // A false return comes only from a 100 percent message on one of the two alert
                // troubleshooter pages. Invoke then treats it as a stop.
                if (alertFlowStatus != null)
                {
                    if (alertFlowStatus.Page == EPage.AlertTroubleshooterHardwareIssue ||
                        alertFlowStatus.Page == EPage.AlertTroubleshooterGarage)
                        return false;
                }
            }
            // Returned for every in-progress message and for any 100 percent message outside those
            // pages.
            return true;
        }
        private void Handle100PctResponse(BaseModel response, DiagsRunningInformation diagRunningInfo)
        {
            // When the message has no Scripts, the defaults remain: a null script result and
            // ScanSuccess.
            string scriptsResult = null;
            var hwResultCategory = HardwareDiagsUtility.EHwDiagScanResults.ScanSuccess;
            try
            {
                var centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                if (diagRunningInfo != null && diagRunningInfo.Scripts != null)
                {
                    scriptsResult = diagRunningInfo.Scripts.Result;
                    hwResultCategory = diagsHelper.GetHWDiagResultKeyCategory(diagRunningInfo.Scripts.ResultKey);
                }
                // Component flows report the script result and its category. Other flows report
                // the Default title code and the current test information.
                if (UIConstants.DiagnosticScanInformation.DiagnosticFlowType.Equals(EDiagnosticFlowType.Component))
                {
                    response.MessageHeader.Message.Add(EHwDiagKeys.ComponentScriptResult.ToString(), scriptsResult);
                    response.MessageHeader.Message.Add(EHwDiagKeys.HwResultCategory.ToString(), hwResultCategory);
                }
                else
                {
                    response.MessageHeader.Message.Add(EHwDiagKeys.CurrentRunningDeviceTestStr.ToString(), HardwareDiagsUtility.ETitleCode.Default);
                    response.MessageHeader.Message.Add(EHwDiagKeys.CurrentRunningDeviceTest.ToString(), diagsHelper.GetCurrentRunningDeviceTestInfo(diagRunningInfo));
                }

                var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;

                //HW failure code goes here
                diagsHelper.CheckforHardwareFailure(diagRunningInfo, centralDataStore, PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IAlertManagement)) as IAlertManagement, notificationManager,UIConstants.DiagnosticScanInformation);

                // The alert-mode keys are added only when an alert flow is active. The mode flag
                // is true for either troubleshooter page, and AllRecommendations is added only
                // when it is not blank.
                if (UIConstants.DiagnosticScanInformation.AlertFlowStatus != null)
                {
                    EPage[] uiFlows = { EPage.AlertTroubleshooterGarage, EPage.AlertTroubleshooterHardwareIssue };
                    bool isGarageMode = Array.Exists(uiFlows, p => p == UIConstants.DiagnosticScanInformation.AlertFlowStatus.Page);
                    response.MessageHeader.Message.Add(EHwDiagKeys.DiagnosticRunInAlertMode.ToString(), isGarageMode);
                    response.MessageHeader.Message.Add(EHwDiagKeys.FailureErrorCodes.ToString(), diagsHelper.GetFailureErrorCodes(diagRunningInfo));
                    if (!string.IsNullOrWhiteSpace(UIConstants.DiagnosticScanInformation.AlertFlowStatus.AllRecommendationStatus))
                    {
                        response.MessageHeader.Message.Add("AllRecommendations", UIConstants.DiagnosticScanInformation.AlertFlowStatus.AllRecommendationStatus);
                    }
                }

                // This blocks until the async call completes. ConfigureAwait(false) lets the
                // continuation run without the captured context. HardwareIssueFound is true for
                // any status other than OK.
                var hardwareResult =
                   centralDataStore.GetHardWareStatusAndAlertTypeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                response.MessageHeader.Message.Add(EHwDiagKeys.HardwareIssueFound.ToString(), hardwareResult.Item1 != EHardwareStatus.OK);
                response.MessageHeader.Message.Add(EHwDiagKeys.HardWareStatus.ToString(), hardwareResult.Item1.ToString());
            }
            catch (Exception ex)
            {
                // The exception is only logged. The response is still sent below, carrying
                // whatever keys were added before the failure.
                Logger.Error("Error occured at Handle100PctResponse method. " + ex.Message);
            }
            MessageRouter.SendMessageToExternalClient(response);
        }

        /// <summary>
        /// Returns true when the message has been fully handled here, so Invoke must stop.
        /// </summary>
        private bool ProcessEnumerationOnRunTest(MessageResponse message)
        {
            //just clear the cache and buffer
            if (message.ErrorDetails != null)
            {
                // Any error on the message is treated as an enumeration failure. The scan is
                // reported as failed, flushed and closed.
                Logger.Error("Error occurred while doing enumeration with error code" + message.ErrorDetails.Code + " and description " + message.ErrorDetails.Description);
                // Any error on the message reports the error and closes the scan before any look
                // at the response data.
                HardwareDiagsEventProcessor.HandleError(message.ErrorDetails);
                FlushStateAndSendFinalMessage();
                return true;
            }
            // A SystemInformation payload is an enumeration result, not test progress.
            if (message.ResponseData is DomainModel.SystemInformation) //enumeration result
            {
                Logger.Debug("Got response for Hardware Run Test - Enumeration");
                if (message.Progress == 100)
                {
                    var centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    // The cache refresh happens only on the 100 percent message.
                    HardwareDiagsHelper.UpdateCachedEnumeration(message.ResponseData, diagsHelper, centralDataStore, PluginResolver, MessageRouter);
                }
                else
                {
                    //clear the existing cached enumeration. this will be updated in the above block after enumeration
                    HardwareDiagsUtility.CachedEnumerationData = null;
                }
                return true;
            }
            // False lets Invoke handle the message as test progress.
            return false;
        }
    }
}
