using System;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.Client.Framework.Common;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryServiceVersionApi : BaseHandler
    {
        /// <summary>
        /// Gets the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryServiceVersionApi), null);

        /// <summary>
        /// Gets the OS Recovery Processor
        /// </summary>
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;

        /// <summary>
        /// Gets the DataAccess
        /// </summary>
        private readonly IUIDataAccess DataAccess;

        /// <summary>
        /// Gets the PluginResolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Gets the OsRecoveryServiceStartProcessor
        /// </summary>
        private readonly IOsRecoveryServiceStartProcessor OsRecoveryServiceStartProcessor;

        /// <summary>
        /// Gets the Message tracker
        /// </summary>

        private readonly IMessageTracker MessageTracker;
        
        /// <summary>
        /// Creates instances of the type OsRecoveryServiceVersionApi
        /// </summary>
        /// <param name="messageRouterManager">Message router</param>
        /// <param name="osRecoveryProcessor">Instance of OS Recovery Processor</param>
        /// <param name="dataAccess">Instance of Data Access</param>
        /// <param name="pluginResolver">Instance of Plugin Resolver</param>
        /// <param name="osRecoveryServiceStartProcessor">Instance of OS Recovery Service Start Processor</param>
        /// <param name="messageTracker">Message tracker to track messages for the corresponding plugin</param>
        public OsRecoveryServiceVersionApi(IMessageRouterManager messageRouterManager, IOsRecoveryProcessor osRecoveryProcessor,
            IUIDataAccess dataAccess, IPluginResolver pluginResolver, IOsRecoveryServiceStartProcessor osRecoveryServiceStartProcessor,
            IMessageTracker messageTracker) : base(messageRouterManager)
        {
            OsRecoveryProcessor = osRecoveryProcessor;
            DataAccess = dataAccess;
            PluginResolver = pluginResolver;
            OsRecoveryServiceStartProcessor = osRecoveryServiceStartProcessor;
            MessageTracker = messageTracker;
        }

        /// <summary>
        /// Handled response coming from the UIAgent during the OSRecovery Service Launch
        /// </summary>
        /// <param name="message">message with response</param>
        public override void Invoke(MessageResponse message)
        {
            // The details key is freed first; the termination check below counts on it being gone.
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryDetails);
            Logger.Info("Response message received at Plugin.UICore for MessageID - OsRecoveryServiceVersion");
            try
            {
                if (null != message.ErrorDetails)
                {
                    Logger.Error("Error occurred while processing OsRecoveryServiceVersionApi response " + message.ErrorDetails.ErrorNumber);
                    return;
                }

                OsRecoveryDetails responseData = message.ResponseData as OsRecoveryDetails;
                bool isSuccessfulApiResponse = OsRecoveryProcessor.ProcessApiSuccessStatus(responseData);

                if (isSuccessfulApiResponse)
                {
                    // The backup notification is sent once; the stored flag, a string read as a
                    // bool, stops repeats.
                    if (!ExtensionUtility.GetBoolValueFromString(DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoveryBackupNotificationSent.ToString())))
                    {
                        //  if there is no Storage device is found during Application Installation/Upgradation, then we need to wait for the removable device to be connected, which is why we are subscribing to the Storage device Notification manager event
                        //  Else, we can directly push the notification to the user, so that user can connect removable device to backup the Recovery Files
                        if (!responseData.BackUpExists)
                        {
                            // With no backup present, a backup check is scheduled at app start
                            // with an interval of 360; the flag stays unset so a later check can
                            // notify.
                            UiPluginHelper.SubscribeToSchedulerEvent(PrimaryTriggerCondition.TriggerAppStart,
                           OsRecoveryServiceStartProcessor.OsRecoveryBackUpJob, EScheulerJobEventName.OsRecoveryBackUpJob,
                           360, PluginResolver);
                        }
                        else
                        {
                            INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                            notificationManager.ProcessNotificationAsync(ENotificationName.OffLineBackUpAvailable);
                            // The flag is set only after the notification request goes out; that
                            // request is not awaited.
                            DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoveryBackupNotificationSent.ToString(), "true");

                        }
                    }

                    // Free space is checked on every successful start, even when the backup notice
                    // was already sent.
                    ProcessOsRecoveryFreeSpace();

                    // Restoring the Settings once after every READY of OS Recovery
                    if (ExtensionUtility.GetBoolValueFromString(DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoveryFirstServiceStart.ToString())))
                    {
                        ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                        // The auto-update setting is read synchronously so it can be pushed back
                        // to the service once after the first start.
                        string autoUpdateOsRecoverySetting = centralDataStore.GetAppSettingsValueAsync(EAppSetting.AutoUpdateOsRecovery).ConfigureAwait(false).GetAwaiter().GetResult();
                        bool autoUpdateOsRecovery = ExtensionUtility.GetBoolValueFromString(autoUpdateOsRecoverySetting);

                        IOsRecovery osRecovery = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.OsRecovery) as IOsRecovery;
                        // The save is fire-and-forget; the first-start flag is cleared whether or
                        // not it succeeds, and its reply goes to the save-settings handler.
                        _ = osRecovery.SaveOsRecoverySettingsAsync(autoUpdateOsRecovery, null);
                        DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoveryFirstServiceStart.ToString(), "false");
                    }
                }
                else
                {
                    Logger.Info("Installation or Upgrade of OsRecovery Application is required");
                }

                // This check also runs after a failed status, so the tool can shut down when no
                // other request is pending.
                if (!MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryDetails) &&
                    !MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryPartition) &&
                    !MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryDownload))
                {
                    UiPluginHelper.TerminateOsRecovery(PluginResolver);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing OsRecoveryInitializationApi response: " + ex.Message);
            }
        }

        /// <summary>
        /// method to check the free space in the device & initiate operations based on conditions
        /// </summary>
        private void ProcessOsRecoveryFreeSpace()
        {
            // minimumSpace is passed as the threshold to whichever disk-size trigger is
            // subscribed.
            if (OsRecoveryProcessor.IsMinimumSpaceAvailable(DataAccess, out int minimumSpace))
            {
                // If Minimum Free Space is available, we need to subscribe to the DiskSpaceReduced Job, which will be triggered when the Free Space is reduced below the Minimum Free Space
                Logger.Info("Subscribe to Disk Space Reduce Job");
                // With enough space, only a drop in space is watched for, so no notification is
                // needed now.
                UiPluginHelper.SubscribeToDiskSizeChange(SecondaryTriggerCondition.DiskSizeReduced,
                OsRecoveryServiceStartProcessor.OsRecoveryDiskSpaceReducedJob, EScheulerJobEventName.OsRecoveryFreeSpaceReducedJob, minimumSpace, PluginResolver);
            }
            else
            {
                // else, we are subscribing to the DiskSpaceIncreased Job, which will be triggered when the Free Space is increased
                // and pushing the Free Space Notification
                Logger.Info("Subscribe to Disk Space Increase Job and push Free space notification");
                UiPluginHelper.SubscribeToDiskSizeChange(SecondaryTriggerCondition.DiskSizeIncreased,
                OsRecoveryServiceStartProcessor.OsRecoveryDiskSpaceIncreaseJob, EScheulerJobEventName.OsRecoveryFreeSpaceIncreaseJob, minimumSpace, PluginResolver);

                INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                // A shortage notifies the user on every successful start until space increases.
                notificationManager.ProcessNotificationAsync(ENotificationName.OsRecoveryNotEnoughSpace);
            }

            // Subscribing to Monthly Free Space Check Job, which will be triggered on SA startup for monthly free space checks
            UiPluginHelper.SubscribeToSchedulerEvent(PrimaryTriggerCondition.TriggerAppStart,
                OsRecoveryServiceStartProcessor.OsRecoveryFreeSpaceMonthlyJob, EScheulerJobEventName.OsRecoveryFreeSpaceMonthlyJob,
                43200, PluginResolver);
        }

    }
}
