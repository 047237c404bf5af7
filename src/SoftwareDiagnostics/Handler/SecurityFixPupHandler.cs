/*
 * Applies the user's choices about potentially unwanted programs (PUPs) from a Security FixPup
 * message. Invoke first saves the ignore list as safelisted antivirus preferences. It then removes
 * any fix-list items from the existing safelist, builds a scan request with both lists, and starts
 * the security scan through the external SRE diagnostics plugin. It also registers a timeout that
 * reports an error to the UI. The requestId field is shared between ProcessFixPupRequest and
 * FixPupTimeoutHandler, so the timeout error always carries the ID from the most recent request.
 */
using System.Runtime.Versioning;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.Handlers;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System.Text.Json;

namespace Torritix.DordeTor.Client.Plugin.UICore.SoftwareDiagnostics.Handler
{
    [SupportedOSPlatform("windows")]
    internal class SecurityFixPupHandler : BaseHandler
    {
        private readonly IInitExtensionHelper _initExtensionHelper;
        private readonly IMessageRouterManager _messageRouter;
        /// <summary>
        /// Used both for progress logging and for errors that are caught and swallowed in the
        /// helper methods.
        /// </summary>
        private readonly ILogger logger = LogManager.GetLogger(typeof(SecurityFixPupHandler));
        private readonly IMessageTracker _messageTracker;
        private readonly IPluginResolver _pluginResolver;
        private readonly ISoftwareDiagsEventProcessor _softwareDiagsEventProcessor;
        /// <summary>
        /// Set by ProcessFixPupRequest and read by FixPupTimeoutHandler. It is null until a fix
        /// request has been started.
        /// </summary>
        private string? requestId;
        public ISreDiagnostics? SreDiagnostics
        {
            get
            {
                // Resolved again on every access. The three uses in ProcessFixPupRequest each look
                // the plugin up, and the null-forgiving operator there means a missing plugin
                // throws, which Invoke catches.
                return _pluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(ISreDiagnostics), EServiceType.External) as ISreDiagnostics;
            }
        }
        public SecurityFixPupHandler(IInitExtensionHelper initExtensionHelper, IMessageRouterManager messageRouterManager,
           IMessageTracker messageTracker, IPluginResolver pluginResolver, ISoftwareDiagsEventProcessor softwareDiagsEventProcessor)
           : base(messageRouterManager)
        {
            _initExtensionHelper = initExtensionHelper;
            _messageRouter = messageRouterManager;
            _messageTracker = messageTracker;
            _pluginResolver = pluginResolver;
            _softwareDiagsEventProcessor = softwareDiagsEventProcessor;
        }
        public override void Invoke(BaseModel message)
        {
            try
            {
                logger.Info($"Processing {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} message from the UI");
                base.Invoke(message);
                SendAckMessageToExternalClient(message);
                // Runs before the fix list is parsed and handles its own exceptions. A failure
                // while safelisting is only logged and does not stop the fix.
                SafeListAvPreferences(message);
                var fixList = DictionaryUtility.GetDictionaryKeyValue(message.MessageHeader.Message, ESreResponseKeys.fixParameter.ToString());
                var ignoreList = DictionaryUtility.GetDictionaryKeyValue(message.MessageHeader.Message, ESreResponseKeys.ignoreParameter.ToString());
                // Both parameters are expected as JSON string arrays. For example,
                // "[\"GroupA\",\"GroupB\"]" becomes a list of two names. A missing or empty value
                // gives null, and malformed JSON throws, which sends Invoke to the error response
                // in the catch block.
                List<string>? fixParam = !string.IsNullOrEmpty(fixList) ? JsonSerializer.Deserialize<List<string>>(fixList) : null;
                List<string>? ignoreParam = !string.IsNullOrEmpty(ignoreList) ? JsonSerializer.Deserialize<List<string>>(ignoreList) : null;
                // The fix work and the user-activity flag depend only on a non-empty fix list. If
                // the message has only an ignore list, the safelisting step is the only change
                // made.
                if (fixParam != null && fixParam.Count != 0)
                {
                    // This removal happens before the scan starts, so groups the user now wants
                    // fixed are no longer kept in the safelist.
                    RemoveAvPreferences(fixParam);
                    ProcessFixPupRequest(message, fixParam, ignoreParam);
                    UIConstants.AnyUserActivityDone = true;
                }
                ((_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager)!).UpdateCardStatusUsingNotificationTypeIdAsync("15", EActionTaken.UpdatedCardStatus)
                        .ConfigureAwait(false)
                        .GetAwaiter()
                        .GetResult();
            }
            catch (Exception e)
            {
                // Reached for parse failures, missing plugins and errors from the card update. The
                // UI receives a completed error response (progress 100, code 1002) that echoes the
                // original message ID and command.
                logger.Error($"Internal error occurred while processing {message.MessageHeader.MessageID} -> {message.MessageHeader.Command} message : {e.Message}");
                MessageResponse errorResponse = new()
                {
                    Progress = 100,
                    ResponseData = new SreResponseData()
                    {
                        ScanName = message.MessageHeader.MessageID,
                        Command = message.MessageHeader.Command
                    },
                    ErrorDetails = new ErrorDetails()
                    {
                        Code = 1002,
                        Description = "An unexpected error occurred"
                    }
                };
                SoftwareDiagsHelper.SendErrorMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, errorResponse);
            }
        }
        /// <summary>
        /// Each call generates a new request ID, records it as a job, and stores it in the
        /// requestId field, replacing any earlier value.
        /// </summary>
        private void ProcessFixPupRequest(BaseModel message, List<string>? fixParam, List<string>? ignoreParam)
        {
            requestId = Guid.NewGuid().ToString();
            HandlerUtilities.AddJobDetails(requestId, EApiMessageId.SoftwareScanFixMessage);
            SoftwareScanRequest scanRequest = new()
            {
                RequestDetails = new RequestDetails()
                {
                    RequestId = requestId.ToString(),
                    LaunchContext = ELaunchContext.Page,
                    ScanSource = UiPluginHelper.GetScansource(message),
                },
                ScanID = EApiMessageId.SecurityFixPupMessage.ToString(),
                Type = DictionaryUtility.GetDictionaryKeyValue(message.MessageHeader.Message, ESreResponseKeys.scanType.ToString()),
                TriggerSourceSessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.SessionId),
                FixParam = fixParam,
                Ignore = ignoreParam
            };
            // Writes the scan source to shared static state before the scan starts, so other code
            // that reads UIConstants sees this request's source.
            UIConstants.SourceOfScan = scanRequest.RequestDetails.ScanSource;
            if (UIConstants.SourceOfScan == EScanSource.IOTLocal)
            {
                if ((_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin) is IIotPlugin iotPlugin)
                {
                    // The readiness call is not awaited, so the scan is started without waiting
                    // for the IoT plugin to finish it.
                    iotPlugin.IotScanReadinessAsync(scanRequest.RequestDetails.RequestId.ToString());
                }
                else
                {
                    logger.Error("IOT plugin not available. So, unable to set IOT scan readiness");
                }
            }
            // Unsubscribing before subscribing keeps a single subscription for this callback when
            // the handler runs more than once. With standard .NET events, removing a handler that
            // is not attached has no effect.
            SreDiagnostics!.ProgressEvent -= _softwareDiagsEventProcessor.OnProgressChangeEvent;
            SreDiagnostics!.ProgressEvent += _softwareDiagsEventProcessor.OnProgressChangeEvent;
            // The timeout is registered before the scan is started, using the PUP scan timer key
            // and the value 900.
            _messageTracker.Register(EMessageTrackerkey.PupScanMessageTimerKey, FixPupTimeoutHandler, 900);
            // The scan call is not awaited, so Invoke goes on to the card update while progress
            // arrives through the subscribed event.
            SreDiagnostics!.RunSecurityScanAsync(scanRequest);
        }
        /// <summary>
        /// Removes from the stored safelist only those groups that are both in the fix list and
        /// already safelisted. For example, a fix list [A, B] with a safelist [B, C] removes [B],
        /// and with no overlap the remove call receives an empty list. Nothing is removed when the
        /// stored safelist is null or empty, and any exception is logged and swallowed.
        /// </summary>
        private void RemoveAvPreferences(List<string> fixList)
        {
            try
            {
                ICentralDataStore dataStore = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)!;
                List<string>? existingtSafeList = dataStore.GetAntiVirusSafeListedAvGroupsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (existingtSafeList != null && existingtSafeList.Count != 0)
                {
                    List<string> preferencesToRemove = new();
                    preferencesToRemove.AddRange(fixList.Where(avGroup => existingtSafeList.Contains(avGroup)));
                    dataStore.RemoveAntiVirusPreferencesAsync(preferencesToRemove).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                logger.Error("An exception occurred while removing user's PUP preferences  : " + e.Message);
            }
        }
        /// <summary>
        /// Parses the ignore list from the message again and saves each group that is not already
        /// safelisted with IsSafe set to true. For example, an ignore list [A, B] with a safelist
        /// [A] saves one preference, for B. Nothing is saved if the ignore list is empty or if
        /// there is no latest antivirus scan result. The save still runs when every group was
        /// already safelisted, in which case it receives an empty list.
        /// </summary>
        private void SafeListAvPreferences(BaseModel message)
        {
            try
            {
                var ignoreList = DictionaryUtility.GetDictionaryKeyValue(message.MessageHeader.Message, ESreResponseKeys.ignoreParameter.ToString());
                List<string>? ignoreParam = !string.IsNullOrEmpty(ignoreList) ? JsonSerializer.Deserialize<List<string>>(ignoreList) : null;
                if (ignoreParam == null || ignoreParam.Count <= 0)
                {
                    return;
                }
                ICentralDataStore dataStore = (_pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)!;
                AntiVirus? antivirusDetails = dataStore.GetAntiVirusLatestScanResultAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                List<string>? existingtSafeList = dataStore.GetAntiVirusSafeListedAvGroupsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                if (antivirusDetails != null)
                {
                    List<AntiVirusPreferences> preferences = new();
                    foreach (string avGroup in ignoreParam)
                    {
                        if ((existingtSafeList == null || !existingtSafeList.Any(x => x.Equals(avGroup))))
                        {
                            var av = new AntiVirusPreferences() { AvGroup = avGroup, IsSafe = true };
                            preferences.Add(av);
                        }
                    }
                    dataStore.SaveAntiVirusPreferencesAsync(antivirusDetails, preferences).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                logger.Error("An exception occurred while safelisting user's PUP preferences  : " + e.Message);
            }
        }
        /// <summary>
        /// Callback for the timer registered in ProcessFixPupRequest. It sends the UI an error that
        /// looks like a completed scan progress update (100 of 100) and is tied to the latest
        /// requestId.
        /// </summary>
        private void FixPupTimeoutHandler()
        {
            logger.Error("Operation has timed out for the Security -> FixPUP message. So, sending an error message to the UI");
            MessageResponse errorMessageResponse = new()
            {
                ResponseData = new SreResponseData()
                {
                    ScanName = EApiMessageId.SoftwareScanFixMessage.ToString(),
                    Command = EApiCommand.started.ToString(),
                    MaxValue = 100,
                    CurrValue = 100
                },
                ErrorDetails = new ErrorDetails()
                {
                    Code = 1002,
                    Description = "Message timeout occurred for the scan progress"
                },
                RequestDetails = new List<RequestDetails>() {new RequestDetails()
                {
                    RequestId = requestId
                }
                }
            };
            SoftwareDiagsHelper.SendErrorMessageToUI(_messageRouter, _initExtensionHelper, _pluginResolver, errorMessageResponse);
        }
    }
}
