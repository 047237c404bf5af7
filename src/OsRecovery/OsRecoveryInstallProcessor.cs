/*
 * Drives the OS recovery tool install on the UI side: a pre-setup request to the external recovery
 * plugin, a driver scan filtered to the recovery plugin ID, then a download-and-install of that
 * one package. Each stage is turned into a status message for the external UI client. Progress,
 * stage, file size and version live in static fields of OsRecoveryUtilities that other code also
 * reads, and request IDs are tracked as jobs through HandlerUtilities. Timers registered with the
 * message tracker turn a missing reply into an Unhandled failure. Failures, cancels and timeouts
 * go through InstallStatusMessageToUI, which first calls FlushOsRecoveryDetails to reset that
 * state, remove app states and unregister timers, while a successful install saves settings and
 * schedules a later re-initialisation of OS recovery.
 */
using Torritix.Client.Framework.Common;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.DriverProcessor.Model;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.Plugin.UICore.DataStore;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.SystemInformation;
using Torritix.DordeTor.Client.Utilities;
using Torritix.DordeTor.Client.Utilities.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.DordeTor.Client.Plugin.UICore.OsRecovery
{
    /// <summary>
    /// Os recovery install processor
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class OsRecoveryInstallProcessor : IOsRecoveryInstallProcessor
    {
        /// <summary>
        /// driver processor instance
        /// </summary>
        private IDriverProcessor DriverProcessor;

        /// <summary>
        /// IPlugin resolver object
        /// </summary>
        private IPluginResolver PluginResolver;

        /// <summary>
        /// Represents the instance of the logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(OsRecoveryInstallProcessor));

        /// <summary>
        /// MessageTracker instance
        /// </summary>
        private IMessageTracker MessageTracker;

        /// <summary>
        /// Represents the interface for managing message router to other plugins..
        /// </summary>
        private IMessageRouterManager MessageRouterManager;

        /// <summary>
        /// Represents object for UI data store.
        /// </summary>
        private IUIDataAccess DataAccess;

        /// <summary>
        /// instance for OsRecoveryProcessor
        /// </summary>
        private IOsRecoveryProcessor OsRecoveryProcessor;

        /// <summary>
        /// instance for OsRecoveryEventProcessor
        /// </summary>
        private IOsRecoveryEventProcessor OsRecoveryEventProcessor;

        /// <summary>
        /// Constructor for OsRecoveryInstallProcessor
        /// </summary>
        public OsRecoveryInstallProcessor(IPluginResolver pluginResolver, IDriverProcessor driverProcessor, IOsRecoveryProcessor osRecoveryProcessor, IMessageTracker messageTracker,
            IMessageRouterManager messageRouterManager, IUIDataAccess dataAccess, IOsRecoveryEventProcessor osRecoveryEventProcessor)
        {
            // Only stores the injected services; plugins such as the data store, driver manager,
            // notification manager and scheduler are resolved through PluginResolver on each call
            // instead of being kept here.
            PluginResolver = pluginResolver;
            DriverProcessor = driverProcessor;
            MessageTracker = messageTracker;
            MessageRouterManager = messageRouterManager;
            DataAccess = dataAccess;
            OsRecoveryProcessor = osRecoveryProcessor;
            OsRecoveryEventProcessor = osRecoveryEventProcessor;
        }

        /// <summary>
        /// handling driver response event
        /// </summary>
        public void OnDriverResponseReceived(object sender, MessageResponse response)
        {
            // A response without request details cannot be routed, so it is reported to the UI as
            // an Unhandled failure, which also flushes the whole recovery state.
            if (response == null || response.RequestDetails == null || response.RequestDetails.Count == 0)
            {
                InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, "OsRecovery driver response is null or RequestId is null or empty, hence dropping the command");
                return;
            }
            // Valid responses are handed to the message router together with the jobs currently in
            // progress, which were added through HandlerUtilities.AddJobDetails.
            MessageRouterManager.ProcessInternalResponse(response, HandlerUtilities.GetJobDetailsInProgress());
        }

        /// <summary>
        /// Starts the pre-setup step on the external OS recovery plugin, passing the user's consent
        /// flag; the reply is expected through OsRecoveryEventProcessor.OnResponseReceived, and a
        /// missing reply becomes an Unhandled failure when the tracker timer expires.
        /// </summary>
        public void OsRecoveryPreSetup(bool isUserConsent)
        {
            try
            {

                IOsRecovery plugin = PluginResolver.GetExternalPlugin(UIPlugin.UIAgent, typeof(IOsRecovery), EServiceType.PluginUpdate) as IOsRecovery;
                // Removing the handler before adding it keeps exactly one subscription when
                // pre-setup is requested more than once; removing a handler that is not subscribed
                // does nothing.
                plugin.OnResponseReceived -= OsRecoveryEventProcessor.OnResponseReceived;
                plugin.OnResponseReceived += OsRecoveryEventProcessor.OnResponseReceived;

                string requestId = Guid.NewGuid().ToString();
                // The request ID is put in the in-progress job list under OsRecoveryPreSetup
                // before the request goes out, so it is already there when the reply arrives.
                HandlerUtilities.AddJobDetails(requestId, EApiMessageId.OsRecoveryPreSetup);
                //start timer for 10mins, to recieve pre setup response
                MessageTracker.Register(EMessageTrackerkey.OsRecoveryPreSetup, OsRecoveryPresetupTimeoutResponse, 600);


                plugin.PreSetupAsync(requestId, isUserConsent);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurred while processing OsRecoveryPreSetup request " + ex.Message);
                // Any failure in this block, including a plugin that does not resolve to
                // IOsRecovery, is reported like a timeout: Unhandled status to the UI plus a full
                // flush, which also unregisters the timer registered above.
                OsRecoveryPresetupTimeoutResponse();
            }
        }

        /// <summary>
        /// processing Start OsRecovery Scan command
        /// </summary>
        public void StartOsRecoveryScan()
        {
            // Size and version are cleared so progress messages sent during the scan carry no
            // values from an earlier run; ProcessScanResponse fills them in once the recovery
            // package is found.
            OsRecoveryUtilities.OSRecoveryFileSize = "";
            OsRecoveryUtilities.OSRecoveryFileVersion = "";
            Logger.Info("Started OsRecovery Scan");
            OsRecoveryUtilities.IsOSRecoveryViewProgress = true;

            try
            {
                ICentralDataStore dataStorePlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // The app state is marked busy and owned by OS recovery only in the
                // RecoveryWithSoftware launch context; FlushOsRecoveryDetails removes this
                // OsRecovery state again.
                if (OsRecoveryUtilities.OSRecoveryScanContext == ELaunchContext.RecoveryWithSoftware)
                {
                    dataStorePlugin.SaveCurrentAppStateAsync(new StateInfo() { IsUIBusy = true, IsServiceBusy= true, CurrentOwner = EScanSource.OSRecovery, OperationType = EOperationType.OsRecovery });
                }

                //start timer for 10mins, to recieve start scan response
                MessageTracker.Register(EMessageTrackerkey.OsRecoveryScanStart, OsRecoveryTimeoutResponse, 600);

                IDriverManager driverManagerPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager;
                // Removing then adding keeps a single OnDriverResponseReceived handler on the
                // driver manager across repeated scans.
                driverManagerPlugin.DriverProgressChangedEvent -= OnDriverResponseReceived;
                driverManagerPlugin.DriverProgressChangedEvent += OnDriverResponseReceived;

                RequestDetails requestDetails = new RequestDetails()
                {
                    RequestId = Guid.NewGuid().ToString(),
                    ScanSource = EScanSource.OSRecovery,
                    LaunchContext = OsRecoveryUtilities.OSRecoveryScanContext
                };
                // Registered as a ScanDrivers job; ProcessScanResponse removes it when the final
                // scan response arrives.
                HandlerUtilities.AddJobDetails(requestDetails.RequestId, EApiMessageId.ScanDrivers);

                DriverProcessor.TriggerScan(requestDetails, dataStorePlugin, driverManagerPlugin, true);

                INotificationManager notificationManagerPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
                // Any pending OsRecoveryInstall notification is removed once the scan has been
                // triggered.
                notificationManagerPlugin.DeleteNotificationAsync(ENotificationName.OsRecoveryInstall);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in start osRecovery scan : " + ex.Message + " ");
                // A failure anywhere in this block ends the attempt as Unhandled; if the
                // scan-start timer was already registered, the flush inside
                // InstallStatusMessageToUI unregisters it.
                InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, "Error occurred while processing StartOsRecoveryScan");
            }
        }

        /// <summary>
        /// push message to UI about OsRecovery Status
        /// </summary>
        public void InstallStatusMessageToUI(EOsRecoveryInstallError eOsRecoveryInstallError, string? error = null)
        {
            // Flushing comes first, so stage, file size, version and the progress counter are back
            // at their reset values and all timers are unregistered before the message below is
            // built; this happens even when no UI is connected.
            FlushOsRecoveryDetails();
            Logger.Info($"InstallStatusMessageToUI- {eOsRecoveryInstallError}");
            if (eOsRecoveryInstallError == EOsRecoveryInstallError.Unhandled)
            {
                Logger.Error("InstallStatusMessageToUI Error Details - " + error);
            }
            INotificationManager notificationManagerPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;
            notificationManagerPlugin.DeleteNotificationAsync(ENotificationName.OsRecoverySuccess);
            ICentralDataStore centralDatsstorePlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;

            // Blocks on the async connection check; when no UI is connected nothing is sent and
            // only the flush, logging and notification removal above take effect.
            if (centralDatsstorePlugin.IsUIConnectedAsync().ConfigureAwait(false).GetAwaiter().GetResult())
            {

                // Logs are uploaded only for Internet, Partition, Unhandled and None; Cancel,
                // Reboot, PartitionUnSupported and NoDriverAvailable send the status without an
                // upload.
                List<EOsRecoveryInstallError> failureErrors = new List<EOsRecoveryInstallError>() {
                EOsRecoveryInstallError.Internet,
                EOsRecoveryInstallError.Partition,
                EOsRecoveryInstallError.Unhandled,
                EOsRecoveryInstallError.None
            };
                if (failureErrors.Contains(eOsRecoveryInstallError))
                {
                    UiPluginHelper.UploadLogsOnFailure(PluginResolver, EDebugLogType.OS_Revover);
                }

                // default status, as failed and no downlaod status failure
                BaseModel response = OsRecoveryUtilities.FormBasicOsRecoveryInitResponse(UIPluginCommandTable.OsRecoveryInstallStatus.Command);

                // A cancel is sent under the OsRecoveryCancel command; every other error uses
                // OsRecoveryInstallStatus.
                if (eOsRecoveryInstallError == EOsRecoveryInstallError.Cancel)
                {
                    response = OsRecoveryUtilities.FormBasicOsRecoveryInitResponse(UIPluginCommandTable.OsRecoveryCancel.Command);
                }

                Driver driverDetails = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize,
                                     OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Failed);

                Tuple<string, string, bool, bool, string, string, string> headerDetails = OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Failed];

                // Defaults describe a completed, failed operation with the Failed header and a
                // Failed driver entry; the switch overrides them only for some errors, so
                // Unhandled, None and NoDriverAvailable keep them unchanged.
                response.MessageHeader.Status = false;
                response.MessageHeader.Message[EOsRecoveryMessage.OperationCompleted.ToString()] = true;
                response.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Failed";
                response.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Failed";
                switch (eOsRecoveryInstallError)
                {
                    // No internet sets Status to true and InternetStatus to false, while the
                    // operation is still marked completed and failed with the Failed header.
                    case EOsRecoveryInstallError.Internet:
                        response.MessageHeader.Status = true;
                        response.MessageHeader.Message[EOsRecoveryMessage.InternetStatus.ToString()] = false;
                        break;
                    case EOsRecoveryInstallError.Partition:
                    case EOsRecoveryInstallError.PartitionUnSupported:
                        headerDetails = OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.PartitionFailed];
                        break;
                    case EOsRecoveryInstallError.Reboot:
                        driverDetails = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize,
                            OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Reboot);
                        headerDetails = OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Reboot];
                        break;
                    case EOsRecoveryInstallError.Cancel:
                        // Cancel leaves the stage at Failed instead of the Start value set by the
                        // flush, and reports the operation as not completed.
                        OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Failed;
                        response.MessageHeader.Message[EOsRecoveryMessage.OperationCompleted.ToString()] = false;
                        driverDetails = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize,
                                                  OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Cancelled);
                        headerDetails = OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Cancelled];
                        break;
                }

                // Driver and header details are attached after the switch so the values it chose
                // are the ones sent.
                response.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = driverDetails;
                response.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(headerDetails);

                MessageRouterManager.SendMessageToExternalClient(response);
            }
        }

        /// <summary>
        /// flush all the os recovery details
        /// </summary>
        public void FlushOsRecoveryDetails()
        {
            // Resets the static state read by the message builders; InstallProgressCount goes back
            // to 4 so the install-stage percentage division in ProcessInstallResponseInformation
            // starts again from its first divisor.
            OsRecoveryUtilities.IsOSRecoveryViewProgress = false;
            OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Start;
            OsRecoveryUtilities.OSRecoveryFileSize = "";
            OsRecoveryUtilities.OSRecoveryFileVersion = "";
            OsRecoveryUtilities.InstallProgressCount = 4;
            HandlerUtilities.RemoveJobDetailsOnCompletion(null, HandlerUtilities.GetMessageIdFromJobDetailsInProgress("osrecovery"));
            ICentralDataStore dataStorePlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The null check lets the flush still unregister the timers when the data store plugin
            // cannot be resolved; all three OS recovery app states are removed, whichever one was
            // saved.
            if (dataStorePlugin != null)
            {
                dataStorePlugin.RemoveCurrentAppStateAsync(EOperationType.OsRecovery, EScanSource.OSRecovery);
                dataStorePlugin.RemoveCurrentAppStateAsync(EOperationType.OsRecoveryPresetup, EScanSource.OSRecovery);
                dataStorePlugin.RemoveCurrentAppStateAsync(EOperationType.OsRecoverySchedule, EScanSource.OSRecovery);

            }
            //unregister timer 
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryStartJob);
            // Timers are unregistered whichever stage was reached, so the flush can be called from
            // any point and leaves no OS recovery timer running.
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryPreSetup);
            MessageTracker.UnRegister(EMessageTrackerkey.OsRecoveryScanStart);
        }

        /// <summary>
        /// process scan response driver upadte progress response
        /// </summary>
        public void ProcessScanResponse(DriverUpdateProgressResponse scanResponse)
        {
            bool isOsRecoveryToolAvailable = false;
            // A final cancelled response ends the flow as Cancel before anything else is sent or
            // removed.
            if (scanResponse.IsFinalResponse && scanResponse.IsCancelled)
            {
                Logger.Info("OsRecovery scan canceled");
                InstallStatusMessageToUI(EOsRecoveryInstallError.Cancel);
                return;
            }
            ICentralDataStore centralDatsstorePlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // Progress is pushed to the UI only while it is connected, but the final-response
            // handling below runs either way.
            if (centralDatsstorePlugin.IsUIConnectedAsync().ConfigureAwait(false).GetAwaiter().GetResult())
            {
                BaseModel baseModel = FormScanResponseToUI(scanResponse);
                if (scanResponse.IsFinalResponse)
                {
                    // On the final scan response the bar is forced to 100 with step "2"; download
                    // and install later report steps "3" and "4", and "4" is passed as the last
                    // argument in every progress call.
                    baseModel.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = OsRecoveryUtilities.FormProgressDetails(Convert.ToInt64(100), 100, "100", "Pending", (2).ToString(), (4).ToString());
                }
                MessageRouterManager.SendMessageToExternalClient(baseModel);
            }


            // Intermediate responses only update the UI; job removal and the install decision wait
            // for the final response.
            if (!scanResponse.IsFinalResponse)
            {
                return;
            }

            HandlerUtilities.RemoveJobDetailsOnCompletion(null, EApiMessageId.ScanDrivers);
            if (scanResponse.DriverDetails.Count > 0)
            {
                // Only an entry whose PluginId matches OSRecoveryPluginID, ignoring case, counts;
                // other drivers in the result are ignored, and if several match the first is used.
                DriverScanDetails pluginDetails = scanResponse.DriverDetails.FirstOrDefault(x => x.PluginId.Equals(OsRecoveryUtilities.OSRecoveryPluginID, StringComparison.InvariantCultureIgnoreCase));
                if (pluginDetails != null)
                {
                    UiPluginHelper.CheckAndPushNotification(PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager, centralDatsstorePlugin, ENotificationName.OsRecoverySuccess);
                    isOsRecoveryToolAvailable = true;
                    Logger.Info("Updates found for osRecovery during scan");
                    // Size and catalog version are stored in the static fields so later download
                    // and install messages report them, until a flush clears them.
                    OsRecoveryUtilities.OSRecoveryFileSize = pluginDetails.DriverSize;
                    OsRecoveryUtilities.OSRecoveryFileVersion = pluginDetails.CatalogVersion;

                    //Trigger      download ...
                    DriverInstallRequestParams paramters = new DriverInstallRequestParams()
                    {
                        DriverInstallData = OsRecoveryUtilities.OSRecoveryPluginID,
                        RequestDetails = new RequestDetails()
                        {
                            RequestId = Guid.NewGuid().ToString(),
                            ScanSource = EScanSource.OSRecovery,
                            LaunchContext = OsRecoveryUtilities.OSRecoveryScanContext
                        }
                    };

                    // The install gets its own request ID, recorded as an InstallDriver job, with
                    // the same scan source and launch context as the scan.
                    HandlerUtilities.AddJobDetails(paramters.RequestDetails.RequestId, EApiMessageId.InstallDriver);
                    DriverProcessor.DownloadInstall(paramters, centralDatsstorePlugin, PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager);
                }
            }
            // An empty driver list and a list without the recovery plugin both end here: the UI
            // gets the default failed status, and the setup status setting records
            // DriverNotAvailableFailure.
            if (!isOsRecoveryToolAvailable)
            {
                Logger.Info("Os recovery tool update not found");
                InstallStatusMessageToUI(EOsRecoveryInstallError.NoDriverAvailable);
                DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.DriverNotAvailableFailure.ToString());
            }
        }

        /// <summary>
        /// handling driver process response and sending response to UI
        /// </summary>
        public void ProcessInstallResponse(DriverUpdateProgressResponse installResponse)
        {
            // A final cancelled response ends the flow as Cancel before progress is examined.
            if (installResponse.IsFinalResponse && installResponse.IsCancelled)
            {
                InstallStatusMessageToUI(EOsRecoveryInstallError.Cancel);
                return;
            }

            // An install response with no file progress entries does nothing here; only the first
            // entry is read, as the install was requested for the single recovery plugin ID.
            if (installResponse.DriverInstallInfo.AllDriversProgress.Count > 0)
            {
                //progress of drivers installations and downloads
                FileProgress progress = installResponse.DriverInstallInfo.AllDriversProgress[0];

                //progress has error, hence push to UI
                if (progress.Status.ToString().ToLower().Contains("error", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Any status whose name contains "error", ignoring case, ends the whole flow
                    // as Unhandled, with a flush and a log upload.
                    InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, "Error occurred while processing driver progress");
                    return;
                }
                ICentralDataStore centralDatsstorePlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // step stays null for the final message; ProcessInstallResponseInformation
                // receives it by value and sets its own "3" or "4".
                string step = null;

                //installation completed, push message to UI
                if (installResponse.IsFinalResponse)
                {
                    INotificationManager notificationManagerPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager;

                    notificationManagerPlugin.DeleteNotificationAsync(ENotificationName.OsRecoverySuccess);
                    // Stage is set to Completed here, but the flush at the end of this branch puts
                    // it back to Start.
                    OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Completed;
                    if (centralDatsstorePlugin.IsUIConnectedAsync().ConfigureAwait(false).GetAwaiter().GetResult())
                    {
                        BaseModel response = OsRecoveryUtilities.FormBasicOsRecoveryInitResponse(UIPluginCommandTable.OsRecoveryInstallStatus.Command);
                        response.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Completed";
                        response.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Completed";
                        response.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize,
                                                                OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Success);
                        response.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Completed]);
                        response.MessageHeader.Message[EOsRecoveryMessage.OperationCompleted.ToString()] = true;
                        response.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = OsRecoveryUtilities.FormProgressDetails(progress.PercentCompleted,
                                                                100, installResponse.DriverInstallInfo.CurrentItemSize, progress.TotalFileSize.ToString(), step, (4).ToString());

                        MessageRouterManager.SendMessageToExternalClient(response);
                    }
                    else
                    {
                        // Without a connected UI the success is shown as a notification instead of
                        // a message.
                        notificationManagerPlugin.ProcessNotificationAsync(ENotificationName.OsRecoverySuccess);
                    }
                    // These settings are saved whether or not a UI is connected: setup status
                    // InstallationSuccess, the recovery settings cleared with null, and
                    // NeedOsRecoveryInstall set to "false".
                    DataAccess.SaveAppSettingValue(EUiAppsetting.OsRecoverySetUpStatus.ToString(), EOsRecoverySetupReq.InstallationSuccess.ToString());
                    DataAccess.SaveOsRecoverySettings(null);
                    DataAccess.SaveAppSettingValue(EUiAppsetting.NeedOsRecoveryInstall.ToString(), "false");
                    SchdeuleForServiceVersionCheck();
                    // The flush runs last because it clears the file size and version that the
                    // completed message above reads; it also removes the job and unregisters the
                    // timers.
                    FlushOsRecoveryDetails();
                    return;
                }

                ProcessInstallResponseInformation(installResponse, centralDatsstorePlugin, progress, step);
            }
        }

        /// <summary>
        /// process installResponse
        /// </summary>
        private void ProcessInstallResponseInformation(DriverUpdateProgressResponse installResponse, ICentralDataStore centralDatsstorePlugin, FileProgress progress, string step)
        {
            //in progress, push message to UI
            BaseModel response = OsRecoveryUtilities.FormBasicOsRecoveryInitResponse(UIPluginCommandTable.OsRecoveryInstallStatus.Command);
            Logger.Info("current step :" + step + " and status : " + installResponse.Stage.ToString());
            response.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Inprogress";
            // Download progress is passed through unchanged; only the install stage scales it.
            int percentage = progress.PercentCompleted;
            if (installResponse.Stage == EDriverProgressStage.Install)
            {
                step = 4.ToString();
                OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Installing;
                // Integer division by a counter that starts at 4 and drops by one per install
                // update down to 1, e.g. 80, 90, 100 percent are shown as 20, 30, 50; a later 100
                // divided by 1 is capped to 90 below, so an install update shows 90 rather than
                // 100.
                percentage = progress.PercentCompleted / OsRecoveryUtilities.InstallProgressCount;

                if (OsRecoveryUtilities.InstallProgressCount != 1)
                {
                    OsRecoveryUtilities.InstallProgressCount--;
                }
                if (percentage == 100)
                {
                    percentage = 90;
                }
                response.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Installing";
                response.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Installing]);
                response.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize,
                                                                OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Installing);
            }
            else
            {
                // Any stage other than Install is reported as downloading, step "3".
                step = 3.ToString();
                OsRecoveryUtilities.OsRecoveryStage = EOsRecoveryStage.Downloading;
                response.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Downloading";
                response.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Downloading]);
                response.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize,
                                                                OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Downloading);

            }
            response.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = OsRecoveryUtilities.FormProgressDetails(percentage,
                                                                100, installResponse.DriverInstallInfo.CurrentItemSize, installResponse.DriverInstallInfo.TotalItemSize, step, (4).ToString());


            // The shared stage is updated even when the UI is disconnected; only sending depends
            // on the connection.
            if (centralDatsstorePlugin.IsUIConnectedAsync().ConfigureAwait(false).GetAwaiter().GetResult())
            {
                MessageRouterManager.SendMessageToExternalClient(response);
            }
        }

        /// <summary>
        /// form UI response for scan response
        /// </summary>
        private static BaseModel FormScanResponseToUI(DriverUpdateProgressResponse scanResponse)
        {
            // Scan progress uses the Downloading driver status and step "2"; the percentage is
            // passed both as a number and, as text, in the third argument.
            BaseModel response = OsRecoveryUtilities.FormBasicOsRecoveryInitResponse(UIPluginCommandTable.OsRecoveryInstallStatus.Command);
            response.MessageHeader.Message[EOsRecoveryMessage.OperationStage.ToString()] = "Scanning";
            response.MessageHeader.Message[EOsRecoveryMessage.OperationStatus.ToString()] = "Inprogress";
            response.MessageHeader.Message[EOsRecoveryMessage.HeaderDetails.ToString()] = OsRecoveryUtilities.FormHeaderDetails(OsRecoveryUtilities.HeaderDetailsList[EOsRecoveryStage.Scanning]);
            response.MessageHeader.Message[EOsRecoveryMessage.Driver.ToString()] = OsRecoveryUtilities.FormDriverDetails(OsRecoveryUtilities.OSRecoveryFileSize,
                                                                OsRecoveryUtilities.OSRecoveryFileVersion, EDriverStatus.Downloading);
            response.MessageHeader.Message[EOsRecoveryMessage.InstallProgress.ToString()] = OsRecoveryUtilities.FormProgressDetails(scanResponse.PercentageCompleted,
                                                                100, scanResponse.PercentageCompleted.ToString(), "Pending", (2).ToString(), (4).ToString());
            return response;
        }

        /// <summary>
        /// on timeout response
        /// </summary>
        private void OsRecoveryTimeoutResponse()
        {
            // Runs when the scan-start timer expires; reporting Unhandled flushes state and
            // unregisters all timers.
            InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, "OsRecovery StartOsRecoveryScan Request timeout occurred");
        }

        /// <summary>
        /// Schedule to validate the service version with UI
        /// only if OS recovery is success
        /// </summary>
        private void SchdeuleForServiceVersionCheck()
        {
            Logger.Error("Schedule For Service Version Check");
            // A 30-minute interval job with no primary trigger condition; its event is handled by
            // OsRecoverySuccessStartJob, registered on the UI agent under the same event name.
            SchedulerConfiguration config = new SchedulerConfiguration()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.NA,
                TimeIntervalInMinutes = 30
            };

            IScheduler schdeulerPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
            schdeulerPlugin.RegisterOrUpdateAsync(config, EScheulerJobEventName.OsRecoverySuccess.ToString(), 0, false);
            UIPlugin.UIAgent.RegisterForEvent(EScheulerJobEventName.OsRecoverySuccess.ToString(), OsRecoverySuccessStartJob);
        }


        /// <summary>
        /// starting validating service version
        /// </summary>
        public void OsRecoverySuccessStartJob(object sender, EventManagerArgs e)
        {
            // The scheduler job is unregistered before re-initialising, so it does not stay
            // scheduled after it first fires.
            IScheduler schdeulerPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IScheduler)) as IScheduler;
            schdeulerPlugin.UnRegisterAsync(EScheulerJobEventName.OsRecoverySuccess.ToString());

            // Re-initialisation requests the OS recovery settings status again.
            OsRecoveryProcessor.InitializeOsRecovery(EApiMessageId.GetOsRecoverySettingsStatus);
        }

        /// <summary>
        /// On timeout response for preSetup response
        /// </summary>
        private void OsRecoveryPresetupTimeoutResponse()
        {
            // Runs when the pre-setup timer expires and from the catch in OsRecoveryPreSetup.
            InstallStatusMessageToUI(EOsRecoveryInstallError.Unhandled, "OsRecovery setup TimeoutResponse timeout occurred");
        }
    }
}
