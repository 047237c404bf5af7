/*
 * Runs OS recovery background work when the service starts. It checks the feature policy, resumes
 * a setup left in partition progress, and on first start resets the setup status and schedules a
 * 30-minute periodic service-start job. It then registers handlers for six scheduler events with
 * the UI agent. The disk-space reduced and increased jobs alternate: each raises or clears the low
 * disk space notification, unregisters itself and subscribes the other against the stored minimum
 * space. The service-start job unregisters itself, may install the plugin, may request fresh
 * details and then acts on the stored setup status.
 */
using  Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryServiceStartProcessor : IOsRecoveryServiceStartProcessor
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryServiceStartProcessor));
        private readonly IUIDataAccess DataAccess;
        private readonly IPluginResolver PluginResolver;
        private readonly IOsRecoveryProcessor OsRecoveryProcessor;
        private readonly IOsRecoveryInstallProcessor OsRecoveryInstallProcessor;

        #region constructor

        public OsRecoveryServiceStartProcessor(IPluginResolver pluginResolver, IUIDataAccess dataAccess, IOsRecoveryProcessor osRecoveryProcessor, IOsRecoveryInstallProcessor osRecoveryInstallProcessor)
        {
            PluginResolver = pluginResolver;
            DataAccess = dataAccess;
            OsRecoveryProcessor = osRecoveryProcessor;
            OsRecoveryInstallProcessor = osRecoveryInstallProcessor;
        }

        #endregion

        #region public methods

        /// <summary>
        /// This will check if OsRecovery service is running and shows the minimum disk space breach notification
        /// </summary>
        public void ProcessOsRecovery(bool isFirstServiceStart)
        {
            // When the feature is off, the method returns before any event handler is registered.
            var featureManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            if (!featureManager.GetFeatureStateAsync(EFeatureName.OsRecovery, ELaunchContext.UI, null).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                return;
            }

            var osRecoverySetUpStatus = DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString());
            // A setup interrupted during partitioning is resumed before the first-start logic
            // runs. ProcessOsRecoverySetupStatus handles PartitionInProgress like NotDetermined
            // and reruns pre-setup.
            if (!string.IsNullOrWhiteSpace(osRecoverySetUpStatus))
            {
                if (osRecoverySetUpStatus.Equals(EOsRecoverySetupReq.PartitionInProgress.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Info("ProcessOsRecoverySetupStatus on service start as osRecoverySetUpStatus is in " + EOsRecoverySetupReq.PartitionInProgress.ToString() +" status");
                    ProcessOsRecoverySetupStatus();
                }
            }

            Logger.Debug("Process OsRecovery initiated on service start");
            // On first start this runs after any resume above. It overwrites the setup status with
            // NotDetermined and sets OsRecoveryFirstServiceStart, which makes the service-start
            // job install the plugin.
            if (isFirstServiceStart)
            {
                DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.NotDetermined.ToString());
                DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoveryFirstServiceStart.ToString(), "true");
                // A periodic trigger every 30 minutes. The service-start job unregisters it on its
                // first run.
                SchedulerConfiguration schedulerConfiguration = new SchedulerConfiguration
                {
                    PrimaryTriggerCondition = PrimaryTriggerCondition.Periodic,
                    TimeIntervalInMinutes = 30
                };
                IScheduler scheduler = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
                scheduler.RegisterOrUpdateAsync(schedulerConfiguration, EScheulerJobEventName.OsRecoveryServiceStartJob.ToString(), 0, false);
            }
            // Handlers are registered on every start, while the service-start schedule is created
            // only on first start.
            UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.OsRecoveryFreeSpaceReducedJob.ToString(), OsRecoveryDiskSpaceReducedJob);
            UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.OsRecoveryFreeSpaceIncreaseJob.ToString(), OsRecoveryDiskSpaceIncreaseJob);
            UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.OsRecoveryFreeSpaceMonthlyJob.ToString(), OsRecoveryFreeSpaceMonthlyJob);
            UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.OsRecoveryServiceStartJob.ToString(), OsRecoveryServiceStartJob);
            UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.OsRecoveryBackUpJob.ToString(), OsRecoveryBackUpJob);
            // The scheduled scan event is handled by the install processor, not by this class.
            UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.OsRecoveryScheduledScanJob.ToString(), this.OsRecoveryInstallProcessor.OsRecoverySuccessStartJob);
        }

        /// <summary>
        /// Scheduled OsRecovery backup job. This job will initiate the system repair backup operation.
        /// </summary>
        public void OsRecoveryBackUpJob(object sender, EventManagerArgs e)
        {
            Logger.Info("Checking if first backup has been created - processing CheckAndProcessSystemRepairBackup");
            var osRecoverySettings = DataAccess.GetOsRecoverySettings();
            // Once a backup exists, the completion notification is raised, the sent flag is stored
            // and the backup job is unregistered, so it stops running. Until then, each run asks
            // the plugin again for details under the OsRecoveryCreateBackup id.
            if (osRecoverySettings != null && osRecoverySettings.BackUpExists == true)
            {
                var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                notificationManager.ProcessNotificationAsync(ENotificationName.OsRecoveryBackupCompleted, string.Empty);
                DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoveryBackupNotificationSent.ToString(), "true");
                var schedulerBackup = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
                schedulerBackup.UnRegisterAsync(EScheulerJobEventName.OsRecoveryBackUpJob.ToString());
                return;
            }
            this.OsRecoveryProcessor.InitializeOsRecovery(EApiMessageId.OsRecoveryCreateBackup);
        }

        /// <summary>
        /// Scheduled OsRecovery Monthly check job. This job will initiate the free space check operation.
        /// </summary>
        public void OsRecoveryFreeSpaceMonthlyJob(object sender, EventManagerArgs e)
        {
            int minimumValue;
            // Only raises a notification and changes no subscription. Free space must exceed the
            // stored minimum, or 12000 when no settings exist.
            if (!(this.OsRecoveryProcessor.IsMinimumSpaceAvailable(DataAccess, out minimumValue)))
            {
                Logger.Info("Push free space Notification as part of Monthly Job");
                var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                notificationManager.ProcessNotificationAsync(ENotificationName.LowDiskSpace, string.Empty);
            }
        }

        /// <summary>
        /// Based on minimum breach notification in the periodic check, this job will initiate to check if the disk space breach resolved.
        /// This job will invoke the subscription for disk space reduced.
        /// </summary>
        public void OsRecoveryDiskSpaceIncreaseJob(object sender, EventManagerArgs e)
        {
            Logger.Info("Disk space has been increased than the minimum required ,so deleting the free space notification");
            var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            // Clears the low-space notification, unregisters this job, then subscribes the
            // reduced-space job with FreeDiskSpaceLess against the same minimum, so the two jobs
            // take turns.
            notificationManager.DeleteNotificationAsync(ENotificationName.LowDiskSpace, string.Empty);
            var freeSpaceIncreaseScheduler = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
            freeSpaceIncreaseScheduler.UnRegisterAsync(EScheulerJobEventName.OsRecoveryFreeSpaceIncreaseJob.ToString());
            OsRecoveryDetails osRecoverySettings = DataAccess.GetOsRecoverySettings();
            int minimumDiskSpace = osRecoverySettings?.MinimumSpace ?? 12000;
            UiPluginHelper.SubscribeToDiskSizeChange(SecondaryTriggerCondition.FreeDiskSpaceLess, OsRecoveryDiskSpaceReducedJob, EScheulerJobEventName.OsRecoveryFreeSpaceReducedJob, minimumDiskSpace, PluginResolver);
        }

        /// <summary>
        /// Based on periodic check notification, this job will initiate to check if the disk space breach rerstored.
        /// This job will invoke the subscription for disk space increased
        /// </summary>
        public void OsRecoveryDiskSpaceReducedJob(object sender, EventManagerArgs e)
        {
            Logger.Info("Disk space is less than minimum space required for OsRecovery backup");
            var notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            // Mirrors the increase job: raises the notification, unregisters itself and subscribes
            // the increase job with FreeDiskSpaceMore against the stored minimum, or 12000 without
            // settings.
            notificationManager.ProcessNotificationAsync(ENotificationName.LowDiskSpace, string.Empty);
            var freeSpaceReduceScheduler = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
            freeSpaceReduceScheduler.UnRegisterAsync(EScheulerJobEventName.OsRecoveryFreeSpaceReducedJob.ToString());
            OsRecoveryDetails osRecoverySettings = DataAccess.GetOsRecoverySettings();
            int minimumDiskSpace = osRecoverySettings?.MinimumSpace ?? 12000;
            UiPluginHelper.SubscribeToDiskSizeChange(SecondaryTriggerCondition.FreeDiskSpaceMore, OsRecoveryDiskSpaceIncreaseJob, EScheulerJobEventName.OsRecoveryFreeSpaceIncreaseJob, minimumDiskSpace, PluginResolver);
        }

        #endregion

        private void OsRecoveryServiceStartJob(object sender, EventManagerArgs e)
        {
            Logger.Info("OsRecovery Service Start Job triggered");
            var serviceStartScheduler = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
            // Unregistering first stops the periodic schedule created on first start from firing
            // again.
            serviceStartScheduler.UnRegisterAsync(EScheulerJobEventName.OsRecoveryServiceStartJob.ToString());
            bool firstTimeOsSupport = ExtensionUtility.GetBoolValueFromString(DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoveryFirstServiceStart.ToString()), false);
            // The first-start flag written by ProcessOsRecovery triggers the plugin install.
            if (firstTimeOsSupport)
            {
                OsRecoveryUtilities.InstallOSRecoveryPlugin();
            }
            var needToInstall = ExtensionUtility.GetBoolValueFromString(DataAccess.GetAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString()), false);
            // Details are requested only when no install or upgrade is pending. The setup status
            // is processed either way.
            if (!needToInstall)
            {
                this.OsRecoveryProcessor.InitializeOsRecovery(EApiMessageId.OsRecoverySetting);
            }
            ProcessOsRecoverySetupStatus();
        }

        private void ProcessOsRecoverySetupStatus()
        {
            try
            {
                // A null status makes the Equals call below throw; the catch logs it.
                string settingStatus = DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString());
                Logger.Info("OsRecoverySetupReq response - " + settingStatus);
                // NotDetermined and PartitionInProgress both rerun pre-setup with false.
                // PartitionSuccess starts a scan unless the UI is busy. Any other status does
                // nothing.
                if (settingStatus.Equals(EOsRecoverySetupReq.NotDetermined.ToString(), StringComparison.InvariantCultureIgnoreCase)
                    || settingStatus.Equals(EOsRecoverySetupReq.PartitionInProgress.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.OsRecoveryInstallProcessor.OsRecoveryPreSetup(false);
                }
                else if (settingStatus.Equals(EOsRecoverySetupReq.PartitionSuccess.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                    bool uiBusyStatus = centralDataStore.IsUIBusyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    // A busy UI skips the scan for this run only.
                    if (uiBusyStatus)
                    {
                        Logger.Info("UI is busy. Hence OsRecovery silent upgrade during service start is skipped");
                        return;
                    }
                    // The context is set before the scan starts, so the scan runs as a scheduled
                    // task.
                    OsRecoveryUtilities.OSRecoveryScanContext = ELaunchContext.OsRecoveryScheduledTask;
                    this.OsRecoveryInstallProcessor.StartOsRecoveryScan();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred while Processing OsRecovery Setup Status " + ex.Message);
            }
        }

        /// <summary>
        /// Public entry to the same setup-status handling used by the service-start job.
        /// </summary>
        public void InitiateOsRecoverySetupStatus()
        {
            ProcessOsRecoverySetupStatus();
        }   
    }
}
