/*
 * Starts, cancels and follows software remediation scans that an external COM diagnostics plugin
 * runs for UI messages. HandlerInvokeProcessor checks that the system is free, builds a
 * SoftwareScanRequest, registers a timeout with the message tracker and starts the scan chosen by
 * the message id. Plugin responses come back through ApiInvokeProcessor, which forwards progress
 * to the UI and clears the state on an error or a redirect. The fields messageId, requestId and
 * currentCommand are shared across these calls, so a cancel or a timeout refers to the most
 * recently started scan and the most recent request. Failures become error responses sent to the
 * UI rather than exceptions.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics
{
    /// <summary>
    /// Processes the invoke events of software diagnostics
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SoftwareDiagsInvokeProcessor : ISoftwareDiagsInvokeProcessor
    {
        #region Private Member Variables

        /// <summary>
        /// Plugin resolver to resolve external plugins
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Message router to send messages to UI
        /// </summary>
        private readonly IMessageRouterManager _messageRouter;

        /// <summary>
        /// Message tracker to register messages
        /// </summary>
        private readonly IMessageTracker _messageTracker;

        /// <summary>
        /// Software diags event processor
        /// </summary>
        private readonly ISoftwareDiagsEventProcessor _softwareDiagsEventProcessor;

        /// <summary>
        /// Init extension helper
        /// </summary>
        private readonly IInitExtensionHelper _initExtensionHelper;

        /// <summary>
        /// Holds the message id
        /// </summary>
        private EApiMessageId messageId;

        /// <summary>
        /// Holds RequestId
        /// </summary>
        private string requestId;

        /// <summary>
        /// Logger to log exceptions from 'SoftwareDiagsInvokeProcessor'
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SoftwareDiagsInvokeProcessor));

        /// <summary>
        /// This is the command name that TimeoutResponse reports. It keeps this initial value until
        /// ApiInvokeProcessor stores the command of a plugin response, and after that it holds the
        /// latest one.
        /// </summary>
        private string currentCommand = "ScanUIStatus";

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes all the member variables
        /// </summary>
        /// <param name="pluginResolver">Plugin resolver to resolve external plugins</param>
        /// <param name="messageRouter">Message router to send messages to UI</param>
        /// <param name="messageTracker">Message tracker to register messages</param>
        /// <param name="eventProcessor">Software diags event processor</param>
        /// <param name="initExtensionHelper">Init extension helper</param>
        public SoftwareDiagsInvokeProcessor(IPluginResolver pluginResolver, IMessageRouterManager messageRouter, IMessageTracker messageTracker,
            ISoftwareDiagsEventProcessor eventProcessor, IInitExtensionHelper initExtensionHelper)
        {
            _pluginResolver = pluginResolver;
            _messageRouter = messageRouter;
            _messageTracker = messageTracker;
            _softwareDiagsEventProcessor = eventProcessor;
            _initExtensionHelper = initExtensionHelper;
        }

        #endregion

        #region Public Member Variables

        /// <summary>
        /// To process invoke events of 'SoftwareDiagnostics'
        /// </summary>
        /// <param name="message">Message received from UI</param>
        public void HandlerInvokeProcessor(BaseModel message)
        {
            // Exceptions from the steps below are logged and turned into a 1002 error response for
            // the UI, so they do not reach the calling handler.
            try
            {
                // A scan starts only when no other software diagnostics operation holds the
                // system. Otherwise the UI gets error 1015.
                if (UiPluginHelper.IsSystemStateFree(_pluginResolver, EOperationType.SoftwareDiagnostics))
                {
                    // The parsed id goes into a field because CancelHandlerInvokeProcessor and
                    // TimeoutResponse read it later. If the text does not parse, the field gets
                    // the enum's default value and the failed result is ignored.
                    Enum.TryParse(message.MessageHeader.MessageID, out messageId);
                    // An id that does not parse, or that has no mapping, gets the CleanFiles
                    // tracker key (see GetMessageTrackerkey).
                    EMessageTrackerkey messageTrackerkeyId = GetMessageTrackerkey(message.MessageHeader.MessageID);
                    // A fresh GUID is created for each request. It is stored with the message id
                    // in the job details, and TimeoutResponse later reports it.
                    requestId = Guid.NewGuid().ToString();
                    HandlerUtilities.AddJobDetails(requestId, messageId);
                    // Construct a scan request object
                    SoftwareScanRequest request = new SoftwareScanRequest
                    {
                        RequestDetails = new RequestDetails() { RequestId = requestId.ToString(), LaunchContext = ELaunchContext.AppUI },
                        ScanID = GetScanID(message.MessageHeader.MessageID, message.MessageHeader.Command),
                        Type = DictionaryUtility.GetDictionaryKeyValue(message.MessageHeader.Message, ESreResponseKeys.Type.ToString()),
                        TriggerSourceSessionId = ApplicationConstants.SessionId
                    };
                    // The scan source must be set before SetIotScanReadiness, which acts only when
                    // the source is IoT. UIConstants.SourceOfScan is static, so each new request
                    // overwrites it.
                    request.RequestDetails.ScanSource = UiPluginHelper.GetScansource(message);
                    UIConstants.SourceOfScan = request.RequestDetails.ScanSource; // For Audit Log
                    SetIotScanReadiness(request);

                    // The plugin is resolved as a COM service on every call. A null result means
                    // the scan cannot start and leads to error 1002.
                    ISreDiagnostics? sreDiagnostics = _pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(ISreDiagnostics), EServiceType.COM) as ISreDiagnostics;

                    if (sreDiagnostics is not null)
                    {
                        // The handler is removed before it is added, so repeated scans on the same
                        // plugin instance keep a single subscription and each progress event
                        // reaches the event processor once.
                        sreDiagnostics.ProgressEvent -= _softwareDiagsEventProcessor.OnProgressChangeEvent;
                        sreDiagnostics.ProgressEvent += _softwareDiagsEventProcessor.OnProgressChangeEvent;
                        // The tracker is registered before the scan starts, so a scan that never
                        // reports progress still ends in TimeoutResponse.
                        _messageTracker.Register(messageTrackerkeyId, TimeoutResponse, 900); //Give a default timeout of 15 minutes
                        // SreDiagnostics plugin has started, so details will be logged
                        UIConstants.AnyUserActivityDone = true;
                        // An id with no case in RunSoftwareScan starts no scan, while the tracker
                        // registration above stays in place.
                        RunSoftwareScan(request, messageId, sreDiagnostics);
                    }
                    else
                    {
                        Logger.Info($"Software remediation plugin not available. So, unable to initiate the {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} software scan.");
                        MessageResponse response = ConstructErrorMessageResponse(message, new ErrorDetails() { Code = 1002, Description = "Software remediation plugin not available. So, unable to initiate software scan" });
                        SoftwareDiagsHelper.SendErrorMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, response);
                    }
                }
                else
                {
                    Logger.Info($"DordeTor is busy with another job. So, unable to initiate the {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} software scan.");
                    MessageResponse response = ConstructErrorMessageResponse(message, new ErrorDetails() { Code = 1015, Description = "System is busy with an another scan. So, unable to initiate software scan" });
                    SoftwareDiagsHelper.SendErrorMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, response);
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred while processing {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} from the UI : {ex.Message}");
                MessageResponse response = ConstructErrorMessageResponse(message, new ErrorDetails() { Code = 1002, Description = "An unexpected error occurred" });
                SoftwareDiagsHelper.SendErrorMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, response);
            }
        }

        /// <summary>
        /// To process cancel events of 'SoftwareDiagnostics'
        /// </summary>
        /// <param name="message">Message received from UI</param>
        public void CancelHandlerInvokeProcessor(BaseModel message)
        {
            // Cancelling relies on the messageId field from the last HandlerInvokeProcessor call.
            // The tracker key of that scan is unregistered, so its timeout stops applying, and a
            // CancelScan key with its own timeout takes its place.
            try
            {
                EMessageTrackerkey messageTrackerkey = GetMessageTrackerkey(messageId.ToString());
                _messageTracker.UnRegister(messageTrackerkey);
                // requestId is replaced here, so a timeout that fires afterwards reports the
                // cancel request's id rather than the scan's id.
                requestId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.SoftwareScanCancel);
                // ScanID here is the raw MessageID, without the command-based mapping that
                // GetScanID applies when a scan starts.
                SoftwareScanRequest request = new SoftwareScanRequest
                {
                    RequestDetails = new RequestDetails()
                    {
                        RequestId = requestId.ToString(),
                        LaunchContext = ELaunchContext.AppUI,
                        ScanSource = EScanSource.UI
                    },
                    ScanID = message.MessageHeader.MessageID,
                    Chatbot = false
                };
                // Registering a progress timeout for 5 mins
                _messageTracker.Register(EMessageTrackerkey.CancelScan, TimeoutResponse, 300);
                ISreDiagnostics? sreDiagnostics = _pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(ISreDiagnostics), EServiceType.COM) as ISreDiagnostics;
                sreDiagnostics.CancelScanAsync(request);
            }
            catch (Exception ex)
            {
                Logger.Error("An internal error occurred while sending cancel message to the software remediation plugin : " + ex.Message);
            }
        }

        /// <summary>
        /// Handles a response from the remediation plugin. An error response uploads debug logs,
        /// reports error 1002 to the UI and resets the state. A normal response is forwarded as
        /// progress, and it either keeps the tracker waiting or, when a redirect is required,
        /// finishes the scan.
        /// </summary>
        public void ApiInvokeProcessor(MessageResponse response)
        {
            try
            {
                // This local variable shadows the messageId field. Its value comes from the
                // response's request id, so the field that holds the last started scan is left
                // unchanged here.
                string messageId = HandlerUtilities.GetApiMessageIdFromRequestId(response);
                EMessageTrackerkey eMessageTrackerkey = GetMessageTrackerkey(messageId);
                SreResponseData responseData = response.ResponseData as SreResponseData;
                // The command is stored so that a later TimeoutResponse reports the last command
                // the plugin sent.
                currentCommand = responseData.Command;

                if (response.ErrorDetails != null)
                {
                    // Three debug log types are collected for upload before the error is passed on
                    // to the UI.
                    IFileUpload? fileUpload = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload;
                    List<DebugLogsRequest> logList = new List<DebugLogsRequest>
                    {
                        UiPluginHelper.GetDebugLogInfo(EDebugLogType.SoftwareIssueAutoRecoveryArtifact),
                        UiPluginHelper.GetDebugLogInfo(EDebugLogType.GPULogInfo),
                        UiPluginHelper.GetDebugLogInfo(EDebugLogType.Installdria)
                    };
                    fileUpload.UploadDebugLogsAsync(logList).GetAsyncResult(false);
                    fileUpload.UploadDebugLogsAsync(logList);

                    //As the SR Error Code is not aligned with Error message - Both MS and UPGRADESA scan - whatever error, the error description will not be taken from SR response
                    response.ErrorDetails.Code = 1002;
                    //After Sending error message to UI, Reset Software diagnostic and CDS state
                    SoftwareDiagsHelper.SendErrorMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, response);
                    // The reset happens after the error is sent. It unregisters the tracker key,
                    // so no timeout follows the error.
                    ResetSoftwareDiagsState(eMessageTrackerkey);
                }
                else
                {
                    // If the message id does not parse as an EApiMessageId, nothing is sent and
                    // the tracker is left as it is.
                    EApiMessageId? apiMessageId = GetSreMessageId(messageId);
                    if (apiMessageId is not null)
                    {
                        // The tracker key picks the progress format. The four network DIY keys use
                        // the optimize-network DIY message, DIYDetailedScan uses the DIY20
                        // message, and any other key uses the generic progress message. For
                        // example, a DIY20 response maps to DIYDetailedScan and goes through
                        // SendDIY20ProgressMessageToUI.
                        switch (eMessageTrackerkey)
                        {
                            case EMessageTrackerkey.GetOptimizeNetworkDIY:
                            case EMessageTrackerkey.DIY1:
                            case EMessageTrackerkey.DIY13WiredActiveInterface:
                            case EMessageTrackerkey.DIY13WirelessAvailableDevices:
                                SoftwareDiagsHelper.SendOptimizeNetworkDIYProgressMessageToUI(response, _messageRouter);
                                break;
                            case EMessageTrackerkey.DIYDetailedScan:
                                SoftwareDiagsHelper.SendDIY20ProgressMessageToUI(response, _messageRouter);
                                break;
                            default:
                                SoftwareDiagsHelper.SendProgressMessageToUI(response, _messageRouter);
                                break;
                        }
                        // Wait for sr response for 100/100 or MAX/MAX progress
                        if (!responseData.IsRedirectRequired)
                        {
                            // The scan is still running, so the tracker entry is kept and only its
                            // progress is reset.
                            _messageTracker.ResetProgress(eMessageTrackerkey);
                        }
                        else // Redirection is required, so no need to wait for 100/100 or MAX/MAX progress anymore.
                        {
                            Logger.Info($"Received 100/100 progress message from SWDiagnostics for {messageId} Scan");
                            // On a redirect, the tracker is unregistered and the app state removed
                            // before the final message goes to the UI.
                            ResetSoftwareDiagsState(eMessageTrackerkey);
                            UiPluginHelper.SendFinalMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, EOperationType.SoftwareDiagnostics, EScanSource.UI, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occurred while processing the message from the software remediation plugin : " + ex.Message);
            }
        }

        /// <summary>
        /// UnSubscribes Software diagnostics events from the plugin
        /// </summary>
        public void UnsubscribeAndTerminateSreProcess()
        {
            // The progress handler is detached before the plugin is asked to terminate, so later
            // events from the plugin no longer reach the event processor.
            ISreDiagnostics sreDiagnostics = _pluginResolver.GetExternalPlugin(UIPlugin.UIAgent,
                typeof(ISreDiagnostics), EServiceType.COM) as ISreDiagnostics;
            sreDiagnostics.ProgressEvent -= _softwareDiagsEventProcessor.OnProgressChangeEvent;
            sreDiagnostics.TerminateSoftwareDiagsProcessAsync();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the software diagnostics state in UI
        /// </summary>
        /// <param name="messageTrackerkey">Key to unregister message tracker</param>
        private void ResetSoftwareDiagsState(EMessageTrackerkey messageTrackerkey)
        {
            // Unregistering first stops the timeout for this key. The next steps drop the agent
            // event subscription and the UI app state for software diagnostics.
            _messageTracker.UnRegister(messageTrackerkey);
            UiPluginHelper.UnsubscribeSoftwareAgentEvent(_pluginResolver);
            ICentralDataStore? centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The removal is waited on synchronously, so this method returns only after it
            // completes. Without a central data store, the null-conditional skips the whole call
            // chain.
            centralDataStore?.RemoveCurrentAppStateAsync(EOperationType.SoftwareDiagnostics, EScanSource.UI).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The message tracker calls this when a registered key times out. Because it receives no
        /// arguments, it builds the error response from the shared messageId, requestId and
        /// currentCommand fields.
        /// </summary>
        private void TimeoutResponse()
        {
            Logger.Error("Software scan progress timeout occured");
            string scanname = messageId.ToString();
            // Start and UIRecheck ids are reported under the I13 scan name. For example, a
            // messageId named UIRecheck gives "I13", while DIY20 stays "DIY20". The names are
            // compared as strings because the two values come from different enums.
            if (messageId.ToString() == ESoftwareScanType.Start.ToString() || messageId.ToString() == ESoftwareScanType.UIRecheck.ToString())
            {
                scanname = ESoftwareScanType.I13.ToString();
            }
            // The response reports 100/100 progress with error 1002 and carries the most recent
            // requestId.
            MessageResponse messageResponse = new MessageResponse
            {
                ResponseData = new SreResponseData()
                {
                    ScanName = scanname,
                    Command = currentCommand,
                    MaxValue = 100,
                    CurrValue = 100
                },
                ErrorDetails = new ErrorDetails()
                {
                    Code = 1002,
                    Description = "Message timeout occured for the scan progress"
                },
                RequestDetails = new List<RequestDetails>()
                {
                    new RequestDetails
                    {
                        RequestId = requestId
                    }
                }
            };
            //In SR related timeout exception
            SoftwareDiagsHelper.SendErrorMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, messageResponse);
        }

        /// <summary>
        /// Gets Message tracker key
        /// </summary>
        /// <param name="messageIdText">Response Id</param>
        /// <returns>Returns Message tracker key enum</returns>
        private static EMessageTrackerkey GetMessageTrackerkey(string messageIdText)
        {
            // The key starts as CleanFiles, so text that does not parse, or that parses to an id
            // with no case below, returns CleanFiles. For example, "DIY20" returns
            // DIYDetailedScan, and an unknown text returns CleanFiles.
            EApiMessageId? messageId = GetSreMessageId(messageIdText);
            EMessageTrackerkey eMessageTrackerkey = EMessageTrackerkey.CleanFiles;

            if ((messageId.HasValue) && (messageId.HasValue))
            {
                switch (messageId)
                {
                    case EApiMessageId.CleanFiles:
                        eMessageTrackerkey = EMessageTrackerkey.CleanFiles;
                        break;

                    case EApiMessageId.OptimizeNetwork:
                        eMessageTrackerkey = EMessageTrackerkey.DisableStartupPrograms;
                        break;

                    case EApiMessageId.TunePerformance:
                        eMessageTrackerkey = EMessageTrackerkey.RemindMeLater;
                        break;

                    case EApiMessageId.Security:
                        eMessageTrackerkey = EMessageTrackerkey.TunePerformance;
                        break;

                    case EApiMessageId.DIY1:
                        eMessageTrackerkey = EMessageTrackerkey.GetOptimizeNetworkDIY;
                        break;

                    case EApiMessageId.DIY3:
                        eMessageTrackerkey = EMessageTrackerkey.DIY1;
                        break;

                    case EApiMessageId.DIY4:
                        eMessageTrackerkey = EMessageTrackerkey.DIY13WiredActiveInterface;
                        break;

                    case EApiMessageId.DIY5:
                        eMessageTrackerkey = EMessageTrackerkey.DIY13WirelessAvailableDevices;
                        break;

                    case EApiMessageId.DIY6:
                        eMessageTrackerkey = EMessageTrackerkey.DIY15WiredTroubleshoot;
                        break;

                    case EApiMessageId.DIY13:
                        eMessageTrackerkey = EMessageTrackerkey.DIY15WirelessTroubleshoot;
                        break;

                    case EApiMessageId.DIY15:
                        eMessageTrackerkey = EMessageTrackerkey.DIY15NetworkOptimize;
                        break;

                    case EApiMessageId.DIY20:
                        eMessageTrackerkey = EMessageTrackerkey.DIYDetailedScan;
                        break;

                    case EApiMessageId.BoostPerformance:
                        eMessageTrackerkey = EMessageTrackerkey.DIYPCDoctorFirmware;
                        break;
                    default:
                        break;
                }
            }

            return eMessageTrackerkey;
        }

        /// <summary>
        /// Gets the messageid as SReEnum
        /// </summary>
        /// <param name="messageId">Message Id</param>
        /// <returns>Returns the message id enum, or null if it cannot be parsed</returns>
        private static EApiMessageId? GetSreMessageId(string messageId)
        {
            // With this overload, Enum.TryParse is case-sensitive and also accepts numeric text.
            // So "DIY20" parses, "diy20" gives null, and a digit string parses even to a value
            // with no named member.
            if (Enum.TryParse(messageId, out EApiMessageId id))
            {
                return id;
            }
            return null;
        }

        /// <summary>
        /// Get ScainID based on Request Type
        /// </summary>
        /// <param name="messageId">MessageId</param>
        /// <param name="command">Command</param>
        /// <returns>ScanID</returns>
        private static string GetScanID(string messageId, string command)
        {
            // The message id is the scan id unless one of the checks below replaces it. Ids other
            // than DIY1 and DIY20 pass through unchanged.
            string scanId = messageId;
            // For DIY1 the command chooses the scan, for example "Wired" gives
            // OSUpgradeWired, and an unknown command keeps the message id.
            if (messageId == EApiMessageId.DIY1.ToString())
            {
                switch (command)
                {
                    case "UITroubleshoot":
                        scanId = EApiMessageId.DIY1.ToString();
                        break;

                    case "Wired":
                        scanId = EApiMessageId.OSUpgradeWired.ToString();
                        break;

                    case "Wireless":
                        scanId = EApiMessageId.OSUpgradeWireless.ToString();
                        break;

                    case "UIRecheck":
                        scanId = EApiMessageId.OSUpgradeRecheck.ToString();
                        break;

                    default:
                        break;
                }
            }
            if (messageId == EApiMessageId.DIY20.ToString())
            {
                // For DIY20 only "Recheck" is special; any other command, including null,
                // gives DIY20.
                if (command == "Recheck")
                {
                    scanId = EApiMessageId.StartRecheck.ToString();
                }
                else
                {
                    scanId = EApiMessageId.DIY20.ToString();
                }
            }
            // Security with Start yields Security, which is the starting value, so Security keeps
            // its own name whatever the command.
            if (messageId == EApiMessageId.Security.ToString() && command == "Start")
            {
                scanId = EApiMessageId.Security.ToString();
            }
            return scanId;
        }

        /// <summary>
        /// Set Iot scan readiness
        /// </summary>
        /// <param name="request">Soft scan request</param>
        private void SetIotScanReadiness(SoftwareScanRequest request)
        {
            // Only IoT-sourced requests are changed: they are flagged to generate a report on
            // completion, and the IoT plugin is given the request id. Without the IoT plugin, the
            // error is logged and the request goes out unchanged.
            if (request.RequestDetails.ScanSource == EScanSource.IoT)
            {
                IIotPlugin? iotPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                if (iotPlugin is null)
                {
                    Logger.Error("IOT plugin not available. So, unable to set IOT scan readiness");
                    return;
                }
                request.GenerateReportOnScanComplete = true;
                iotPlugin.IotScanReadinessAsync(request.RequestDetails.RequestId.ToString());
            }
        }

        /// <summary>
        /// Runs the software scan based on the messageId
        /// </summary>
        /// <param name="request">Request object with request details</param>
        /// <param name="messageId">Message Id</param>
        /// <param name="sreDiagnostics">Software diagnostics asynchronous</param>
        private static void RunSoftwareScan(SoftwareScanRequest request, EApiMessageId messageId, ISreDiagnostics sreDiagnostics)
        {
            // Several message ids share one plugin scan. CleanFiles and DIY13 run the clean file
            // scan, and OptimizeNetwork, DIY1, DIY3, DIY4, DIY5 and DIY20 run the network
            // optimization scan. TunePerformance and DIY15 run the tune scan, Security and DIY6
            // the security scan, and BoostPerformance its own scan.
            switch (messageId)
            {
                case EApiMessageId.CleanFiles:
                case EApiMessageId.DIY13:
                    sreDiagnostics.RunCleanFileScanAsync(request);
                    break;
                case EApiMessageId.OptimizeNetwork:
                case EApiMessageId.DIY1:
                case EApiMessageId.DIY3:
                case EApiMessageId.DIY4:
                case EApiMessageId.DIY5:
                case EApiMessageId.DIY20:
                    sreDiagnostics.RunNetworkOptimizationScanAsync(request);
                    break;
                case EApiMessageId.TunePerformance:
                case EApiMessageId.DIY15:
                    sreDiagnostics.RunTunePerformanceScanAsync(request);
                    break;
                case EApiMessageId.Security:
                case EApiMessageId.DIY6:
                    sreDiagnostics.RunSecurityScanAsync(request);
                    break;
                case EApiMessageId.BoostPerformance:
                    sreDiagnostics.RunBoostPerformanceScanAsync(request);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Error responses echo the received MessageID and Command as the scan name and command,
        /// and report progress 100.
        /// </summary>
        private static MessageResponse ConstructErrorMessageResponse(BaseModel message, ErrorDetails errorDetails)
        {
            return new MessageResponse
            {
                ErrorDetails = errorDetails,
                Progress = 100,
                ResponseData = new SreResponseData
                {
                    ScanName = message.MessageHeader.MessageID,
                    Command = message.MessageHeader.Command
                }
            };
        }
        #endregion
    }
}
