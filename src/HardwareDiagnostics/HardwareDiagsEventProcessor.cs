/*
 * Forwards hardware diagnostics agent callbacks for GUI-sourced scans to the message router,
 * together with the job details currently in progress. A malformed progress response ends the
 * scan: it is reported as an error, a final message goes to the UI, and the stored state is
 * flushed. A malformed enumeration response only releases the enumeration listeners. HandleError
 * turns an error code into an alert title and a scan result, stores an error result, then sends a
 * failed BaseModel to the external client. All of these read or replace the shared
 * UIConstants.DiagnosticScanInformation, which FlushStateAfterScan sets to null.
 */
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.HardwareDiags;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// This class will handle all the necessary progress notification from diagnostics agent.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class HardwareDiagsEventProcessor : IHardwareDiagsEventProcessor
    {
        /// <summary>
        /// this object is used to ensure single thread execution.
        /// </summary>
        private static object syncObject = new();

        /// <summary>
        /// Message Router name declaration.
        /// </summary>
        private readonly IMessageRouterManager MessageRouter;
        /// <summary>
        /// Used to resolve internal plugins such as ICentralDataStore and to unsubscribe from the
        /// agent's events.
        /// </summary>
        private readonly IPluginResolver PluginResolver;
        private readonly IInitExtensionHelper InitExtensionHelper;
        /// <summary>
        /// The ISM entry is reset on every forwarded GUI progress message and unregistered in
        /// FlushStateAfterScan.
        /// </summary>
        private readonly IMessageTracker MessageTracker;
        /// <summary>
        /// Logger implementation
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsEventProcessor));

        //Failure string for HardwareDiags.UI.Failed.TemporaryAdminAccessPassCodeValidationFailed
        private const string TempAdminAccessPasscodeValidationFailureString = "TemporaryAdminAccessPasscodeValidationFailed";

        /// <summary>
        /// Constructor for HardwareDiagsEventProcessor
        /// </summary>
        /// <param name="messageRouter">Message Router instance</param>
        /// <param name="pluginResolver">PluginResolver instance</param>
        /// <param name="initExtensionHelper">InitExtensionHelper instance</param>
        /// <param name="messageTracker">MessageTracker instance</param>
        public HardwareDiagsEventProcessor(IMessageRouterManager messageRouter, IPluginResolver pluginResolver, IInitExtensionHelper initExtensionHelper, IMessageTracker messageTracker)
        {
            this.MessageRouter = messageRouter;
            this.PluginResolver = pluginResolver;
            this.InitExtensionHelper = initExtensionHelper;
            this.MessageTracker = messageTracker;
        }
        /// <summary>
        /// Method containing the logic to handle the enumeration event.
        /// It will handle the execution and cancellation of the command
        /// </summary>
        /// <param name="sender"></param>
        ///<param name="response"></param>
        public void OnEnumerationProgressChangeEvent(object sender, MessageResponse response)
        {
            // Without request details the scan source can't be checked, so the response is
            // dropped. EnumerationProcessCompleted still raises ProcessCompleted, so anything
            // waiting on enumeration is released.
            if (response is null || response.RequestDetails is null || response.RequestDetails.Count == 0)
            {
                Logger.Error("Enumeration response is null or RequestId is null or empty, hence dropping the command");

                //To get UI out of blocking state
                HardwareDiagsHelper.EnumerationProcessCompleted();
                return;
            }
            // A response is forwarded only when at least one request detail has ScanSource GUI;
            // any other response returns here without logging.
            if (response.RequestDetails.FirstOrDefault(x => x.ScanSource == EScanSource.GUI) is null)
            {
                return;
            }

            Logger.Debug($"Response received By Consumer: {JsonSerializer.Serialize(response)}");
            // Passes the response along with the job details HandlerUtilities currently holds as
            // in progress.
            MessageRouter.ProcessInternalResponse(response, HandlerUtilities.GetJobDetailsInProgress());
        }
        /// <summary>
        /// This event method will be fired by the diagnostics agent whenever
        /// there is progress change in the test execution.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="response"></param>
        public void OnProgressChangeEvent(object sender, MessageResponse response)
        {
            // The lock object is static, so progress callbacks are serialized across every
            // instance; reset, unsubscribe and routing for one message finish before the next
            // begins.
            lock(syncObject)
            {
                // The order matters: HandleError and SendFinalMessageToUI run before
                // FlushStateAfterScan, because the flush sets DiagnosticScanInformation to null,
                // and HandleError reads it to choose the flow type and result fields.
                if (response is null || response.RequestDetails is null || response.RequestDetails.Count == 0)
                {
                    Logger.Error("Diagnostic response is null or RequestId is null or empty, hence dropping the command");
                    UiPluginHelper.UnsubscribeHardwareAgentEvent(PluginResolver);
                    HandleError(new ErrorDetails() { Code = 3001, Description = "Diagnostic response is null or RequestId is null or empty, hence dropping the command" });
                    UiPluginHelper.SendFinalMessageToUI(MessageRouter, InitExtensionHelper, PluginResolver, EOperationType.HwDiagnosticsScan, EScanSource.GUI);
                    FlushStateAfterScan();
                    return;
                }
                // Non-GUI responses return before the tracker reset, so they leave ISM progress
                // tracking untouched.
                if (response.RequestDetails.FirstOrDefault(x => x.ScanSource == EScanSource.GUI) is null)
                {
                    return;
                }
                Logger.Debug($"OnProgressChangeEvent progress received: {response.Progress}");

                //This is to reset the trackingIDs after passing.
                MessageTracker.ResetProgress(EMessageTrackerkey.ISM);

                //To unsubscribe the OperationDelegateForProgressChange event from HardwareDiags Agent
                //once all the tests are completed.
                if (response.Progress == 100)
                {
                    // At 100 percent the agent event is unsubscribed only when there is no payload
                    // or the payload is DiagsRunningInformation. Any other payload keeps the
                    // subscription. The response is forwarded below in every case.
                    if(response.ResponseData is null || response.ResponseData is DiagsRunningInformation)
                    {
                        UiPluginHelper.UnsubscribeHardwareAgentEvent(PluginResolver);
                    }
                }

                Logger.Debug($"Response received By Consumer: {JsonSerializer.Serialize(response)}");
                MessageRouter.ProcessInternalResponse(response, HandlerUtilities.GetJobDetailsInProgress());
            }
        }

        /// <summary>
        /// Handles the error.
        /// It supports:
        ///     1. Normal failure from normal flow
        ///     2. Exception in Rest API level.
        ///     3. Hardware diagnostics failure.
        /// </summary>
        public void HandleError(ErrorDetails errorDetails)
        {
            // The logging, the UploadLogsOnFailure call and the stored error result all come
            // before the switch, so they happen for every error code.
            Logger.Info("Error occurred while processing HardwareDiags Request : " + errorDetails.Description);
            UiPluginHelper.UploadLogsOnFailure(PluginResolver, EDebugLogType.HwDiags);
            SaveHardwareTestResultOnFailure();

            // Every branch assigns errorType: only the scan-cancelled code gives CanceledByUser,
            // and every other code gives Error. Several branches overwrite errorDetails.Code on
            // the caller's object, which changes what SetResponseForScanError sends.
            HardwareDiagsUtility.EHwDiagScanResults errorType;
            switch (errorDetails.Code)
            {
                // A user cancel sets no alert title and keeps its code.
                case ((int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_CANCELED):
                    errorType = HardwareDiagsUtility.EHwDiagScanResults.CanceledByUser;
                    break;
                // Conflicts and already-running codes set the AnotherScanRunning title when scan
                // information exists. The code is passed on unchanged.
                case ((int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_CONFIGURATIONCONFLICT):
                case ((int)EAgentErrorCode.ScanLeaseNotAvailable)://Error code from ISM
                case ((int)EAgentErrorCode.CategoryRunningAlready):
                case ((int)EAgentErrorCode.OperationRunningAlready):
                    if (UIConstants.DiagnosticScanInformation is not null)
                    {
                        UIConstants.DiagnosticScanInformation.AlertFlowStatus = new AlertFlowStatus()
                        { TitleCode = (int)EHardwareDiagsTitleCode.AnotherScanRunning, IsTitleBringsToNormal = false };
                    }
                    errorType = HardwareDiagsUtility.EHwDiagScanResults.Error;
                    break;
                // Every code in this group reaches the UI as GENERAL_FAILURE. For example,
                // ScanFailed arrives and the UI gets GENERAL_FAILURE with the
                // DiagnosticsScanStopped title.
                case ((int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_USERCACELLED):
                case ((int)EAgentErrorCode.ScanFailed):
                case ((int)EAgentErrorCode.Requestcancelled):
                case ((int)ERestErrorCodes.GENERAL_FAILURE):
                    if (UIConstants.DiagnosticScanInformation is not null)
                    {
                        UIConstants.DiagnosticScanInformation.AlertFlowStatus = new AlertFlowStatus()
                        { TitleCode = (int)EHardwareDiagsTitleCode.DiagnosticsScanStopped, IsTitleBringsToNormal = false };
                    }
                    errorType = HardwareDiagsUtility.EHwDiagScanResults.Error;
                    errorDetails.Code = (int)ERestErrorCodes.GENERAL_FAILURE;//Ui should receive GENERAL_FAILURE
                    break;
                // Sets the same DiagnosticsScanStopped title as the group above, but the received
                // code is kept.
                case ((int)EAgentErrorCode.ScanTerminated):
                case ((int)EAgentErrorCode.AgentNotAvailable):
                case ((int)ERestErrorCodes.GENERAL_EXCEPTION):
                    if (UIConstants.DiagnosticScanInformation is not null)
                    {
                        UIConstants.DiagnosticScanInformation.AlertFlowStatus = new AlertFlowStatus()
                        { TitleCode = (int)EHardwareDiagsTitleCode.DiagnosticsScanStopped, IsTitleBringsToNormal = false };
                    }
                    errorType = HardwareDiagsUtility.EHwDiagScanResults.Error;
                    break;
                // This case matches a title-code value. Assigning it back to Code leaves the value
                // as it was.
                case ((int)EHardwareDiagsTitleCode.CategoryScanAlreadyRunning):
                    errorDetails.Code = (int)EHardwareDiagsTitleCode.CategoryScanAlreadyRunning;
                    if (UIConstants.DiagnosticScanInformation is not null)
                    {
                        UIConstants.DiagnosticScanInformation.AlertFlowStatus = new AlertFlowStatus()
                        { TitleCode = (int)EHardwareDiagsTitleCode.CategoryScanAlreadyRunning, IsTitleBringsToNormal = false };
                    }
                    errorType = HardwareDiagsUtility.EHwDiagScanResults.Error;
                    break;
                // Reported as HARDWARE_DIAGS_SCAN_INVALIDPARAMETER, like the default case. Setting
                // ErrorNumber to the passcode failure string is the only difference between the
                // two.
                case ((int)EAgentErrorCode.FailedToValidateTempAdminCodeBiosPasscode):
                    errorType = HardwareDiagsUtility.EHwDiagScanResults.Error;
                    errorDetails.Code = (int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_INVALIDPARAMETER;
                    errorDetails.ErrorNumber = TempAdminAccessPasscodeValidationFailureString;

                    if (UIConstants.DiagnosticScanInformation is not null)
                    {
                        UIConstants.DiagnosticScanInformation.AlertFlowStatus = new AlertFlowStatus()
                        { TitleCode = (int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_INVALIDPARAMETER, IsTitleBringsToNormal = false };
                    }
                    break;
                // Any unlisted code, including the 3001 used by OnProgressChangeEvent if no listed
                // member equals it, is replaced with HARDWARE_DIAGS_SCAN_INVALIDPARAMETER. After
                // that, the original code appears only in the log line above.
                default:
                    errorType = HardwareDiagsUtility.EHwDiagScanResults.Error;
                    errorDetails.Code = (int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_INVALIDPARAMETER;
                    if(UIConstants.DiagnosticScanInformation is not null)
                    {
                        UIConstants.DiagnosticScanInformation.AlertFlowStatus = new AlertFlowStatus()
                        { TitleCode = (int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_INVALIDPARAMETER, IsTitleBringsToNormal = false };
                    }
                    break;
            }
            
            SetResponseForScanError(errorDetails, errorType);
        }

        /// <summary>
        /// Flush the centralstore and unsubscribe the event in diagnostics agent.
        /// Removing the spinning/progress wheel on the UI and will also write into diagnostics log file 
        /// </summary>
        public void FlushStateAfterScan()
        {
            // If no ICentralDataStore resolves, app-state removal is skipped, but the rest of the
            // cleanup still runs. The async removal is waited on synchronously before continuing.
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            if (centralDataStore is not null)
            {
                centralDataStore.RemoveCurrentAppStateAsync(EOperationType.HwDiagnosticsScan, EScanSource.GUI).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            // Unsubscribes even if the 100-percent path already did, and removes the job entries
            // for both scan and enumeration.
            UiPluginHelper.UnsubscribeHardwareAgentEvent(PluginResolver);
            HandlerUtilities.RemoveJobDetailsOnCompletion(apiMessageId: EApiMessageId.DIAGNOSTIC_SCAN);
            HandlerUtilities.RemoveJobDetailsOnCompletion(apiMessageId: EApiMessageId.DIAGNOSTIC_ENUMERATION);
            MessageTracker.UnRegister(EMessageTrackerkey.ISM);

            // After this, SaveHardwareTestResultOnFailure falls back to defaults and
            // SetResponseForScanError creates a new Default-flow instance.
            UIConstants.DiagnosticScanInformation = null;
        }
        /// <summary>
        /// Save test result on scan failure that updates the UI
        /// </summary>
        private void SaveHardwareTestResultOnFailure()
        {
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            // Falls back to Default flow, GUI source and Default launch context when scan
            // information is null. A ScanSource of 0 is also treated as GUI. The duration is fixed
            // at "0".
            HardwareDiagResults hardwareResult = new()
            {
                SourceType = (UIConstants.DiagnosticScanInformation == null) ? EDiagnosticFlowType.Default : UIConstants.DiagnosticScanInformation.DiagnosticFlowType,
                ScanSource = (UIConstants.DiagnosticScanInformation == null || UIConstants.DiagnosticScanInformation.ScanSource == 0) ? EScanSource.GUI : UIConstants.DiagnosticScanInformation.ScanSource,
                LaunchContext = (UIConstants.DiagnosticScanInformation is null) ? ELaunchContext.Default : UIConstants.DiagnosticScanInformation.LaunchContext,
                ScriptResult = HardwareDiagsUtility.EHwDiagScanResults.Error.ToString(),
                ScriptResultKey = HardwareDiagsUtility.EHwDiagScanResults.Error.ToString(),
                ScriptDuration = "0"
            };
            centralDataStore.SaveHwDiagResultAsync(hardwareResult);
        }

        /// <summary>
        /// This will update the hwDiags json store with category results and update "Status":false.
        /// </summary>
        /// <param name="errorDetails"></param>
        /// <param name="scanResults"></param>
        private void SetResponseForScanError(ErrorDetails errorDetails, HardwareDiagsUtility.EHwDiagScanResults scanResults)
        {
            // Records the possibly rewritten error code as a string on IRunAllScanHelper under the
            // HwDiagnosticsScan operation name.
            UIServiceContainer.InitializeDependencies.GetService<IRunAllScanHelper>().SetScanErrorCode(EOperationType.HwDiagnosticsScan.ToString(), errorDetails.Code.ToString());

            // Recreated so the flow-type check below has an object to read. This leaves
            // DiagnosticScanInformation non-null after HandleError until FlushStateAfterScan runs
            // again.
            if(UIConstants.DiagnosticScanInformation is null)
            {
                UIConstants.DiagnosticScanInformation = new DiagnosticScanInformation()
                {
                    DiagnosticFlowType = EDiagnosticFlowType.Default
                };
            }

            // The Category flow uses RunComponentStatus, and every other flow type uses
            // RunDefaultStatus.
            BaseModel response = HardwareDiagsUtility.FormBaseModelReponseToUI((UIConstants.DiagnosticScanInformation.DiagnosticFlowType == EDiagnosticFlowType.Category) ? HardwareDiagsUtility.RunComponentStatus : HardwareDiagsUtility.RunDefaultStatus);
            // Both progress entries carry the success-percentage constant even though the run
            // failed. The failure is carried by Status and ErrorDetails, which are set below.
            response.MessageHeader.Progress.Add(EHwDiagKeys.RunStage.ToString(), IScreenSpecifications.HWDIAGS_OPERATION_SUCESS_PERCENTAGE);
            response.MessageHeader.Progress.Add(EHwDiagKeys.RunCategoryPercent.ToString(), IScreenSpecifications.HWDIAGS_OPERATION_SUCESS_PERCENTAGE);
            response.MessageHeader.Message.Add(EHwDiagKeys.TitleCode.ToString(), HardwareDiagsUtility.ETitleCode.Default);
            response.MessageHeader.Message.Add(EHwDiagKeys.OverrideCode.ToString(), string.Empty);
            // RunStatus and CategoryTitle both hold the result name, either Error or
            // CanceledByUser.
            response.MessageHeader.Message.Add(EHwDiagKeys.RunStatus.ToString(), scanResults.ToString());
            response.MessageHeader.Message.Add(EHwDiagKeys.CategoryTitle.ToString(), scanResults.ToString());

            response.MessageHeader.Status = false;
            response.MessageHeader.ErrorDetails = errorDetails;
            MessageRouter.SendMessageToExternalClient(response);
        }
    }
}
