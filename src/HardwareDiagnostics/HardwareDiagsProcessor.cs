/*
 * Coordinates hardware diagnostics from the UI side: it starts background system enumeration,
 * starts hardware test runs or a BSOD scan through an externally resolved diagnostics plugin, and
 * turns stored alert and case records into lists for display. Most operations resolve the central
 * data store from the plugin resolver on each call and block synchronously on its async methods.
 * Enumeration and test starts first detach and then attach event-processor handlers on the
 * plugin's progress event, register a callback with the message tracker, and then fire an
 * unawaited plugin call. Failures go through HandleError, which reports to the event processor,
 * records the scan error code, sends the final UI message and flushes state. ProcessRequest relies
 * on FormDiagnosticScanInformation writing the shared UIConstants.DiagnosticScanInformation before
 * it reads the flow type.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers.RunAll;
using Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{
    /// <summary>
    /// Windows-only for the platform analyzer. The class holds only readonly references to
    /// collaborators; the mutable state it touches lives in static members such as UIConstants and
    /// HardwareDiagsUtility.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HardwareDiagsProcessor : IHardwareDiagsProcessor
    {
        #region Private Members

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HardwareDiagsProcessor));

        /// <summary>
        /// Message Tracker
        /// </summary>
        private readonly IMessageTracker MessageTracker;

        /// <summary>
        /// Hardware Diag Event Procesor
        /// </summary>
        private readonly IHardwareDiagsEventProcessor HardwareDiagsEventProcessor;

        /// <summary>
        /// Message Router Manager
        /// </summary>
        private readonly IMessageRouterManager MessageRouterManager;

        /// <summary>
        /// Resolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Helper Class to process Init commands
        /// </summary>
        private readonly IInitExtensionHelper InitExtensionHelper;

        /// <summary>
        /// Window launcher
        /// </summary>
        private readonly IServiceWindowLauncher ServiceWindowLauncher;

        /// <summary>
        /// Registry utility object
        /// </summary>
        private readonly IRegistryUtility RegistryUtility;
        #endregion

        #region Constructor
        /// <summary>
        /// Instantiate the instance of HardwareDiagsProcessor
        /// </summary>
        public HardwareDiagsProcessor(IMessageTracker messageTracker, IHardwareDiagsEventProcessor hardwareDiagsEventProcessor, IMessageRouterManager messageRouterManager, IPluginResolver pluginResolver,
            IServiceWindowLauncher serviceWindowLauncher, IInitExtensionHelper initExtensionHelper, IRegistryUtility registryUtility)
        {
            // Stores the injected collaborators as they are. No argument is null-checked, so a
            // null dependency surfaces only when a method first uses it.
            MessageTracker = messageTracker;
            HardwareDiagsEventProcessor = hardwareDiagsEventProcessor;
            MessageRouterManager = messageRouterManager;
            PluginResolver = pluginResolver;
            RegistryUtility = registryUtility;
            ServiceWindowLauncher = serviceWindowLauncher;
            InitExtensionHelper = initExtensionHelper;
        }
        #endregion

        /// <summary>
        /// Gets System Information
        /// </summary>
        /// <param name="enumerationType"></param>
        public void GetSystemInfoFromDiagnostic(EEnumerationType enumerationType)
        {
            // Only a background enumeration may be served from cache. Any other enumeration type
            // always goes on to ask the diagnostics plugin for fresh data.
            if (enumerationType.Equals(EEnumerationType.BackGround))
            {
                // When the cached data is under 24 hours old and in the current culture (see
                // IsEnumerationValid), completion is signalled at once, and no plugin call or
                // state entry is made.
                if (IsEnumerationValid())
                {
                    Logger.Debug("using enumeration from cached object.");
                    HardwareDiagsHelper.EnumerationProcessCompleted();
                    return;
                }
            }
            // The internal data store supplies both the running-state check and the culture used
            // for the request.
            var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // A self-initiated enumeration entry already in the app state means another
            // enumeration is in flight, so this call returns without starting a second one.
            bool isEnumerationScanRunning = IsEnumerationScanRunning(dataStore);
            Logger.Info($"Enumeration running status: {isEnumerationScanRunning}");
            if (isEnumerationScanRunning)
            {
                return;
            }
            // Blocks on the async setting read. The value is passed through unchanged even if
            // empty, unlike TriggerBsodRequest, which falls back to en-US.
            var language = dataStore.GetAppSettingsValueAsync(EAppSetting.LastUsedCulture).ConfigureAwait(false).GetAwaiter().GetResult();
            // A fresh id is recorded as a SystemInfo job through HandlerUtilities before the
            // plugin is called.
            var requestId = Guid.NewGuid().ToString();
            HandlerUtilities.AddJobDetails(requestId, EApiMessageId.SystemInfo);
            var request = new SystemInfoRequest()
            {
                RequestDetails = new RequestDetails()
                {
                    RequestId = requestId.ToString(),
                    LaunchContext = ELaunchContext.DordeTorClient,
                    ScanSource = EScanSource.SelfInitiated,
                },
                Language = language,
                EnumerationType = enumerationType
            };
            // The diagnostics plugin is an external service. If it cannot be resolved as
            // IHardwareDiagnostics, the else branch runs the failure path.
            var hardwareDiagPlugin = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.DiagnosticAgent) as IHardwareDiagnostics;
            if (hardwareDiagPlugin != null)
            {
                // Removing the handler before adding it keeps repeated calls on the same plugin
                // instance from stacking duplicate enumeration handlers.
                hardwareDiagPlugin.OnProgressChanged -= HardwareDiagsEventProcessor.OnEnumerationProgressChangeEvent;
                hardwareDiagPlugin.OnProgressChanged += HardwareDiagsEventProcessor.OnEnumerationProgressChangeEvent;
                // Registers HandleEnumerationFailure under the Enumeration key with 120. That
                // callback's own log line calls this case a timeout.
                MessageTracker.Register(EMessageTrackerkey.Enumeration, HandleEnumerationFailure, 120);
                Logger.Info("Background enumeration triggered");
                // Records a self-initiated enumeration state, which is the entry
                // IsEnumerationScanRunning looks for. While it is present, later calls return
                // early. The save is not awaited.
                dataStore.SaveCurrentAppStateAsync(new StateInfo()
                {
                    Context = ELaunchContext.DordeTorClient,
                    CurrentOwner = EScanSource.SelfInitiated,
                    IsServiceBusy = false,
                    IsUIBusy = false,
                    OperationType = EOperationType.EnumerationService
                });
                // Not awaited, so progress and results arrive only through the OnProgressChanged
                // handler attached above.
                hardwareDiagPlugin.GetSystemInfoAsync(request);
            }
            else
            {
                // Mirrors HandleEnumerationFailure (completion signal, flush, log upload) and then
                // reports the service running status as an error, with its numeric value as the
                // code and its name as the description.
                Logger.Error("HardwareDiagPlugin not resolved. Hence skipping enumeration");
                HardwareDiagsHelper.EnumerationProcessCompleted();
                HardwareDiagsHelper.FlushEnumerationData(PluginResolver, MessageTracker);
                UiPluginHelper.UploadLogsOnFailure(PluginResolver, EDebugLogType.DiagnosticAgent);
                var serviceRunningStatus = RegistryUtility.ServiceRunningStatus(typeof(IHardwareDiagnostics));
                HandleError(new ErrorDetails { Description = serviceRunningStatus.ToString(), Code = (int)serviceRunningStatus });
            }
        }
        /// <summary>
        /// Indicates whether enumeration scan is running or not
        /// </summary>
        /// <param name="dataStore"></param>
        /// <returns></returns>
        private static bool IsEnumerationScanRunning(ICentralDataStore dataStore)
        {
            // A null data store or a null state list both count as not running. Only entries that
            // are both EnumerationService and SelfInitiated match, so an enumeration owned by
            // another scan source does not block a new one.
            var stateInfoList = dataStore?.GetCurrentAppStateAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (stateInfoList == null)
                return false;
            return stateInfoList.Any(item => item.OperationType == EOperationType.EnumerationService && item.CurrentOwner == EScanSource.SelfInitiated);
        }
        /// <summary>
        /// Processes request which is of type base model
        /// </summary>
        /// <param name="request"></param>
        /// <param name="isBsod"></param>
        public void ProcessRequest(BaseModel request,bool isBsod = false)
        {
            // Any exception in the steps below is turned into the same generic CommonErrorCode
            // error through HandleError.
            try
            {
                // Must run first. It rewrites UIConstants.DiagnosticScanInformation; the switch
                // below reads its flow type, and its scan source is later copied into
                // UIConstants.SourceOfScan.
                FormDiagnosticScanInformation(request);
                // A null message dictionary would make the ContainsKey lookups in
                // FormRunTestRequest throw, so it is rejected here with a generic error.
                if (request.MessageHeader.Message == null)
                {
                    HandleError(new ErrorDetails { Code = (int)ErrorCode.CommonErrorCode, Description = "Hardware Diagnostics Process Request failure" });
                    return;
                }
                TempAdminAccessPasscodePage tempAdminOrigin;
                // Maps the flow type to the page used for the temporary admin passcode check. For
                // example, a RunComponent command yields PartialScan and so the
                // TroubleShootGuideOrBsod page; an unmatched flow falls back to
                // DefaultOrPartialScan.
                switch (UIConstants.DiagnosticScanInformation.DiagnosticFlowType)
                {
                    case EDiagnosticFlowType.DefaultScan:
                        tempAdminOrigin = TempAdminAccessPasscodePage.DefaultOrPartialScan;
                        break;
                    case EDiagnosticFlowType.PartialScan:
                        tempAdminOrigin = TempAdminAccessPasscodePage.TroubleShootGuideOrBsod;
                        break;
                    case EDiagnosticFlowType.ComprehensiveScan:
                        tempAdminOrigin = TempAdminAccessPasscodePage.ComprehensiveScan;
                        break;
                    default:
                        tempAdminOrigin = TempAdminAccessPasscodePage.DefaultOrPartialScan;
                        break;
                }
                Logger.Info($"Checking for temp admin session");
                // The run is refused only when both checks fail: there is no valid temp admin
                // session for that page, and the IT admin has not allowed the AllowCustomers
                // preference.
                if (!UiPluginHelper.IsTempAdminSessionValid(PluginResolver, request, tempAdminOrigin))
                {
                    if (!UiPluginHelper.IsPreferenceAllowedByItAdmin(PluginResolver, EFeatureName.AllowCustomers.ToString()))
                    {
                        HandleError(new ErrorDetails { Code = (int)ErrorCode.TemporaryAdminAccessPasscodeValidationFailed, Description = "TemporaryAdminAccessPasscodeValidationFailed" });
                        return;
                    }
                }
                // Checks the shared system state for Diagnostics. When it is not free, no plugin
                // is touched and a busy error is reported instead.
                if (UiPluginHelper.IsSystemStateFree(PluginResolver, EOperationType.Diagnostics))
                {
                    // Built before the branch so its request id exists. LoadRunTestRequestArgs
                    // records that id as a Diagnostics job even when isBsod later sends a separate
                    // BSOD request instead.
                    var runTestRequest = FormRunTestRequest(request);
                    UIConstants.SourceOfScan = UIConstants.DiagnosticScanInformation.ScanSource;
                    // For a RunAllComplete scan, the IoT plugin is told the new request id. That
                    // call is not awaited.
                    if (UIConstants.SourceOfScan == EScanSource.RunAllComplete)
                    {
                        var iotPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                        iotPlugin.IotScanReadinessAsync(runTestRequest.RequestDetails.RequestId.ToString());
                    }
                    // Hands off to the private overload, which chooses between the BSOD request
                    // and the run-test request.
                    ProcessRequest(request,isBsod, runTestRequest);
                }
                else
                {
                    Logger.Info($"UI busy with another scan. Unable to start Hardware Diags scan.");
                    HandleError(new ErrorDetails { Code = (int)ECentralDataStoreErrorCode.ErrorRunningApp, Description = "UI busy with another scan. Unable to start Hardware Diags scan." });
                }

            }
            catch (Exception)
            {
                HandleError(new ErrorDetails { Code = (int)ErrorCode.CommonErrorCode, Description = "Hardware Diagnostics Process Request failure" });
            }
        }

        /// <summary>
        /// Triggers bsod scan
        /// </summary>
        /// <param name="request"></param>
        /// <param name="hardwareDiagPlugin"></param>
        private void TriggerBsodRequest(BaseModel request, IHardwareDiagnostics hardwareDiagPlugin)
        {
            // Runs inside the Task.Run started by the private ProcessRequest, so the blocking data
            // store and policy calls here do not hold up its caller.
            var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            var language = dataStore.GetAppSettingsValueAsync(EAppSetting.LastUsedCulture).ConfigureAwait(false).GetAwaiter().GetResult();
            // A null or empty culture falls back to en-US.
            if (string.IsNullOrEmpty(language))
            {
                language = "en-US";
            }
            // Parent PID and window handle are parsed with Convert.ToInt32 from the message
            // values' string form, or are 0 when absent. The BSOD request gets its own new request
            // id, separate from the run-test request built earlier.
            BsodRequest bsodRequest = new BsodRequest()
            {
                Language = language,
                LaunchContext = ELaunchContext.DordeTorClient,
                ProcessId = request.MessageHeader.Message.ContainsKey(ERunDiags.ParentPID.ToString()) ? Convert.ToInt32(request.MessageHeader.Message[ERunDiags.ParentPID.ToString()].ToString()) : 0,
                ParentHandle = request.MessageHeader.Message.ContainsKey(ERunDiags.ParentWindowHandle.ToString()) ? Convert.ToInt32(request.MessageHeader.Message[ERunDiags.ParentWindowHandle.ToString()].ToString()) : 0,
                SelectedDevices = new List<SelectedDeviceInfo>(),
                RequestDetails = new RequestDetails
                {
                    RequestId = Guid.NewGuid().ToString(),
                    ScanSource = EScanSource.SelfInitiated
                },
            };
            var policyManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            // Adds a single device entry whose script name the policy manager resolves from the
            // key BSOD.
            bsodRequest.SelectedDevices.Add(new SelectedDeviceInfo { ScriptFileName = policyManager.GetHwDiagnosticScriptsAsync("BSOD").ConfigureAwait(false).GetAwaiter().GetResult() });
            Logger.Debug("Calling BSOD as part of run all");
            // The BSOD request id is recorded as a Diagnostics job before the unawaited BSOD call.
            HandlerUtilities.AddJobDetails(bsodRequest.RequestDetails.RequestId, EApiMessageId.Diagnostics);
            hardwareDiagPlugin.BSODCallAsync(bsodRequest);
        }

        /// <summary>
        /// Process TTK request to launch UI
        /// </summary>
        public void ProcessTTKRequest()
        {
            // Asks UiPluginHelper to launch the UI in ListenToTTK mode, with no action and a new
            // TTK3 session id, as a self-initiated launch.
            UiPluginHelper.CheckAndLaunchUI(new CommandLineArgs()
            {
                Action = LaunchAction.None.ToString(),
                Mode = LaunchMode.ListenToTTK.ToString(),
                SessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.TTK3)
            }, MessageRouterManager, ServiceWindowLauncher, PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore, EScanSource.SelfInitiated);
        }

        /// <summary>
        /// Gets hardware issue list from latest alert details
        /// </summary>
        /// <returns></returns>
        public List<HardwareIssue> GetHardwareIssueDetails()
        {
            // Returns an empty list, never null, when there are no alerts to process.
            var issueDetails = new List<HardwareIssue>();
            var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            var alertDetails = dataStore.GetAlertDetailsToBeProcessedAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (alertDetails == null || alertDetails.Count == 0)
            {
                return issueDetails;
            }
            // SmartAlert entries are excluded, so a store holding only SmartAlert alerts also
            // yields an empty result.
            alertDetails = alertDetails.Where(x => x.EventSource != EEventSource.SmartAlert)?.ToList();
            if (alertDetails == null || alertDetails.Count == 0)
            {
                return issueDetails;
            }
            // Keeps the first alert per TrapId, in order of first appearance. For example, alerts
            // with TrapIds 7, 7, 9 give two issues, one for 7 and one for 9.
            var uniqueAlert = alertDetails.GroupBy(x => x.TrapId).Select(x => x.FirstOrDefault());
            HardwareIssue hwIssue = null;
            foreach (var alert in uniqueAlert)
            {
                if (alert != null)
                {
                    // Builds resource key strings rather than display text. TrapId 7 with no
                    // EventId gives IssueTitle_7, SolutionTitle_7 and SolutionDescription_7.
                    // GetHardwareStatus reads the data store once per issue and returns WARNING,
                    // CRITICAL or null.
                    if (string.IsNullOrEmpty(alert.EventId))
                    {
                        hwIssue = new HardwareIssue()
                        {
                            Issue = "IssueTitle_" + alert.TrapId,
                            SolutionTitle = "SolutionTitle_" + alert.TrapId,
                            SolutionDescription = "SolutionDescription_" + alert.TrapId,
                            Commodity = alert.Commodity,
                            Type = GetHardwareStatus()
                        };
                        issueDetails.Add(hwIssue);
                    }
                    else
                    {
                        // With an EventId, it is appended after the TrapId: TrapId 7 and EventId 3
                        // give IssueTitle_7_3 and the matching solution keys.
                        hwIssue = new HardwareIssue()
                        {
                            Issue = "IssueTitle_" + alert.TrapId + "_" + alert.EventId,
                            SolutionTitle = "SolutionTitle_" + alert.TrapId + "_" + alert.EventId,
                            SolutionDescription = "SolutionDescription_" + alert.TrapId + "_" + alert.EventId,
                            Commodity = alert.Commodity,
                            Type = GetHardwareStatus()
                        };
                        issueDetails.Add(hwIssue);
                    }
                }
            }
            return issueDetails;
        }

        /// <summary>
        /// Gets recommendation status from latest alert details
        /// </summary>
        /// <returns></returns>
        public List<string> GetRecommendationStatus()
        {
            // Applies the same SmartAlert filter and first-per-TrapId grouping as
            // GetHardwareIssueDetails, so for the same stored alerts its entries follow the same
            // order as that method's issues.
            var statusList = new List<string>();
            var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            var alertDetails = dataStore.GetAlertDetailsToBeProcessedAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (alertDetails == null || alertDetails.Count == 0)
            {
                return statusList;
            }
            alertDetails = alertDetails.Where(x => x.EventSource != EEventSource.SmartAlert)?.ToList();
            if (alertDetails == null || alertDetails.Count == 0)
            {
                return statusList;
            }
            var uniqueAlert = alertDetails.GroupBy(x => x.TrapId).Select(x => x.FirstOrDefault());
            foreach (var alert in uniqueAlert)
            {
                // Each entry is the enum name of that alert's recommendation status.
                statusList.Add(alert.AlertRecommendations.RecommendationStatus.ToString());
            }
            return statusList;
        }

        /// <summary>
        /// Gets last issue time from latest alert details
        /// </summary>
        /// <returns></returns>
        public string GetLastHwIssueTime()
        {
            // Unlike the two methods above, this considers all alerts, including SmartAlert ones,
            // when picking the latest time.
            var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            var alertDetails = dataStore.GetAlertDetailsToBeProcessedAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // Takes the largest ModifiedTime. A null alert list gives null, and the method then
            // returns an empty string.
            var modifiedTime = alertDetails?.OrderByDescending(x => x.ModifiedTime).Select(x => x.ModifiedTime).FirstOrDefault();
            Logger.Debug($"GetLastHwIssueTime [{modifiedTime}]");
            if (modifiedTime == null)
            {
                return string.Empty;
            }
            // Converts the Unix timestamp to a system date time and formats it with the invariant
            // culture as month/day/year on a 12-hour clock with an AM/PM designator.
            return modifiedTime.Value.ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get Case created details
        /// </summary>
        /// <param name="cruIsChecked">For CRU</param>
        /// <returns></returns>
        public List<IssueCaseDetails> GetCaseCreatedDetails(bool cruIsChecked)
        {
            // Returns an empty list when the store has no unique cases.
            var issueCaseDetails = new List<IssueCaseDetails>();
            var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            var uniqueCases = dataStore.GetUniqueCaseDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            if (uniqueCases == null || uniqueCases.Count == 0)
            {
                return issueCaseDetails;
            }
            // The UI core processor comes from the plugin's dependency container. Through out
            // parameters it supplies the summary text, the FRU mail flag and the case type.
            var processor = UIPlugin.DependencyContainer.GetService<IUICoreProcessor>();
            foreach (var caseDetails in uniqueCases)
            {
                if (caseDetails != null)
                {
                    // Only case ids starting with INC are passed on to the summary builder; other
                    // ids pass an empty string. IsCaseClosed fetches the full case list again for
                    // each case.
                    var issueCaseDetail = new IssueCaseDetails
                    {
                        SRNumber = caseDetails.CaseId.ToString(),
                        SummaryDescription = processor.GetSummaryDescription(cruIsChecked, out bool isFRUMail,out string caseType, caseDetails.CaseId.StartsWith("INC") ? caseDetails.CaseId : string.Empty, false),
                        IsThisClosed = IsCaseClosed(caseDetails.CaseId.ToString(), dataStore),
                        FRUMail = isFRUMail,
                        CaseType = caseType
                    };
                    issueCaseDetails.Add(issueCaseDetail);
                }
            }
            return issueCaseDetails;
        }

        /// <summary>
        /// Get latest case details
        /// </summary>
        /// <returns></returns>
        public List<CaseDetails> GetLatestCaseDetail()
        {
            // Any failure, including a null case list, is logged and yields an empty list. That
            // empty list differs from the single no-open-case placeholder returned below.
            try
            {
                var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                var caseDetails = dataStore.GetCaseDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Open cases are those whose ClosedOn converts to 0, and Convert.ToInt64 also
                // turns a null string into 0. The open cases are then sorted with the newest
                // LastUpdatedOn first.
                caseDetails = caseDetails.Where(x => Convert.ToInt64(x.ClosedOn) == 0).OrderByDescending(x => (Convert.ToInt64(x.LastUpdatedOn).ConvertToSystemDateTimeFromUnixTimeStamp())).ToList();
                if (caseDetails.Count != 0)
                {
                    // Only the most recently updated open case is returned.
                    return new()
                    {
                        caseDetails.First()
                    };
                }
                else
                {
                    // With no open case, a single placeholder is returned, with an empty CaseId
                    // and QuerySuccessful as its error description.
                    return new()
                    {
                        new CaseDetails(){ CaseId = string.Empty, ErrorDescription = ECaseStatus.QuerySuccessful.ToString() }
                    };
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occurred during {nameof(GetLatestCaseDetail)}: " + ex.Message);
            }

            return new();
        }

        /// <summary>
        /// Updates alert status
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isNeverRemindMe"></param>
        public void UpdateAlertStatus(BaseModel message, bool isNeverRemindMe)
        {
            var dataStorePlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // A missing AlertId key yields an empty id, and nothing is updated.
            var alertId = message.MessageHeader.Message.ContainsKey(EHardwareIssue.AlertId.ToString()) ?
                          message.MessageHeader.Message[EHardwareIssue.AlertId.ToString()].ToString() : "";
            if (!string.IsNullOrEmpty(alertId))
            {
                string eventId = string.Empty;
                string trapId = string.Empty;
                // Splits the id on UIConstants.Underscore. The part at index 0 is ignored, index 1
                // is the trap id and index 2 the event id. For example, parts A, 7, 3 give trap 7
                // and event 3, while parts A, 7 give trap 7 and an empty event id.
                var idsList = alertId.Split(UIConstants.Underscore);
                if (idsList.Length > 1)
                {
                    trapId = idsList[1];
                }
                if (idsList.Length > 2)
                {
                    eventId = idsList[2];
                }
                // Passes both ids and the never-remind-me flag, and blocks until the store update
                // completes.
                dataStorePlugin.UpdatePurchaseDetailsForAlertAsync(eventId, trapId, isNeverRemindMe).ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }

        #region Private Methods
        /// <summary>
        /// Method to get hardware status
        /// </summary>
        /// <returns></returns>
        private string GetHardwareStatus()
        {
            var dataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The third tuple element is discarded.
            var (status, isServerPortalAlert, _) = dataStore.GetHardWareStatusAndAlertTypeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            string messageType = null;
            // Only a server portal alert with a known status produces a label. Degraded gives
            // WARNING, any other known status gives CRITICAL, and every other case returns null.
            if (isServerPortalAlert && status != EHardwareStatus.Unknown)
            {
                if (status == EHardwareStatus.Degraded)
                {
                    messageType = "WARNING";
                }
                else
                {
                    messageType = "CRITICAL";
                }
            }
            return messageType;
        }

        /// <summary>
        /// This method executes the process request logic inside the process request
        /// </summary>
        /// <param name="request"></param>
        private void ProcessRequest(BaseModel request, bool isBsod, RunTestRequest runTestRequest)
        {
            // Resolves the external diagnostics plugin afresh for each run.
            var hardwareDiagPlugin = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IHardwareDiagnostics), EServiceType.DiagnosticAgent) as IHardwareDiagnostics;
            if (hardwareDiagPlugin != null)
            {
                // Detaches the enumeration handler and any earlier test handler before attaching
                // the test handler, so progress during a test reaches only OnProgressChangeEvent,
                // and only once.
                hardwareDiagPlugin.OnProgressChanged -= HardwareDiagsEventProcessor.OnEnumerationProgressChangeEvent;
                hardwareDiagPlugin.OnProgressChanged -= HardwareDiagsEventProcessor.OnProgressChangeEvent;
                hardwareDiagPlugin.OnProgressChanged += HardwareDiagsEventProcessor.OnProgressChangeEvent;
                // Registers RunTestTimeoutResponse under the RunTest key with 1320, compared with
                // the 120 used for enumeration.
                MessageTracker.Register(EMessageTrackerkey.RunTest, RunTestTimeoutResponse, 1320);
                // Sets the shared user-activity flag before the scan is dispatched.
                UIConstants.AnyUserActivityDone = true;
                // The plugin call runs on a thread-pool task that is not awaited, so this method
                // returns before the request is sent. Exceptions thrown there do not reach the
                // public ProcessRequest's catch block.
                Task.Run(()=> {
                    if (isBsod)
                    {
                        TriggerBsodRequest(request, hardwareDiagPlugin);
                    }
                    else
                    {
                        hardwareDiagPlugin.RunTestAsync(runTestRequest);
                    }
                });
            }
            else
            {
                // Unlike the enumeration failure path, no logs are uploaded here. The error code
                // is AgentNotInstalledOrNotRunning, and the service status is the description.
                Logger.Error("HardwareDiagPlugin not resolved. Hence skipping Run test");
                var serviceStatusString = RegistryUtility.ServiceRunningStatus(typeof(IHardwareDiagnostics));
                HandleError(new ErrorDetails { Code = (int)ErrorCode.AgentNotInstalledOrNotRunning, Description = serviceStatusString.ToString() });
            }

        }
        /// <summary>
        /// Indicates whether the enumeration cached data is valid or not
        /// </summary>
        /// <returns></returns>
        private bool IsEnumerationValid()
        {
            // Reads the current culture so it can be compared with the cache's Locale.
            string currentLanguage = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)
                .GetAppSettingsValueAsync(EAppSetting.LastUsedCulture).ConfigureAwait(false).GetAwaiter().GetResult();
            var currentDate = DateTime.Now;

            // The cache is valid only if it has categories, its ModifiedDate falls within the last
            // 24 hours and is not in the future relative to local time, and its Locale is
            // non-empty and equal to the current culture. For example, data modified 23 hours ago
            // in the same culture is reused, while data modified 25 hours ago forces a fresh
            // enumeration.
            if (HardwareDiagsUtility.CachedEnumerationData?.DiagCategories != null
                  && HardwareDiagsUtility.CachedEnumerationData?.systemInformation.ModifiedDate > currentDate.AddHours(-24)
                  && HardwareDiagsUtility.CachedEnumerationData?.systemInformation.ModifiedDate <= currentDate
                  && !string.IsNullOrEmpty(HardwareDiagsUtility.CachedEnumerationData?.Locale)
                  && HardwareDiagsUtility.CachedEnumerationData.Locale.Equals(currentLanguage))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// handles enumeration failure scenario
        /// </summary>
        private void HandleEnumerationFailure()
        {
            // Does not go through HandleError, so no error reaches the UI. It only signals
            // completion, flushes the enumeration data and uploads diagnostic agent logs.
            Logger.Error("Enumeration timeout occurred");
            HardwareDiagsHelper.EnumerationProcessCompleted();
            HardwareDiagsHelper.FlushEnumerationData(PluginResolver, MessageTracker);
            UiPluginHelper.UploadLogsOnFailure(PluginResolver, EDebugLogType.DiagnosticAgent);
        }

        /// <summary>
        /// Forms run test request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private RunTestRequest FormRunTestRequest(BaseModel request)
        {
            // Creates message to trigger call to run test
            var language = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)
                .GetAppSettingsValueAsync(EAppSetting.LastUsedCulture).ConfigureAwait(false).GetAwaiter().GetResult();
            // Parent PID and window handle default to 0 when the message lacks them.
            RunTestRequest runTestRequest = new()
            {
                Language = language,
                ProcessId = request.MessageHeader.Message.ContainsKey(ERunDiags.ParentPID.ToString()) ? Convert.ToInt32(request.MessageHeader.Message[ERunDiags.ParentPID.ToString()].ToString()) : 0,
                ParentHandle = request.MessageHeader.Message.ContainsKey(ERunDiags.ParentWindowHandle.ToString()) ? Convert.ToInt32(request.MessageHeader.Message[ERunDiags.ParentWindowHandle.ToString()].ToString()) : 0,
                SelectedDevices = new List<SelectedDeviceInfo>()
            };
            // An unrecognised command falls back to RunDefault.
            EHardwareDiagsCommand command = EnumUtility<EHardwareDiagsCommand>.TryParse(request.MessageHeader.Command, EHardwareDiagsCommand.RunDefault);
            // Only component runs carry the cached system information. Full and default scans
            // leave it unset, and a missing cache leaves it null.
            if (command == EHardwareDiagsCommand.RunComponent || command == EHardwareDiagsCommand.RunComponentFromTtk) 
            {
                runTestRequest.systemInformation = HardwareDiagsUtility.CachedEnumerationData?.systemInformation;
            }
            // Fills in the request details and the selected devices, and records the job.
            LoadRunTestRequestArgs(request, runTestRequest);
            return runTestRequest;
        }

        /// <summary>
        /// Load run test request args
        /// </summary>
        /// <param name="request"></param>
        /// <param name="runTestRequest"></param>
        private void LoadRunTestRequestArgs(BaseModel request, RunTestRequest runTestRequest)
        {
            // A new request id is always set first. The TTK case below then overwrites it with the
            // id from the technician toolkit args.
            runTestRequest.RequestDetails = new RequestDetails
            {
                RequestId = Guid.NewGuid().ToString(),
                ScanSource = EScanSource.SelfInitiated,
                LaunchContext = ELaunchContext.DordeTorClient
            };
            // DeviceId stays empty for every case except RunComponent.
            string deviceId = string.Empty;
            var policyManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            // Parses the command again, with the same RunDefault fallback used by
            // FormRunTestRequest and FormDiagnosticScanInformation.
            switch (EnumUtility<EHardwareDiagsCommand>.TryParse(request.MessageHeader.Command, EHardwareDiagsCommand.RunDefault))
            {
                case EHardwareDiagsCommand.RunComponent:
                    // A missing Script key sends an empty script name to the policy manager.
                    string scriptName = request.MessageHeader.Message.ContainsKey(ERunDiags.Script.ToString()) ? request.MessageHeader.Message[ERunDiags.Script.ToString()].ToString() : string.Empty;
                    deviceId = request.MessageHeader.Message.ContainsKey(ERunDiags.DeviceID.ToString()) ? request.MessageHeader.Message[ERunDiags.DeviceID.ToString()].ToString() : string.Empty;
                    runTestRequest.SelectedDevices.Add(new SelectedDeviceInfo { ScriptFileName = policyManager.GetHwDiagnosticScriptsAsync(scriptName).ConfigureAwait(false).GetAwaiter().GetResult(), DeviceId = deviceId });
                    break;
                case EHardwareDiagsCommand.RunComponentFromTtk:
                    //Run comp command from TTK
                    runTestRequest.RequestDetails.RequestId = HardwareDiagsUtility.TechnicianToolkitArgs.RequestId;
                    // The comma-separated script list becomes one device entry per name. For
                    // example, A,B gives two entries, each resolved by the policy manager, and all
                    // with an empty DeviceId.
                    var scriptList = HardwareDiagsUtility.TechnicianToolkitArgs.Script.Split(',').ToList();
                    if (scriptList != null && scriptList.Count != 0)
                    {
                        foreach (var item in scriptList)
                        {
                            runTestRequest.SelectedDevices.Add(new SelectedDeviceInfo { ScriptFileName = policyManager.GetHwDiagnosticScriptsAsync(item).ConfigureAwait(false).GetAwaiter().GetResult(), DeviceId = deviceId });
                        }
                    }
                    break;
                case EHardwareDiagsCommand.RunFullScan:
                    // Full and default scans each send a single device entry whose script is
                    // looked up by the fixed key FullScan or DefaultScan.
                    runTestRequest.SelectedDevices.Add(new SelectedDeviceInfo { ScriptFileName = policyManager.GetHwDiagnosticScriptsAsync("FullScan").ConfigureAwait(false).GetAwaiter().GetResult(), DeviceId = deviceId });
                    break;
                default:
                    runTestRequest.SelectedDevices.Add(new SelectedDeviceInfo { ScriptFileName = policyManager.GetHwDiagnosticScriptsAsync("DefaultScan").ConfigureAwait(false).GetAwaiter().GetResult(), DeviceId = deviceId });
                    break;
            }
            // The final request id, including one supplied by TTK, is recorded as a Diagnostics
            // job.
            HandlerUtilities.AddJobDetails(runTestRequest.RequestDetails.RequestId, EApiMessageId.Diagnostics);
        }

        /// <summary>
        /// RunTest Progress timeout response
        /// </summary>
        private void RunTestTimeoutResponse()
        {
            // Reports a generic timeout error through HandleError, which also flushes scan state,
            // and then uploads diagnostic agent logs.
            Logger.Error("Hardware scan progress timeout occurred");
            HandleError(new ErrorDetails { Code = (int)ErrorCode.CommonErrorCode, Description = "Hardware Diagnostics Timeout occurred" });
            UiPluginHelper.UploadLogsOnFailure(PluginResolver, EDebugLogType.DiagnosticAgent);
        }

        /// <summary>
        /// sets scan source for UiConstants
        /// </summary>
        /// <param name="request"></param>
        public static void FormDiagnosticScanInformation(BaseModel request)
        {
            // Replaces the shared UIConstants.DiagnosticScanInformation on every call, so the
            // previous flow type is not carried over.
            UIConstants.DiagnosticScanInformation = new()
            {
                ScanSource = UiPluginHelper.GetScansource(request),
            };

            // Both component commands map to PartialScan, RunDefault to DefaultScan and
            // RunFullScan to ComprehensiveScan. Because unparsable text becomes RunDefault, only
            // another defined command leaves the flow type as it was created.
            switch (EnumUtility<EHardwareDiagsCommand>.TryParse(request.MessageHeader.Command, EHardwareDiagsCommand.RunDefault))
            {
                case EHardwareDiagsCommand.RunComponentFromTtk:
                case EHardwareDiagsCommand.RunComponent:
                    UIConstants.DiagnosticScanInformation.DiagnosticFlowType = EDiagnosticFlowType.PartialScan;
                    break;
                case EHardwareDiagsCommand.RunDefault:
                    UIConstants.DiagnosticScanInformation.DiagnosticFlowType = EDiagnosticFlowType.DefaultScan;
                    break;
                case EHardwareDiagsCommand.RunFullScan:
                    UIConstants.DiagnosticScanInformation.DiagnosticFlowType = EDiagnosticFlowType.ComprehensiveScan;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handled Error Flow
        /// </summary>
        /// <param name="errorDetails"></param>
        private void HandleError(ErrorDetails errorDetails)
        {
            // Order matters here. The event processor receives the error first, then the Run All
            // helper records the code under Diagnostics, then the final UI message is sent, and
            // only after that is scan state flushed.
            HardwareDiagsEventProcessor.HandleError(errorDetails);
            // The Run All helper comes from the UI service container, not from the plugin's
            // dependency container.
            var runAllScanHelper = UIServiceContainer.InitializeDependencies.GetService<IRunAllScanHelper>();
            runAllScanHelper.SetScanErrorCode(EOperationType.Diagnostics.ToString(), errorDetails.Code.ToString());

            //1. Send Ui Closure message to Init
            UiPluginHelper.SendFinalMessageToUI(MessageRouterManager, InitExtensionHelper, PluginResolver, EOperationType.Diagnostics, EScanSource.SelfInitiated, false);

            //2. Flush state
            HardwareDiagsEventProcessor.FlushStateAfterScan();
        }

        /// <summary>
        /// Check wheteher the case is closed or not
        /// </summary>
        /// <param name="caseId"></param>
        /// <param name="centralDataStorePlugin"></param>
        /// <returns></returns>
        private static bool IsCaseClosed(string caseId, ICentralDataStore centralDataStorePlugin)
        {
            // Reads every case again and matches on the exact CaseId. An unknown id or a null list
            // counts as open.
            var caseDetail = centralDataStorePlugin.GetCaseDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.FirstOrDefault(x => x.CaseId == caseId);
            if (caseDetail == null)
            {
                return false;
            }

            // Any non-blank ClosedOn other than "0" counts as closed. GetLatestCaseDetail treats
            // "0" as open too.
            return !string.IsNullOrWhiteSpace(caseDetail.ClosedOn) && caseDetail.ClosedOn.Trim() != "0";
        }
        #endregion
    }
}
