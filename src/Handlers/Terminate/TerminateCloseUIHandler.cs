/*
 * Handles a UI close request: it acknowledges the request when asked, may launch a micro survey,
 * may raise a partition-in-progress notification, then closes the UI, notifies the IoT plugin and
 * refreshes admin state. Invoke runs these steps in a fixed order, and PreCheckMicroSurveyOnCLose
 * resets IsMicroSurveyShown before deciding, so the flag passed to CloseUI covers only the current
 * request. The data store, notification manager, IoT plugin and policy manager are looked up
 * through the plugin resolver at each use rather than held in fields. Shared static state in
 * UIConstants and ApplicationConstants is both read and written. Any exception is logged and
 * swallowed, so the remaining steps are skipped and no error acknowledgement is sent.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.Versioning;

namespace Torritix.DordeTor.Client.Plugin.UICore.Handlers.Terminate
{
    /// <summary>
    /// This class handles the close_ui request from UI
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class TerminateCloseUIHandler : BaseHandler
    {
        #region Private Members
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TerminateCloseUIHandler));

        /// <summary>
        /// TerminateHelper object.
        /// </summary>
        private readonly ITerminateHelper _terminateHelper;

        /// <summary>
        /// Plugin resolver
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// This is an instance variable of servicewindowlanucher object
        /// </summary>
        private readonly IServiceWindowLauncher _serviceWindowLauncher;

        /// <summary>
        /// GetUICore Processor object.
        /// </summary>
        private readonly IUICoreProcessor _uICoreProcessor;
        /// <summary>
        /// Set per request by PreCheckMicroSurveyOnCLose and Invoke, then passed to CloseUI to tell
        /// it whether the survey was launched during this close.
        /// </summary>
        private bool IsMicroSurveyShown;
        #endregion

        #region Constructor

        /// <summary>
        /// TerminateCloseUIHandler constructor
        /// </summary>
        /// <param name="messageRouterManager">Message router instance</param>
        /// <param name="terminateHelper">An instance of ITerminateHelper</param>
        /// <param name="pluginResolver">An instance of IPluginResolver</param>
        /// <param name="serviceWindowLauncher">This is an instance object of IServiceWindowLauncner</param>
        public TerminateCloseUIHandler(IMessageRouterManager messageRouterManager, ITerminateHelper terminateHelper, IPluginResolver pluginResolver, IServiceWindowLauncher serviceWindowLauncher, IUICoreProcessor uICoreProcessor)
            : base(messageRouterManager)
        {
            _terminateHelper = terminateHelper;
            _pluginResolver = pluginResolver;
            _serviceWindowLauncher = serviceWindowLauncher;
            _uICoreProcessor = uICoreProcessor;
        }
        #endregion

        #region Overridden methods

        /// <summary>
        /// This method handles the command "close_ui" from UI to close the UI window.
        /// </summary>
        public override void Invoke(BaseModel message)
        {
            try
            {
                Logger.Info($"Request received from client: {message.MetaData.Source} for : {message.MessageHeader.MessageID}-{message.MessageHeader.Command}");

                // The ack goes out before any close work, so the client is acknowledged even when
                // a later step throws.
                if (message.MetaData.AckRequired)
                {
                    SendAckMessageToExternalClient(message);
                    Logger.Info($"Ack message send for MessageID-{message.MessageHeader.MessageID} and Command-{message.MessageHeader.Command} to client: {message.MetaData.Source}");
                }

                if (PreCheckMicroSurveyOnCLose())
                {
                    Logger.Info("Preconditios for MicroSurvey passed - Launching MicroSurvey");
                    // Launches the survey app with a query-style string carrying the action, the
                    // silent launch mode and the current session id; the package id and entry
                    // point are fixed literals.
                    _serviceWindowLauncher.LaunchUWP("TorritixInc.TorritixDordeTorforPCs_htrsf667h5kn2", "App", "?launch/Action=MicroSurveyOnClose Mode= " + ApplicationConstants.LaunchMode.Silent.ToString() + " SessionId =" + ApplicationConstants.SessionId);
                    var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    // Blocks until the launch time is saved as a Unix timestamp; if this throws,
                    // the flag stays false and the rest of Invoke, including CloseUI, is skipped.
                    centralDataStore.SaveAppSettingValueAsync(EAppSetting.LastMicroSurveyTime, DateTime.Now.ToUnixTimeStamp().ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
                    IsMicroSurveyShown = true;
                }

                // The null checks guard the dictionary lookup; a FlowType containing "osrecovery"
                // in any letter case, such as "OSRecovery_Flow", raises the notification.
                if (message.MessageHeader != null && message.MessageHeader.Message != null &&
                    message.MessageHeader.Message.TryGetValue("FlowType", out var flowType) &&
                    flowType.ToString().Contains("osrecovery", StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Info("UI close while partition is in progress");
                    var notificationManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                    // The returned task is not awaited, so the close continues without waiting for
                    // the notification.
                    notificationManager.ProcessNotificationAsync(ENotificationName.MediaPartitionInProgress, "");
                }

                // The third argument tells CloseUI whether the survey was launched during this
                // request.
                _terminateHelper.CloseUI(message, false, IsMicroSurveyShown);
                var iotPlugin = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                // Also not awaited; the shared flag reset and admin check run right after it.
                iotPlugin.HandleUICloseAsync();

                UIConstants.IsAutoUpdateCheckDone = false;
                CheckAndUnregisteredAdminFlag();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while closing UI " + ex.Message);
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// True only when surveys are enabled, some user activity happened, migration feedback is
        /// not done, and the scan source is neither chatbot nor DTC. The flag is cleared first so a
        /// value from an earlier close never carries into this one.
        /// </summary>
        private bool PreCheckMicroSurveyOnCLose()
        {
            IsMicroSurveyShown = false;
            return (_uICoreProcessor.IsMicroSurveyEnabled() &&
                UIConstants.AnyUserActivityDone &&
                !UIConstants.MigrationFeedbackDone &&
                !IsTriggeredFromChatBotOrDtc());
        }
        /// <summary>
        /// Compares the shared scan source against the two excluded sources.
        /// </summary>
        private static bool IsTriggeredFromChatBotOrDtc()
        {
            bool isTriggeredFromChatBotOrDtc = false;
            if (UIConstants.SourceOfScan.Equals(EScanSource.ChatBot) ||
                UIConstants.SourceOfScan.Equals(EScanSource.DTC))
            {
                isTriggeredFromChatBotOrDtc = true;
            }
            return isTriggeredFromChatBotOrDtc;
        }

        /// <summary>
        /// Unsets admin flag if user is not admin while closing ui.
        /// </summary>
        private void CheckAndUnregisteredAdminFlag()
        {
            var centralDataStore = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            // The admin refresh runs only when the install details report Build equal to "PROD",
            // ignoring case; a null details result compares as null and skips it.
            if (string.Equals(centralDataStore.GetInstallDetailsAsync().GetAsyncResult<InstallDetails?>()?.Build, "PROD", StringComparison.InvariantCultureIgnoreCase))
            {
                // The launcher here is resolved from the service container, not taken from the
                // injected field.
                IServiceWindowLauncher serviceWindowLauncher = UIServiceContainer.InitializeDependencies.GetService<IServiceWindowLauncher>()!;
                // Re-evaluates whether the logged-in user is an admin and stores the result in
                // shared state, then clears the policy manager's feature state data set, blocking
                // until that finishes.
                ApplicationConstants.LoggedInUserInfo.IsAdminUser = serviceWindowLauncher.ValidateIfUserIsAdmin();
                var policyManager = _pluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                policyManager.ClearFeatureStateDataSetAsync().GetAsyncResult<bool>();
            }
        }
        #endregion
    }
}
