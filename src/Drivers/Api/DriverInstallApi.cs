/*
 * Turns driver download and install progress messages into UI responses and, when installation
 * ends, sends a restore-point telemetry command through the IoT plugin. Invoke handles each routed
 * message under a lock shared by all instances. It drops unmapped requests, appends
 * already-installed drivers from the central data store to a final response, and then either
 * builds an error response or derives the header stage. ConstructHeaderDetails runs four stage
 * setters in a fixed order, and each can overwrite the CurrentStage an earlier one set. On the
 * final response, queued requests are cleared and SendTelemetryToDTC reports the newest restore
 * point with each driver's install status.
 */
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.Iot;
using Torritix.DordeTor.Client.DriverProcessor;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.MessageRouter;
using Torritix.DordeTor.Client.MessageRouter.Handler;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using FileProgress = Torritix.DordeTor.Client.DomainModel.DriverUpdate.FileProgress;
using ProgressResponse = Torritix.DordeTor.Client.DomainModel.DriverUpdate.DriverUpdateProgressResponse;
using DriverInstallDetails = Torritix.DordeTor.Client.DomainModel.DriverUpdate.DriverInstallDetails;
using IotSRPoint = Torritix.DordeTor.Client.DomainModel.Iot.SystemRestorePoint;

namespace Torritix.DordeTor.Client.Plugin.UICore.Drivers.Api
{
    /// <summary>
    /// Event Handler for Driver Installation.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class DriverInstallApi : BaseHandler
    {
        #region Private Fields
        private readonly ILogger Logger = LogManager.GetLogger(typeof(DriverInstallApi));
        private readonly IDriverEventProcessor DriverEventProcessor;
        private readonly IDriverHelper DriverHelper;
        private readonly IPluginResolver PluginResolver;
        private readonly IDriverProcessor DriverProcessor;
        /// <summary>
        /// Static, so the lock in Invoke serializes message handling across every DriverInstallApi
        /// instance, not only this one.
        /// </summary>
        private static readonly object syncObject = new object();
        /// <summary>
        /// These strings are the keys of the details dictionary built in SendTelemetryToDTC, which
        /// is what the IoT plugin sends.
        /// </summary>
        private const string TestResultString = "TestResult";
        private const string ApplicableDriversString = "ApplicableDrvs";
        private const string RestorePointString = "RestorePoint";
        /// <summary>
        /// Sent unchanged as the ErrorCode of the telemetry CommandResult, even though the result
        /// reports TestResult.Pass.
        /// </summary>
        private const string ErrorCodeString = "0000";
        #endregion
        #region Constructor
        /// <summary>
        /// constructor for the DriverInstallApi class
        /// </summary>
        /// <param name="messageRouterManager"></param>
        /// <param name="driverEventProcessor"></param>
        public DriverInstallApi(IMessageRouterManager messageRouterManager, IDriverEventProcessor driverEventProcessor, IDriverHelper driverHelper, IPluginResolver pluginResolver, IDriverProcessor driverProcessor) : base(messageRouterManager)
        {
            // Only the message router manager goes to BaseHandler; the other dependencies are kept
            // here for stage decisions, data store lookups and telemetry.
            DriverEventProcessor = driverEventProcessor;
            DriverHelper = driverHelper;
            PluginResolver = pluginResolver;
            DriverProcessor = driverProcessor;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Invokes the methods to format and send progress response to the UI
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(MessageResponse message)
        {
            // Everything below, including the blocking data store and telemetry calls, runs while
            // the lock is held, so a concurrent Invoke waits until this message is fully sent.
            lock (syncObject)
            {
                try
                {
                    Logger.Debug("Got response from driverUpdate for Driver installation.");
                    // The first request detail decides the message type; when its id maps to None,
                    // the message is dropped before any UI response is built.
                    if (HandlerUtilities.GetApiMessageIdFromRequestId(message.RequestDetails.FirstOrDefault()?.RequestId) == EApiMessageId.None)
                    {
                        Logger.Info("Duplicate came skipping");
                        return;
                    }

                    // A ResponseData of any other type throws InvalidCastException here; the outer
                    // catch logs it and nothing is sent to the UI.
                    ProgressResponse response = (ProgressResponse)message.ResponseData;
                    BaseModel uiResponse = UiPluginHelper.FormBaseModelReponseToUI(UIAgentCommandMapping.DriversInstallationHandler);

                    // If the Install all button has been clicked once and then the UI is
                    // closed and opened again then we wont have the already installed drivers 
                    // in our AllDriversProgressList, So After  the final response is got
                    // for the install all clicked one another method is used to get the 
                    //already installed drivers from DataStore
                    if (response.IsFinalResponse && DriverProcessor.DriverInstallList.Count != 0)
                        response.DriverInstallInfo.AllDriversProgress.AddRange(GetAlreadyInstalledFileProgress());
                    // The UI receives the same list object that ConstructHeaderDetails later
                    // counts, so entries added from the data store count as installed drivers in
                    // the header stage.
                    uiResponse.MessageHeader.Message[EDriversDownload.AllFilesProgress.ToString()] = response.DriverInstallInfo.AllDriversProgress;
                    uiResponse.MessageHeader.Message[EDriversDownload.IsDownloadCompleted.ToString()] = response.IsFinalResponse;
                    if (message.ErrorDetails != null)
                    {
                        // On the error path the exception response replaces uiResponse, and no
                        // HeaderDetails are added, so the stage logic below is not run.
                        uiResponse = DriverHelper.ConstructInstallExceptionResponse(uiResponse, message.ErrorDetails);
                        uiResponse.MessageHeader.Status = false;
                        MessageRouter.SendMessageToExternalClient(uiResponse);
                    }
                    else
                    {
                        // ConstructHeaderDetails mutates DriverInstallInfo in place and returns
                        // the same response; its CurrentStage is what the UI shows as the header.
                        response = ConstructHeaderDetails(response);

                        uiResponse.MessageHeader.Message[EDriversDownload.HeaderDetails.ToString()] = response.DriverInstallInfo;
                    }

                    Logger.Info(JsonSerializer.Serialize(uiResponse));
                    // The serialized response is logged before sending, so the log shows exactly
                    // what the UI received.
                    MessageRouter.SendMessageToExternalClient(uiResponse);

                    // Sends the Telemetry message to the DTC After the Driver installation
                    if (response.IsFinalResponse)
                    {
                        // Clears the queued invocation requests present in the DriverEventProcessor
                        DriverEventProcessor.ClearAllData(message, EApiMessageId.DriverUpdateXmlFetch);

                        // Runs for every final response, including cancelled or failed runs; the
                        // method itself returns early when no restore point exists.
                        SendTelemetryToDTC();
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is logged and the exception is swallowed, so a
                    // failure leaves the UI without a response for this message.
                    Logger.Error("Error occured in the invoke while loading install " + ex.Message);
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Method to construct ProgressResponseDetails :
        ///     --- Header Details 
        ///     --- Details of the driver that are being downloaded and installed.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private ProgressResponse ConstructHeaderDetails(ProgressResponse downloadProgress)
        {
            Logger.Debug("Constructing HeaderDetails");
            try
            {
                // The counts are taken once, before any stage setter runs. RestartRequired drivers
                // count as installed, so three drivers with two successes and one restart give
                // installed 3, restart 1, errors 0.
                int driversTotalCount = downloadProgress.DriverInstallInfo.AllDriversProgress.Count;
                int installedDriverCount = downloadProgress.DriverInstallInfo.AllDriversProgress.Count(x => x.Status == EDriverInstallationStatus.RestartRequired || x.Status == EDriverInstallationStatus.InstallationCompletedSuccessfully);
                int restartDriverCount = downloadProgress.DriverInstallInfo.AllDriversProgress.Count(x => x.Status == EDriverInstallationStatus.RestartRequired);
                int errorCount = downloadProgress.DriverInstallInfo.AllDriversProgress.Count(x => x.Status == EDriverInstallationStatus.ErrorDriverInstallation);
                if (downloadProgress.IsFinalResponse)
                {
                    // Sets a first stage for the final response; the setters below may replace it.
                    HandleFinalResponse(downloadProgress, restartDriverCount, errorCount);
                }

                // Cancellation is taken from either the response flag or the helper's flag.
                // HandleFinalResponse checks only the response flag.
                bool IsCancelAllClicked = downloadProgress.IsCancelled || DriverHelper.IsCancelledClicked;
                // Order matters because each setter can overwrite CurrentStage;
                // ConstructDriverSubHeaderDetails runs last, so its result wins for the final
                // response when one of its branches matches.
                downloadProgress = ConstructDriverHeader2details(downloadProgress, IsCancelAllClicked);
                downloadProgress = ConstructDriverHeader1details(driversTotalCount, IsCancelAllClicked, downloadProgress);
                downloadProgress = ConstructDriverSubHeaderDetails(downloadProgress, IsCancelAllClicked, driversTotalCount, restartDriverCount, errorCount, installedDriverCount);
            }
            catch (Exception ex)
            {
                // If an exception occurs midway, the response is still returned with whatever
                // stage was set before the failure.
                Logger.Error("Error occured in constructing header details: " + ex.Message);
            }
            return downloadProgress;
        }

        /// <summary>
        /// This Method is for sending the correct telemetry to the DTC
        /// </summary>
        /// <param name="downloadProgress"></param>
        /// <param name="restartRequiredDriverCount"></param>
        /// <param name="errorCount"></param>
        private static void HandleFinalResponse(ProgressResponse downloadProgress, int restartRequiredDriverCount, int errorCount)
        {
            // Sets the telemetry status as "Cancellation of Applying driver updates"
            if (downloadProgress.IsCancelled)
            {
                // Cancellation takes precedence over errors and restarts in this first pass.
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.DriverInstallationCancelled;
            }
            else if (errorCount > 0)
            {
                // With any error the stage is first set to InstallationCompletedSuccessfully. When
                // no driver installed, ConstructDriverSubHeaderDetails later replaces it with
                // FailedToInstallSelUpdates.
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.InstallationCompletedSuccessfully;
            }
            else if (restartRequiredDriverCount > 0)
            {
                // Reached only when not cancelled and no driver failed.
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.RestartRequired;
            }
        }

        private ProgressResponse ConstructDriverHeader2details(ProgressResponse downloadProgress, bool IsCancelAllClicked)
        {
            Logger.Info("Constructing DriverHeader2 details");
            // Maps the progress stage to a header stage only when cancel is not set; any other
            // stage leaves CurrentStage as it was.
            if (!IsCancelAllClicked && downloadProgress.Stage == EDriverProgressStage.GetInstallingXml)
            {
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.StartingDriverInstallation;
            }
            else if (!IsCancelAllClicked && downloadProgress.Stage == EDriverProgressStage.Installing)
            {
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.InstallingUpdates;
            }
            else if (!IsCancelAllClicked && downloadProgress.Stage == EDriverProgressStage.Downloading)
            {
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.DownloadingUpdates;
            }
            return downloadProgress;
        }

        private ProgressResponse ConstructDriverHeader1details(int driversTotalCount, bool IsCancelAllClicked, ProgressResponse downloadProgress)
        {
            Logger.Debug("Constructing DriverHeader1 details");
            bool progressIsInProgress = !downloadProgress.IsFinalResponse;
            // Counted from the list as it stands here, including entries added from the data store
            // on the final response.
            int cancelledDriverCount = downloadProgress.DriverInstallInfo.AllDriversProgress.Count(x => x.Status == EDriverInstallationStatus.DriverInstallationCancelled);

            // While progress is still running after cancel, the header shows
            // ApplyingDriverUpdates, which overrides the stage set from Stage (that mapping is
            // skipped on cancel anyway).
            if (progressIsInProgress && IsCancelAllClicked)
            {
                // Telemetry message for starting application of driver updates
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.ApplyingDriverUpdates;
            }
            else if (!progressIsInProgress && IsCancelAllClicked && cancelledDriverCount > 0 && cancelledDriverCount == driversTotalCount)
            {
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.DriverInstallationCancelled;
            }

            return downloadProgress;
        }

        private ProgressResponse ConstructDriverSubHeaderDetails(ProgressResponse downloadProgress, bool IsCancelAllClicked, int driversTotalCount, int restartRequiredDriverCount, int errorCount, int installedCount)
        {
            Logger.Debug("Constructing  Driver SubHeader Details");
            bool progressIsInProgress = !downloadProgress.IsFinalResponse;
            // A restart stage applies only to a clean final run: no errors and no cancel. For
            // example, 3 drivers with 2 successes and 1 restart give RestartRequired.
            if (!progressIsInProgress && errorCount == 0 && !IsCancelAllClicked && restartRequiredDriverCount > 0)
            {
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.RestartRequired;
            }
            else if (!progressIsInProgress && driversTotalCount == installedCount)
            {
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.InstallationCompletedSuccessfully;
            }
            else if (!progressIsInProgress && installedCount == 0 && errorCount > 0)
            {
                downloadProgress.DriverInstallInfo.CurrentStage = EDriverInstallationStatus.FailedToInstallSelUpdates;
            }

            return downloadProgress;
        }

        /// <summary>
        /// This Method is called when the UI is relaunched after clicking the install all once
        /// </summary>
        /// <returns></returns>
        private List<FileProgress> GetAlreadyInstalledFileProgress()
        {
            // Always returns a list, possibly empty, so the caller's AddRange needs no null check.
            List<FileProgress> progress = new List<FileProgress>();
            try
            {
                // Blocks on the async data store call. A failed lookup throws into the catch
                // below, which returns an empty list.
                List<DriverInstallDetails> driverInstallDetails = ((PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)
                     .GetDriverInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult());

                // The output follows the order of DriverInstallList, not the order of the stored
                // records.
                foreach (var item in DriverProcessor.DriverInstallList)
                {
                    // The last successful record per driver wins. If a driver has no successful
                    // record, no entry is added for it.
                    DriverInstallDetails installDetails = driverInstallDetails.LastOrDefault(x => x.InstallationStatus == EDriverInstallationStatus.InstallationCompletedSuccessfully && x.DriverScanDetails.DriverId == item.DriverID);
                    if (installDetails == null)
                        continue;

                    // A null DriverSize converts to 0, so such a driver reports 0 MB.
                    // Example: 5,242,880 bytes gives 5 MB.
                    double totalfileSize = Convert.ToDouble(installDetails.DriverScanDetails?.DriverSize, CultureInfo.InvariantCulture);

                    // A completed install is reported as a full download: DownloadedMB holds the
                    // same rounded size as TotalFileSize as text, and PercentCompleted is 100.
                    FileProgress fileProgress = new FileProgress
                    {
                        DownloadedMB = Convert.ToSingle(Math.Round(totalfileSize / 1024 / 1024, digits: 2)).ToString(),
                        TotalFileSize = Convert.ToSingle(Math.Round(totalfileSize / 1024 / 1024, digits: 2)),
                        DriverId = installDetails.DriverScanDetails?.DriverId,
                        DriverTitle = installDetails.DriverScanDetails?.DriverTitle,
                        FileName = installDetails.DriverScanDetails?.FileName,
                        FileUniqueId = installDetails.DriverScanDetails?.FileUniqueId,
                        PercentCompleted = 100,
                        ResultCode = installDetails.InstallationErrorCode.ToString(),
                        Status = installDetails.InstallationStatus
                    };
                    progress.Add(fileProgress);
                }
            }
            catch (Exception)
            {
                // Clears the previously added drivers to the response when the exception occurs when updating all the drivers
                // In that way we can send all the drivers in one sequence(drivers which are updated are present in Install list drivers
                // fetched from DB will be in different sequence(The sequence will be like first the drivers in install list then the drivers)
                Logger.Error("Error occured in the already installed file progress.");
                // Any failure discards entries already built, so the caller gets either all
                // installed drivers or none.
                progress.Clear();
            }
            return progress;
        }

        private void SendTelemetryToDTC()
        {
            try
            {
                // Blocks on the async restore point query; an exception anywhere in this method is
                // logged and swallowed.
                var restorePoints = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IDriverManager)) as IDriverManager).GetFilteredRestorePointDetailsAsync().GetAsyncResult(false);
                if (restorePoints is null || restorePoints.Count == 0)
                {
                    Logger.Info("Restore point not available. No telemetry message sent to the DTC");
                    return;
                }

                Logger.Info("Sending telemetry message to the D2C...");
                IIotPlugin iotPlugin = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IIotPlugin)) as IIotPlugin;
                var customCatalogDetails = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetCustomCatalogDetailsAsync().GetAsyncResult(false);
                // The newest restore point by ModifiedTime is reported; only its driver list and
                // sequence number go into the message.
                var latestRestorePoint = restorePoints.OrderByDescending(x => x.RestorePointInfo.ModifiedTime).First();
                Dictionary<string, object> details = new Dictionary<string, object>
                {
                    [TestResultString] = TestResult.Pass,
                    [ApplicableDriversString] = GetInstalledDriverDetailsForTelemetry(latestRestorePoint.RestorePointDriverDetails),
                };
                // ModifiedTime is sent as a Unix timestamp together with the sequence number,
                // wrapped in a one-item list.
                var iotRestorePoint = new IotSRPoint
                {
                    seqNo = latestRestorePoint.RestorePointInfo.SequenceNumber,
                    crtTime = latestRestorePoint.RestorePointInfo.ModifiedTime.ToUnixTimeStamp()
                };
                details[RestorePointString] = new List<IotSRPoint>() { iotRestorePoint };
                // A null catalog or a DCRMEnabled that is not true selects RestorePointTelemetry;
                // only an explicit true selects the unified command.
                CommandResult commandResult = new CommandResult
                {
                    Cmd = customCatalogDetails?.DCRMEnabled == true ? RemoteScanCommand.RestorePointUnifiedTelemetry : RemoteScanCommand.RestorePointTelemetry,
                    Details = details,
                    ErrorCode = ErrorCodeString,
                    src = RemoteActionTriggerdSource.ApplyDriverUpdates
                };
                // Blocks until the IoT plugin finishes sending, while the Invoke lock is still
                // held.
                iotPlugin.SendSystemRestoreD2CAsync(commandResult).GetAsyncResult(false);
                Logger.Info("Telemetry message sent to the D2C");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception at SendTelemetryToDTC : " + ex.Message);
            }
        }

        private List<DriverInstallationStatus> GetInstalledDriverDetailsForTelemetry(List<Torritix.DordeTor.Client.DomainModel.DriverUpdate.DriverDetails> driverDetails)
        {
            List<DriverInstallationStatus> installedDrivers = new List<DriverInstallationStatus>();

            // A null or empty driver list gives an empty ApplicableDrvs entry instead of throwing.
            if (driverDetails == null || driverDetails.Count == 0)
            {
                return installedDrivers;
            }
            // The Select runs when AddRange enumerates it, and each driver triggers its own data
            // store query. Only RestartRequired maps to InstalledSkippedReboot; a null status, an
            // error or any other status maps to Installed.
            var installationStatus = driverDetails.Select(details => new DriverInstallationStatus
            {
                Id = details.DriverId,
                Sts = GetInstallationStatus(details.DriverId).Equals(EDriverInstallationStatus.RestartRequired) ? IotDriverInstallationStatus.InstalledSkippedReboot : IotDriverInstallationStatus.Installed
            });
            installedDrivers.AddRange(installationStatus);
            return installedDrivers;
        }

        private EDriverInstallationStatus? GetInstallationStatus(string driverId)
        {
            // A blank id returns ErrorDriverInstallation without querying the store; the caller
            // then reports that driver as Installed.
            if (string.IsNullOrWhiteSpace(driverId))
            {
                return EDriverInstallationStatus.ErrorDriverInstallation;
            }
            var driverInstallDetails = ((PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore)
                     .GetDriverInstallDetailsAsync().GetAsyncResult(false));
            // Takes the first record whose DriverId matches through EqualsIgnoreCase, whatever its
            // status. Records with no scan details are skipped, and a null list or no match gives
            // null.
            return driverInstallDetails?.Where(x => x.DriverScanDetails?.DriverId.EqualsIgnoreCase(driverId) ?? false).FirstOrDefault()?.InstallationStatus;
        }
        #endregion
    }
}
