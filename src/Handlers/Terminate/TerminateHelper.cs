/*
 * Tears down the UI session when it closes or restarts. It resets the UI-extension init handshake,
 * resets stored app settings and current state, unregisters tracked message keys, unsubscribes
 * agent events and unloads secondary plugins, and cancels any pending driver job. It then queues
 * log and activity uploads in the background. CloseUI is the only public entry point, and each
 * private helper resolves the plugin it needs through the plugin resolver for the UI agent. Any
 * exception inside CloseUI is logged and swallowed, so a failure partway leaves the later steps
 * undone without reaching the caller.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Terminate
{
    [SupportedOSPlatform("windows")]
    public class TerminateHelper : ITerminateHelper
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TerminateHelper), null);

        private readonly IPluginResolver _pluginResolver;
        private readonly IMessageTracker _messageTracker;
        /// <summary>
        /// Shared UI-core state; CloseUI rewrites its init flag and its wait handle on every call.
        /// </summary>
        private readonly IUICoreProcessor UICoreProcessor;
        private readonly ITerminateAgents _terminateAgents;

        public TerminateHelper(IPluginResolver pluginResolver,
            IMessageTracker messageTracker,
            IUICoreProcessor uICoreProcessor,
            ITerminateAgents terminateAgents)
        {
            _pluginResolver = pluginResolver;
            _messageTracker = messageTracker;
            UICoreProcessor = uICoreProcessor;
            _terminateAgents = terminateAgents;
        }

        #region Public

        /// <summary>
        /// The request may be null, which yields an Undefined scan source and no OSRecovery
        /// exception. A true isRestart skips the collection upload in DoUploadActivity. A true
        /// isMicroSurveyShown skips the click-feed log upload.
        /// </summary>
        public void CloseUI(BaseModel? request, bool isRestart, bool isMicroSurveyShown = false)
        {
            try
            {
                // The flag is cleared and a new non-signaled event replaces the old one, so a Set
                // from the previous session does not carry over to later waits on this property.
                UICoreProcessor.IsInitUiExtnSent = false;
                UICoreProcessor.InitUiExtnAutoReset = new AutoResetEvent(false);

                var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

                //Setting DevX Mode to False
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.DevMode, "false");
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.ForceLog, "false");

                // These async calls are not awaited, so the settings and state writes may still be
                // running when the method moves on.
                centralDataStore.RemoveCurrentStateOnAppCloseAsync(false, EScanSource.DordeTorUI);
                centralDataStore.SaveAppSettingValueAsync(EAppSetting.ForceLog, "false");

                // Each enum value is checked, and only the keys currently registered are
                // unregistered.
                foreach (EMessageTrackerkey key in Enum.GetValues(typeof(EMessageTrackerkey)).Cast<EMessageTrackerkey>().Where(key => _messageTracker.IsMessageTrackerKeyRegistered(key)))
                {
                    _messageTracker.UnRegister(key);
                }

                UnLoadPluginsAndTerminateSubAgents(request);

                CancelDriverOperation();

                // get sourceofscan from request
                string sourceOfScan = request != null && request.MessageHeader.Message != null && request.MessageHeader.Message.TryGetValue("LaunchContext", out object launchContext) ? launchContext.ToString() : string.Empty;
                // Enum.Parse is case-sensitive and throws on an unknown name; the catch then logs
                // it and skips both uploads below. A missing "LaunchContext" key, a null message
                // or a null request gives Undefined.
                EScanSource eSourceOfScan = !string.IsNullOrEmpty(sourceOfScan) ? (EScanSource)Enum.Parse(typeof(EScanSource), sourceOfScan) : EScanSource.Undefined;

                if (!isMicroSurveyShown)
                {
                    var fileUpload = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload;
                    // This upload is started and not awaited.
                    _ = Task.Run(() => fileUpload.UploadClickFeedAsync(EUploadType.LogFile));
                }

                //Trying to add telemetry related to user activity
                //This activity should be done before UI terminates and even before uploaded any data
                if (UIConstants.AnyUserActivityDone)
                {
                    Logger.Info("Starting upload activity");
                    // The flag is cleared before the background work starts, so a later CloseUI
                    // starts no second activity upload unless activity is recorded again.
                    UIConstants.AnyUserActivityDone = false;

                    // The global source is set to the UI, while the parsed source from the request
                    // is passed separately to DoUploadActivity.
                    UIConstants.SourceOfScan = EScanSource.DordeTorUI;
                    UIConstants.MigrationFeedbackDone = false;

                    //Why trying this in Background - To return UI to user fast even with UI upload need some time
                    Task.Run(() => DoUploadActivity(isRestart, eSourceOfScan));
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred in while processing CloseUI request. Details: {ex.Message}");
            }
        }

        #endregion Public

        #region Private

        /// <summary>
        /// A pending install job takes precedence over a download job. If neither has a request id,
        /// nothing is cancelled.
        /// </summary>
        private void CancelDriverOperation()
        {
            //Get RequestId that has the details of plugin name and flow type

            string requestId = HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.DRIVER_INSTALL);
            if (string.IsNullOrEmpty(requestId))
            {
                requestId = HandlerUtilities.GetRequestIdFromJobDetails(EApiMessageId.DRIVER_DOWNLOAD);
            }

            //Skipping the check for request type as it will be executed based on plugin and flow type
            if (!string.IsNullOrEmpty(requestId))
            {
                var plugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;

                RequestDetails driverRequest = new RequestDetails
                {
                    LaunchContext = ELaunchContext.DordeTor,
                    RequestId = requestId,
                    ScanSource = EScanSource.DordeTorUI
                };

                // The cancel call is not awaited.
                plugin.CancelAsync(driverRequest, string.Empty);
            }
        }

        /// <summary>
        /// A restart skips the collection upload entirely.
        /// </summary>
        private void DoUploadActivity(bool isRestart, EScanSource scanSource)
        {
            if (!isRestart)
            {
                SoftwareScanActivityLogPreparation(scanSource);
            }
        }

        private void SoftwareScanActivityLogPreparation(EScanSource? scanSource = null)
        {
            EUploadType uploadType = EUploadType.LogFile;

            // The two feedback sources return before any collection upload. Other values,
            // including Undefined, proceed to the upload.
            if (scanSource.HasValue && (scanSource == EScanSource.PCFeedback || scanSource == EScanSource.AlienwareFeedback))
            {
                Logger.Info($"skipped Collection uploading for ScanSource :{scanSource}");
                return;
            }

            var fileUpload = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IFileUpload)) as IFileUpload;
            fileUpload.UploadCollectionsAsync(uploadType);
        }

        /// <summary>
        /// Events are unsubscribed only for the agents the terminate service reports as available,
        /// and the unload is then delegated. For an OSRecovery flow, OSRecovery is placed in the
        /// list handed to the unload call and its events stay subscribed; otherwise the list stays
        /// null.
        /// </summary>
        private void UnLoadPluginsAndTerminateSubAgents(BaseModel request)
        {
            List<EServiceType>? disablebyRequest = null;

            if (_terminateAgents.IsAgentAvailableForRequestedSource(UIPlugin.UIAgent, EServiceType.AppTest, typeof(IHardwareDiagnostics)))
            {
                UiPluginHelper.UnsubscribeHardwareAgentEvent(_pluginResolver);
                UiPluginHelper.UnsubscribeHardwareAgentEnumerationEvent(_pluginResolver);
            }

            if (_terminateAgents.IsAgentAvailableForRequestedSource(UIPlugin.UIAgent, EServiceType.AppTest, typeof(ISreDiagnostics)))
            {
                UiPluginHelper.UnsubscribeSoftwareAgentEvent(_pluginResolver);
            }

            if (_terminateAgents.IsAgentAvailableForRequestedSource(UIPlugin.UIAgent, EServiceType.AppTest, typeof(IDataMigration)))
            {
                UiPluginHelper.UnsubscribeDataMigrationEvent(_pluginResolver);
            }

            // The match ignores case, so a FlowType of "osrecovery" or "OSRECOVERY" also takes
            // this branch.
            if (request != null && request.MessageHeader.Message != null && request.MessageHeader.Message.TryGetValue("FlowType", out object flowType)
                && flowType.ToString().Equals("OSRecovery", StringComparison.InvariantCultureIgnoreCase))
            {
                disablebyRequest = new List<EServiceType>();
                disablebyRequest.Add(EServiceType.OSRecovery);
                Logger.Info($"Disk partitioning is in progress and hence not terminating OsRecovery agent");
            }
            else
            {
                if (_terminateAgents.IsAgentAvailableForRequestedSource(UIPlugin.UIAgent, EServiceType.AppTest, typeof(IOsRecovery)))
                {
                    UiPluginHelper.UnsubscribeOsRecoveryEvent(_pluginResolver);
                }
            }

            _terminateAgents.UnLoadPluginsAndTerminateSubAgents(UIPlugin.UIAgent, EServiceType.AppTest, ExtensionType.SecondaryExtension, disablebyRequest);
        }

        #endregion Private
    }
}
