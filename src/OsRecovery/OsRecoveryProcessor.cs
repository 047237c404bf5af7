/*
 * Decides whether stored OS recovery details can be reused, asks the OS recovery plugin for fresh
 * details when they cannot, and turns those details into settings and troubleshoot messages for
 * the UI. CheckAndInitializeOsRecovery returns stored details younger than 48 hours. Otherwise
 * InitializeOsRecovery sends an asynchronous request whose response goes to the injected event
 * processor, and it registers OsRecoveryTimeoutResponse with the message tracker.
 * ProcessApiSuccessStatus stores valid details and writes the NeedOsRecoveryInstall flag, which
 * the check and IsOsRecoverySupported read back. Space figures combine free space on the drive
 * with space already used by snapshots, grouped into minimum, recommended and maximum tiers.
 */
using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Carries install progress as numeric current and maximum values, with item sizes and step
    /// counts already formatted as strings.
    /// </summary>
    public class InstallProgress
    {
        public long CurrValue { get; set; }
        public long MaxValue { get; set; }
        public string CurrentItemSize { get; set; }
        public string TotalItemSize { get; set; }
        public string CurrentStep { get; set; }
        public string TotalSteps { get; set; }

    }
    /// <summary>
    /// Marked Windows-only; it reads the system drive root through Environment.SystemDirectory.
    /// Plugins are resolved on each call rather than held in fields.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    class OsRecoveryProcessor : IOsRecoveryProcessor
    {
        #region private fields

        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryProcessor));
        private readonly IPluginResolver PluginResolver;
        private readonly IOsRecoveryEventProcessor OsRecoveryEventProcessor;
        private readonly IUIDataAccess DataAccess;
        private readonly IMessageRouterManager MessageRouterManager;
        private readonly IMessageTracker MessageTracker;

        #endregion

        #region constructor

        public OsRecoveryProcessor(IUIDataAccess dataAccess, IMessageTracker messageTracker, IPluginResolver pluginResolver, IOsRecoveryEventProcessor osRecoveryEventProcessor, IMessageRouterManager messageRouterManager)
        {
            PluginResolver = pluginResolver;
            OsRecoveryEventProcessor = osRecoveryEventProcessor;
            DataAccess = dataAccess;
            MessageRouterManager = messageRouterManager;
            MessageTracker = messageTracker;
        }

        #endregion

        #region public methods

        /// <summary>
        /// This method will check if the os recovery is applicable and try to get the os recovery details
        /// </summary>
        public OsRecoveryDetails CheckAndInitializeOsRecovery(EApiMessageId apiMessageId)
        {
            // Null is returned on every path except a fresh stored result. In each null case the
            // UI is answered another way: by an error response here, or by the asynchronous
            // request started in InitializeOsRecovery.
            try
            {
                var needOsRecoveryInstall = DataAccess.GetAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString());
                // While the install or upgrade flag is set, no details are fetched and the caller
                // gets error code 5002 instead.
                if (ExtensionUtility.GetBoolValueFromString(needOsRecoveryInstall, false))
                {
                    Logger.Info("Installation or Upgrade of OsRecovery Application is required");
                    OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, apiMessageId, "5002", "Need Install or Upgrade");
                    return null;
                }

                OsRecoveryDetails currentOsRecoveryDetails = DataAccess.GetOsRecoverySettings();
                DateTime dateTime = DateTime.Now;
                // Stored details are reused only when ModifiedTime, a Unix timestamp, lies within
                // the last 48 hours and not in the future. For example, details saved 25 hours ago
                // are returned. Details saved 49 hours ago, or stamped ahead of the clock, trigger
                // a new request.
                if (currentOsRecoveryDetails != null && currentOsRecoveryDetails.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() > dateTime.AddHours(-48) &&
                    currentOsRecoveryDetails.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= dateTime)
                {
                    return currentOsRecoveryDetails;
                }
                // No stored details, or stale ones: start a new fetch and return null.
                InitializeOsRecovery(apiMessageId);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing CheckAndInitializeOsRecovery method: " + ex.Message);
                OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, apiMessageId, "5001", "Error occurred while processing CheckAndInitializeOsRecovery");
                return null;
            }
        }

        /// <summary>
        /// Initializes OsRecovery and the operation will be invoked
        /// </summary>
        public void InitializeOsRecovery(EApiMessageId apiMessageId)
        {
            try
            {
                // If the resolved plugin is not an IOsRecovery, the cast gives null. The next line
                // then throws, and the catch sends error 5001.
                IOsRecovery osRecovery = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.AppCommunicator) as IOsRecovery;
                // Removing the handler before adding it keeps a single subscription when the same
                // plugin instance is returned on repeated calls. For an ordinary event, removing a
                // handler that is not attached does nothing.
                osRecovery.OnResponseReceived -= this.OsRecoveryEventProcessor.OnResponseReceived;
                osRecovery.OnResponseReceived += this.OsRecoveryEventProcessor.OnResponseReceived;
                // The GUID identifies this request. AddJobDetails records it against apiMessageId,
                // so the timeout callback can find the message id again through
                // GetMessageIdFromJobDetailsInProgress.
                string requestId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(requestId, apiMessageId);
                // The timeout is registered under the OsrecoverySetting key with 300 as its last
                // argument, before the request is sent. OsRecoveryTimeoutResponse is its callback.
                MessageTracker.Register(EMessageTrackerkey.OsrecoverySetting, OsRecoveryTimeoutResponse, 300);
                // The result is not awaited here; the outcome arrives through OnResponseReceived.
                osRecovery.GetOsRecoveryDetailsAsync(requestId);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing InitializeOsRecovery method: " + ex.Message);
                OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, apiMessageId, "5001", "Error occured while processing CheckAndInitializeOsRecovery");
            }
        }

        /// <summary>
        /// Operation to process the response received from the Os Recovery service
        /// </summary>
        public bool ProcessApiSuccessStatus(OsRecoveryDetails osRecoveryDetails)
        {
            try
            {
                // The flag is written as the inverse of IsValidServiceVersion on every response. A
                // valid response therefore clears an earlier "need install" flag, and an invalid
                // one sets it.
                DataAccess.SaveAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString(), (!osRecoveryDetails.IsValidServiceVersion).ToString());
                if (osRecoveryDetails.IsValidServiceVersion)
                {
                    // Stamping the current time starts the 48-hour reuse window checked by
                    // CheckAndInitializeOsRecovery. Only valid responses are stored.
                    osRecoveryDetails.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
                    DataAccess.SaveOsRecoverySettings(osRecoveryDetails);
                }
                return osRecoveryDetails.IsValidServiceVersion;
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing ProcessApiSuccessStatus method - " + ex.Message);
            }
            // Returns false both for an invalid version and for any exception, for example a null
            // osRecoveryDetails.
            return false;
        }

        /// <summary>
        /// Operation to Send settings data to the UI
        /// </summary>
        public void SendSettingsResponse(OsRecoveryDetails osRecoveryDetails, EApiMessageId apiMessageId)
        {
            bool isMinimEnabled, isRecommendedEnabled, isMaximumEnabled;
            // The tier flags come first because the quota adjustment, the space status and the
            // all-options flag below all depend on them.
            GetMinimumSpaceValue(osRecoveryDetails, out isMinimEnabled, out isRecommendedEnabled, out isMaximumEnabled);
            // This may lower the opted size and push the lowered value to the plugin as a side
            // effect. The reply then shows the lowered value.
            int userOptedSpace = CheckAndSetSnapShotQuota(osRecoveryDetails, isMinimEnabled, isRecommendedEnabled, isMaximumEnabled);

            // The drive holding the Windows system directory. DriveInfo.ToString gives its name,
            // which is sent as RequiredDriveInfo.
            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory));

            // True when at least the minimum tier fits.
            bool hardDriveSpaceStatus = isMinimEnabled || isRecommendedEnabled || isMaximumEnabled;
            // The shortfall is measured against the possibly lowered opted size; 0 means enough
            // free space.
            int requiredSpace = GetRequiredSpace(osRecoveryDetails, userOptedSpace);

            // True when no tier fits, or when every tier fits. For example, minimum only gives
            // false, minimum plus recommended gives false, and all three give true.
            bool isAllOptionsEnabled = !isMinimEnabled || (isRecommendedEnabled && isMaximumEnabled);
            // The reply command is looked up from apiMessageId in MessageMapping.
            BaseModel responseObj = OsRecoveryUtilities.FormBaseModelReponseToUI(OsRecoveryUtilities.MessageMapping[apiMessageId].Command);
            // Every size is sent as a string converted with BytesToSize from the MB unit to the GB
            // unit.
            responseObj.MessageHeader.Message[EDordeTorSettings.OsRecoverySettings.ToString()] = new OsRecoveryUserSelectedSettings
            {
                HasBackupExists = osRecoveryDetails.BackUpExists,
                SystemRepairOption = osRecoveryDetails.IsInstantRestoreEnabled,
                UserOptedSpace = userOptedSpace.BytesToSize(ExtensionUtility.SizeUnits.MB, ExtensionUtility.SizeUnits.GB).ToString(),
                HardDriveSpaceStatus = hardDriveSpaceStatus,
                RequiredSpaceAvailable = !hardDriveSpaceStatus || requiredSpace > 0,
                RequiredSpace = requiredSpace.BytesToSize(ExtensionUtility.SizeUnits.MB, ExtensionUtility.SizeUnits.GB).ToString(),
                MinimumSpace = osRecoveryDetails.MinimumSpace.BytesToSize(ExtensionUtility.SizeUnits.MB, ExtensionUtility.SizeUnits.GB).ToString(),
                MinimumSpaceEnabled = isMinimEnabled,
                RecommendedSpace = osRecoveryDetails.RecommendedSpace.BytesToSize(ExtensionUtility.SizeUnits.MB, ExtensionUtility.SizeUnits.GB).ToString(),
                RecommendedSpaceEnabled = isRecommendedEnabled,
                MaximumSpace = osRecoveryDetails.MaximumSpace.BytesToSize(ExtensionUtility.SizeUnits.MB, ExtensionUtility.SizeUnits.GB).ToString(),
                MaximumSpaceEnabled = isMaximumEnabled,
                RequiredDriveInfo = driveInfo.ToString(),
                IsAllOptionsEnabled = isAllOptionsEnabled
            };
            MessageRouterManager.SendMessageToExternalClient(responseObj);
            // The pending job entry for apiMessageId is removed only after the reply has been
            // sent.
            HandlerUtilities.RemoveJobDetailsOnCompletion(null, apiMessageId);
        }

        /// <summary>
        /// Operation to send the troubleshoot response data to UI
        /// </summary>
        public void SendTroubleShootResponse(OsRecoveryDetails osRecoveryDetails)
        {
            var backup = osRecoveryDetails.BackUpExists;
            // Uses the fixed troubleshoot command, whatever message started the request.
            BaseModel responseObj = OsRecoveryUtilities.FormBaseModelReponseToUI(UIPluginCommandTable.OsRecoveryTroubleShoot.Command);
            responseObj.MessageHeader.Message.Add(EOsRecoveryMessage.SystemRepairOption.ToString(), osRecoveryDetails.IsInstantRestoreEnabled);
            responseObj.MessageHeader.Message.Add(EOsRecoveryMessage.HasBackupExists.ToString(), backup);
            var centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // Blocks on the asynchronous call. ConfigureAwait(false) lets it finish without
            // needing the caller's synchronization context.
            var hardwareStatus = centralDataStore.GetHardWareStatusAndAlertTypeAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // Only a Red status counts as a hardware failure.
            var hardwareFailure = hardwareStatus.Item1 == EHardwareStatus.Red;
            var isSpaceNotAvailable = false;
            double requiredMinSpace = 0;
            // Space is checked only when instant restore is on, no backup exists yet and the
            // hardware is not failing. Otherwise RequiredSpace stays 0 and SpaceNotAvailable stays
            // false.
            if (osRecoveryDetails.IsInstantRestoreEnabled && !backup && !hardwareFailure)
            {
                requiredMinSpace = GetRequiredSpace(osRecoveryDetails, osRecoveryDetails.MinimumSpace);
                // Snapshot space counts as available. For example, 8000 free plus 3000 used
                // against a minimum of 10000 gives 11000, so space is available. With 6000 free
                // the total is 9000, so it is flagged as not available.
                if (OsRecoveryUtilities.GetFreeSpaceFromDrive() + osRecoveryDetails.SnapshotsUsedSpace < osRecoveryDetails.MinimumSpace)
                {
                    isSpaceNotAvailable = true;
                }
            }
            responseObj.MessageHeader.Message.Add(EOsRecoveryMessage.HardwareFailureStatus.ToString(), hardwareFailure);
            responseObj.MessageHeader.Message.Add(EOsRecoveryMessage.RequiredSpace.ToString(), requiredMinSpace.ToString());
            responseObj.MessageHeader.Message.Add(EOsRecoveryMessage.SpaceNotAvailable.ToString(), isSpaceNotAvailable);
            MessageRouterManager.SendMessageToExternalClient(responseObj);
            // Always clears the OsRecoveryStart job, whatever message triggered this reply.
            HandlerUtilities.RemoveJobDetailsOnCompletion(null, EApiMessageId.OsRecoveryStart);
        }

        /// <summary>
        /// Checks if Os Recovery is supported
        /// </summary>
        public bool IsOsRecoverySupported()
        {
            try
            {
                var policyManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
                // If the feature policy is off, the feature is unsupported regardless of install
                // state.
                if (!policyManager.GetFeatureStateAsync(EFeatureName.OsRecovery, ELaunchContext.UI, null).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    return false;
                }

                // A pending install makes the feature unsupported only when the setup status also
                // contains "failure" in any case. A null status throws in ToLower, and the catch
                // then returns false.
                if (ExtensionUtility.GetBoolValueFromString(DataAccess.GetAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString()), false))
                {
                    if (DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString()).ToLower().Contains("failure", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing IsOsRecoverySupported request - " + ex.Message);
            }
            // Any exception means unsupported.
            return false;
        }

        /// <summary>
        /// Uses the passed dataAccess, not the field. Free space must be strictly greater than the
        /// minimum, and snapshot space is not added, unlike the other checks here.
        /// </summary>
        public bool IsMinimumSpaceAvailable(IUIDataAccess dataAccess, out int minimumValue)
        {
            OsRecoveryDetails osRecoveryDetails = dataAccess.GetOsRecoverySettings();
            // Without stored settings, the minimum falls back to 12000.
            minimumValue = osRecoveryDetails?.MinimumSpace ?? 12000;
            if (OsRecoveryUtilities.GetFreeSpaceFromDrive() > minimumValue)
            {
                return true;
            }
            return false;
        }


        #endregion

        #region private methods

        /// <summary>
        /// To receive the minium, recommended and maximum space values
        /// </summary>
        private static void GetMinimumSpaceValue(OsRecoveryDetails osRecoveryDetails, out bool isMinimEnabled, out bool isRecommendedEnabled, out bool isMaximumEnabled)
        {
            // The tiers build on each other. With thresholds 10000/20000/40000, an available 15000
            // enables minimum only, 25000 enables minimum and recommended, 50000 enables all
            // three, and 5000 enables none.
            double availableSpace = OsRecoveryUtilities.GetFreeSpaceFromDrive() + osRecoveryDetails.SnapshotsUsedSpace;
            isMinimEnabled = false;
            isRecommendedEnabled = false;
            isMaximumEnabled = false;
            if (availableSpace >= osRecoveryDetails.MinimumSpace && availableSpace < osRecoveryDetails.RecommendedSpace)
            {
                isMinimEnabled = true;
                isRecommendedEnabled = false;
                isMaximumEnabled = false;
            }
            else if (availableSpace >= osRecoveryDetails.RecommendedSpace && availableSpace < osRecoveryDetails.MaximumSpace)
            {
                isMinimEnabled = true;
                isRecommendedEnabled = true;
                isMaximumEnabled = false;
            }
            else if (availableSpace >= osRecoveryDetails.MaximumSpace)
            {
                isMinimEnabled = true;
                isRecommendedEnabled = true;
                isMaximumEnabled = true;
            }
        }

        /// <summary>
        /// To berfore proceeding the install, check if space available 
        /// </summary>
        private int GetRequiredSpace(OsRecoveryDetails osRecoveryDetails, int userOptedSpace)
        {
            try
            {
                // Space already held by snapshots counts toward the opted size. For example, opted
                // 20000 with 5000 in snapshots needs 15000. With 12000 free the result is 3000;
                // with 15000 or more free it is 0.
                int requiredSpace = (userOptedSpace - osRecoveryDetails.SnapshotsUsedSpace);
                double diskFreeSpace = OsRecoveryUtilities.GetFreeSpaceFromDrive();
                if (diskFreeSpace >= requiredSpace)
                {
                    return 0;
                }
                // The double difference is truncated toward zero by the int cast.
                return (int)(requiredSpace - diskFreeSpace);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in GetRequiredSpace : " + ex.Message + " ");
            }
            // An exception gives 0, the same value as "no shortfall".
            return 0;
        }

        /// <summary>
        /// To check and set the SnapShotQuota based on the above params
        /// </summary>
        private int CheckAndSetSnapShotQuota(OsRecoveryDetails osrecoveryDetails, bool isMinimEnabled, bool isRecommendedEnabled, bool isMaximumEnabled)
        {
            // An opted size is lowered only when it exceeds the largest tier that fits, and the
            // new value is pushed to the plugin. When all tiers or none fit, the stored value
            // comes back unchanged. For example, with a minimum-only fit, opted 20000 and minimum
            // 10000, the result is 10000.
            int userSelectedSpace = osrecoveryDetails.UserOptedSpace;
            if (isMinimEnabled && !isRecommendedEnabled && !isMaximumEnabled && osrecoveryDetails.UserOptedSpace > osrecoveryDetails.MinimumSpace)
            {
                userSelectedSpace = osrecoveryDetails.MinimumSpace;
                SetSnapshotsSpaceQuotainOsRecovery(osrecoveryDetails.MinimumSpace);
            }
            else if (isMinimEnabled && isRecommendedEnabled && !isMaximumEnabled && osrecoveryDetails.UserOptedSpace > osrecoveryDetails.RecommendedSpace)
            {
                userSelectedSpace = osrecoveryDetails.RecommendedSpace;
                SetSnapshotsSpaceQuotainOsRecovery(osrecoveryDetails.RecommendedSpace);
            }
            return userSelectedSpace;
        }

        /// <summary>
        /// To set snapshotsspace quota in Os Recovery service
        /// </summary>
        private void SetSnapshotsSpaceQuotainOsRecovery(int value)
        {
            Logger.Info("OsRecovery SetSnapshotsSpaceQuota called");
            var osRecovery = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.AppCommunicator) as IOsRecovery;
            // The save is not awaited; null is passed as the first argument, with true and the new
            // quota after it.
            osRecovery.SaveOsRecoverySettingsAsync(null, true, value);
        }
        /// <summary>
        /// This method will be invoked when the request is not completed and the time out occurs
        /// </summary>
        private void OsRecoveryTimeoutResponse()
        {
            Logger.Error("OsRecovery Request timeout occurred");
            // Finds the UI message id from the OsRecovery job still in progress.
            var apiMessageId = HandlerUtilities.GetMessageIdFromJobDetailsInProgress(EUiComponent.OsRecovery.ToString());
            // The plugin is terminated only when no setting, install or uninstall tracker key is
            // still registered. The error response is sent in either case.
            if (!(MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsrecoverySetting)
                || MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryInstall)
                || MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryUninstall)))
            {
                UiPluginHelper.TerminateOsRecovery(PluginResolver);
            }

            OsRecoveryUtilities.SendErrorRespose(MessageRouterManager, apiMessageId, "5001", "OsRecovery Initialization Request Timeout occurred");
        }

        #endregion
    }
}
