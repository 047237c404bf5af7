using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Utilities.Contracts;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using System.Threading.Tasks;
using System;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Handles install and partition replies: error recovery with a single service reinstall,
    /// in-progress partition updates when no payload is present, and the final pre-setup result.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class OsRecoveryInstallApi : BaseHandler
    {
        /// <summary>
        /// Gets the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryInstallApi), null);

        /// <summary>
        /// Gets the Message tracker
        /// </summary>

        private readonly IMessageTracker MessageTracker;

        /// <summary>
        /// Gets the OS Recovery Processor
        /// </summary>
        private readonly IOsRecoveryInstallProcessor OsRecoveryInstallProcessor;

        /// <summary>
        /// Gets the DataAccess
        /// </summary> 
        private readonly IUIDataAccess DataAccess;

        /// <summary>
        /// Gets the PluginResolver
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Creates instances of the type OsRecoveryInstallApi
        /// </summary>
        /// <param name="pluginResolver">Instance of Plugin Resolver</param>
        /// <param name="messageRouterManager">Message router</param>
        /// <param name="messageTracker">Message tracker to track messages for the corresponding plugin</param>
        /// <param name="osRecoveryInstallProcessor">Instance of OsRecoveryInstallProcessor</param>
        /// <param name="dataAccess">Instance of Data Access</param>
        public OsRecoveryInstallApi(IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager, IMessageTracker messageTracker,
           IOsRecoveryInstallProcessor osRecoveryInstallProcessor, IUIDataAccess dataAccess):base(messageRouterManager)
        {
            MessageTracker = messageTracker;
            OsRecoveryInstallProcessor = osRecoveryInstallProcessor;
            DataAccess = dataAccess;
            PluginResolver = pluginResolver;
        }

        public override void Invoke(MessageResponse message)
        {
            Logger.Info("Response message received at Plugin.UICore for MessageID-OsRecoveryInstallApi");
         
            if (message.ErrorDetails != null)
            {
                // The stored setup status is read before branching, because a recorded plugin
                // install failure blocks the reinstall retry.
                string preSetUpStatus = DataAccess.GetAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString());

                //  if Service is not Available & Files are already deployed it, we need to re-install the Service once again
                if (message.ErrorDetails.ErrorNumber.Contains("InstallServiceNotAvailable", StringComparison.CurrentCultureIgnoreCase))
                {

                    // A null stored status throws here, since Contains is called on it directly.
                    if (!preSetUpStatus.Contains(EOsRecoverySetupReq.PluginInstallFailure.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The retry counter is shared and only ever incremented, so a reinstall
                        // runs per call, but pre-setup restarts only on the first attempt. Exit
                        // codes 0 and 1641 count as success.
                        int exitReturnValue = OsRecoveryUtilities.InstallOSRecoveryPlugin();
                        UiPluginHelper.OsRecoveryInstallRetryCount++;

                        if (1 == UiPluginHelper.OsRecoveryInstallRetryCount && 
                            (exitReturnValue == 0 || exitReturnValue == 1641))
                        {
                            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryPartition);
                            // Pre-setup runs in the background so this handler returns at once; it
                            // is told whether a partition was already under way when the error
                            // came in.
                            _ = Task.Run(() => { OsRecoveryInstallProcessor.OsRecoveryPreSetup(OsRecoveryUtilities.OsRecoveryStage == EOsRecoveryStage.Partitioning); });
                            return;
                        }
                    }
                }
                OsRecoveryInstallProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, message.ErrorDetails.ErrorNumber);
                // After an unrecoverable error the status goes back to NotDetermined so the next
                // run checks setup again.
                DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.NotDetermined.ToString());
                TerminateOsRecovery();
                return;
            }

            // PreSetUp Status Message instead of Error is found in the message.ResponseData
            if (message.ResponseData == null)
            {
                // A reply with no payload and no error is a partition progress update; resetting
                // the tracker keeps the partition request from being treated as stale.
                MessageTracker.ResetProgress(EMessageTrackerkey.OsRecoveryPartition);
                PartitionStatusMessage(message.Progress, false);
                Logger.Debug($"OSRecovery Partition Progress {message.Progress}");
                return;
            }

            OsRecoveryDetails receivedObject = message.ResponseData as OsRecoveryDetails;
            // A payload that is not OsRecoveryDetails throws a NullReferenceException here, since
            // no catch surrounds it.
            ProcessOSRecoveryPreSetupResponse(receivedObject.PreSetupResult);
           

        }

        /// Process the response from the UI Api call on PreSetup status, to update PreSetup status on application
        private void ProcessOSRecoveryPreSetupResponse(string preSetupResult)
        {
            // Terminate runs first, which unregisters the partition key, because this reply ends
            // the partition request whatever its result.
            TerminateOsRecovery();
            INotificationManager notificationManager = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            if (!string.IsNullOrEmpty(preSetupResult))
            {
                // Enum.TryParse is case-sensitive here, so a result in any other case goes to the
                // failure path.
                if (Enum.TryParse(preSetupResult, out EOsRecoveryPreSetupResult preSetupResultEnum))
                {
                    OsRecoveryUtilities.IsOSRecoveryViewProgress = false;
                    Logger.Info($"OsRecovery PreSetup Response received {preSetupResultEnum}");
                    switch (preSetupResultEnum)
                    {
                        // If Partition is Needed, we need to push a notification to the user, so that user can continue for partition
                        case EOsRecoveryPreSetupResult.PRESETUP_NEEDED:
                            DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.PartitionRequired.ToString());
                            notificationManager.ProcessNotificationAsync(ENotificationName.OsRecoveryPartitionNeeded, DordeTorConstants.EmptyString);
                            break;

                        // If Partition is Done and No Recovery Image is found, we will proceed to Scanning OS Recovery
                        case EOsRecoveryPreSetupResult.PRESETUP_DONE:
                            DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.PartitionSuccess.ToString());
                            // Progress 0 with completion set moves the UI to step 2 of 4,
                            // Scanning, before the scan starts.
                            PartitionStatusMessage(0, true);
                            OsRecoveryUtilities.OSRecoveryScanContext = ELaunchContext.Install;
                            OsRecoveryInstallProcessor.StartOsRecoveryScan();
                            break;

                        case EOsRecoveryPreSetupResult.REBOOT_NEDEED:
                            DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.NotDetermined.ToString());
                            OsRecoveryInstallProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.Reboot);
                            break;
                        case EOsRecoveryPreSetupResult.PRESETUP_UNSUPPORTED:
                            DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.UnSupportedSystemFailure.ToString());
                            OsRecoveryInstallProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.PartitionUnSupported);
                            break;
                        case EOsRecoveryPreSetupResult.PRESETUP_INTERRUPTED:
                            DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.PartitionRequired.ToString());
                            notificationManager.ProcessNotificationAsync(ENotificationName.OsRecoveryPartitionInterrupted, DordeTorConstants.EmptyString);
                            break;
                        default:
                            // Any new error cases will be handled here
                            HandlePreSetupFailure(preSetupResultEnum.ToString());
                            break;
                    }
                }
                else
                {
                    HandlePreSetupFailure(string.Empty);
                }
            }
            else
            {
                HandlePreSetupFailure(string.Empty);
            }

            // The ask-user notification is removed on every path, including failures, since the
            // partition question is settled.
            notificationManager.DeleteNotificationAsync(ENotificationName.OsRecoveryPartitionAskUser, DordeTorConstants.EmptyString);

        }

        /// <summary>
        /// Update the status of the Partition & Scanning process to the UI, in the case of previous message is lost with UIAgent
        /// </summary>
        /// <param name="progress">Percentage of Partition Completed</param>
        /// <param name="isPartitionComplete">Flag to represent Partition Status - Completed or Not</param>
        private void PartitionStatusMessage(int progress, bool isPartitionComplete)
        {
            // The store comes from the resolver; a missing plugin gives null and throws on the
            // next call.
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            // checking UI connectivity before forming a response to avoid performance issue
            bool isUIConnected = centralDataStore.IsUIConnectedAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            if (!isUIConnected)
            {
                // With no UI attached, the stage and stored partition progress are left unchanged,
                // not only the message.
                return;
            }

            BaseModel responseToUI = OsRecoveryUtilities.FormBasicOsRecoveryInitResponse(UIPluginCommandTable.OsRecoveryInstallStatus.Command);
            responseToUI.MessageHeader.Status = true;
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Inprogress";
            responseToUI.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize, 
                OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Downloading);

            if (isPartitionComplete)
            {
                //  Partition Completed, but not in the State of 'Scanning'
                // So, updating the status to the state of Scanning before starting of the Downloading of File
                OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Scanning;
                // The literal "Scanning" is used here, while the partition branch uses the enum
                // name.
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Scanning";
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails
                    (OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Scanning]);
                // Completing the partition resets the bar, giving step 2 of 4 at 0 of 100.
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = new InstallProgress()
                {
                    CurrValue = 0, MaxValue = 100, CurrentItemSize = string.Empty,
                    TotalItemSize = string.Empty, 
                    CurrentStep = "2", 
                    TotalSteps= "4"
                };
            }
            else
            {
                OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Partitioning;
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = EOsRecoveryStage.Partitioning.ToString();
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails
                    (OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Partitioning]);
                // Partition progress is shown as step 1 of 4; for example, progress 40 shows 40 of
                // 100.
                responseToUI.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = new InstallProgress()
                {
                    CurrValue = progress, MaxValue = 100, CurrentItemSize = string.Empty,
                    TotalItemSize = string.Empty,
                    CurrentStep = "1",
                    TotalSteps = "4"
                };
                // Only the partition branch stores its progress, so a scan update leaves the last
                // partition value in place.
                OsRecoveryUtilities.PartitionProgress = progress;
            }
            MessageRouter.SendMessageToExternalClient(responseToUI);
        }

        /// <summary>
        ///  Handling of the Error Scenario from the Partition Failure API
        /// </summary>
        /// <param name="preSetupStatus">Preset status received from the Agent for the Partition Failure Reason</param>
        private void HandlePreSetupFailure(string preSetupStatus)
        {
            Logger.Error("OSRecovery Installation preset up Status not Obtained as expected - " + preSetupStatus +
                ". Hence not proceeding with the installation");
           
            // Every unknown or unparsable result is saved as PartitionFailure; this differs from
            // the NotDetermined that error replies save.
            DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.PartitionFailure.ToString());
            OsRecoveryInstallProcessor.InstallStatusMessageToUI(EOsRecoveryInstallError.Partition);
        }

        /// <summary>
        /// utility to check and Terminate on Operation Failure
        /// </summary>
        private void TerminateOsRecovery()
        {
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryPartition);
            // The tool is terminated only when no details, partition or download request is still
            // open; otherwise a running step keeps it alive.
            if (!MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryDetails) &&
                !MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryPartition) &&
                !MessageTracker.IsMessageTrackerKeyRegistered(EMessageTrackerkey.OsRecoveryDownload))
            {
                UiPluginHelper.TerminateOsRecovery(PluginResolver);
            }
        }

    }
}
