/*
 * Builds the history entries the UI shows for file cleanup, performance tuning, network
 * optimization, antivirus, driver scans and installs, data migration, BSoD alerts, support cases,
 * hardware tests and notifications. Each method reads stored records, keeps those inside a date
 * window or the last run batch, and maps them to flat result objects with uppercase status and
 * trigger text. The public methods resolve the central data store, policy manager or notification
 * manager from the plugin resolver on every call and block on the asynchronous reads. Shared
 * private helpers turn stored scan sources and statuses into display strings. Most public methods
 * catch and log exceptions and hand back an empty or partly filled list instead of throwing.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.History
{
    using Torritix.DordeTor.Client.AgentContracts;
    using Torritix.DordeTor.Client.DomainModel;
    using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
    using Torritix.DordeTor.Client.DomainModel.Legacy.Hnrs;
    using Torritix.DordeTor.Client.DomainModel.Legacy.Hnrs.Alerts;
    using Torritix.DordeTor.Client.DomainModel.Notification;
    using Torritix.DordeTor.Client.Logger;
    using Torritix.DordeTor.Client.MessageRouter;
    using Torritix.DordeTor.Client.ServiceRegistry;
    using Torritix.DordeTor.Client.Utilities;
    using Torritix.DordeTor.Client.WebServiceLayer;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Management;
    using System.Runtime.Versioning;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Service to expose helper methods for retrieving history details
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class HistoryDetailsHelper : IHistoryDetailsHelper
    {
        /// <summary>
        /// Looked up on every call to get the data store, policy manager or notification manager;
        /// nothing resolved is cached, so each public method uses whatever the resolver returns at
        /// that moment.
        /// </summary>
        private readonly IPluginResolver PluginResolver;

        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(HistoryDetailsHelper));

        /// <summary>
        /// Creates the history details helper
        /// </summary>
        /// <param name="pluginResolver">plugin resolver</param>
        public HistoryDetailsHelper(IPluginResolver pluginResolver)
        {
            this.PluginResolver = pluginResolver;
        }

        /// <summary>
        /// Gets clean files history details
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns></returns>
        public List<ScanResult> GetCleanFilesHistory(DateTime startDate, DateTime endDate)
        {
            // Created before the try so that an empty list comes back if the read fails;
            // GetCleanFileResult appends into this same instance, so records added before a
            // failure are still returned.
            List<ScanResult> softwareScanDetails = new List<ScanResult>();
            // The as-cast yields null when the resolved plugin is not an ICentralDataStore; the
            // read below then throws inside the try and is logged.
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            try
            {
                // ModifiedTime is stored as a Unix timestamp and converted for each comparison;
                // both bounds are inclusive. The filter is deferred, so it reruns every time the
                // helper enumerates data, including its per-record search for rows with ScanType
                // Fix.
                var data = centralDataStore.GetCleanFilesAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
                softwareScanDetails = GetCleanFileResult(softwareScanDetails, centralDataStore, data);

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the GetCleanFilesHistory : " + ex.Message);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Gets the clean file details of last run scan
        /// </summary>
        /// <returns>Clean file details</returns>

        public List<ScanResult> GetLastCleanFilesDetails()
        {
            List<ScanResult> softwareScanDetails = new List<ScanResult>();
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The last run's batch id is read before the try, so a failure resolving the store or
            // reading this setting reaches the caller instead of being logged.
            string runScanId = centralDataStore.GetAppSettingsValueAsync(EAppSetting.RUNSCANID).ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                // Convert.ToInt64 runs once per record: a null setting converts to 0 and matches
                // batch 0, while non-numeric text throws FormatException when the helper
                // enumerates, which the catch below logs.
                var data = centralDataStore.GetCleanFilesAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.BatchId == Convert.ToInt64(runScanId));
                softwareScanDetails = GetCleanFileResult(softwareScanDetails, centralDataStore, data);

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the GetCleanFilesHistory : " + ex.Message);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Get system optimization/tune performance details from the db between specified time period
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns>list of Scan Results</returns>
        public List<ScanResult> GetTunePerformanceHistory(DateTime startDate, DateTime endDate)
        {
            List<ScanResult> softwareScanDetails = [];
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            try
            {
                // Same inclusive Unix-timestamp window as the clean-files history; the tune helper
                // appends into softwareScanDetails, so partial results survive a failure.
                var data = centralDataStore.GetTunePerformanceAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
                softwareScanDetails = GetTunePerformanceResult(softwareScanDetails, centralDataStore, data);
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the GetTunePerformanceHistory : " + ex.Message);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Get System Optimization/Tune Performance details of last run
        /// </summary>
        /// <returns>List of Scan Result</returns>
        public List<ScanResult> GetLastTunePerformanceDetails()
        {
            List<ScanResult> softwareScanDetails = new List<ScanResult>();
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // Shares the last-run batch read and its Convert.ToInt64 rules with
            // GetLastCleanFilesDetails, including the read sitting outside the try.
            string runScanId = centralDataStore.GetAppSettingsValueAsync(EAppSetting.RUNSCANID).ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                var data = centralDataStore.GetTunePerformanceAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.BatchId == Convert.ToInt64(runScanId));
                softwareScanDetails = GetTunePerformanceResult(softwareScanDetails, centralDataStore, data);
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the GetTunePerformanceHistory : " + ex.Message);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Get the driver Update details from the database
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<DnDHistory> GetDNDInstallationDetails(DateTime startDate, DateTime endDate)
        {
            List<DnDHistory> softwareScanDetails = new();
            ICentralDataStore centralDataStore = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            // The policy manager is needed only for the restore-point feature flag read inside the
            // try.
            IPolicyManager policyManager = this.PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(IPolicyManager)) as IPolicyManager;
            try
            {
                // All driver scan records are loaded unfiltered; they are joined to install
                // records by RecordID further down.
                var driverDetails = centralDataStore.GetDriverScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // Here ModifiedTime is already a DateTime and is compared inclusively without Unix
                // conversion; SKIPPED installs are dropped before grouping, so they never show in
                // any entry or in its summary status.
                var installDetails = centralDataStore.GetDriverInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ModifiedTime >= startDate && x.ModifiedTime <= endDate && x.InstallationStatus != EDriverInstallationStatus.SKIPPED).ToList();
                // Read once per call; when the feature is on, every entry reports RestoreId 0 and
                // no valid restore point.
                bool hideRestorePoint = policyManager.GetFeatureStateAsync(EFeatureName.HIDE_RESTORE_POINT, ELaunchContext.UTILITY).ConfigureAwait(false).GetAwaiter().GetResult();
                if (installDetails != null)
                {
                    // One history entry per distinct combination of time, restore point sequence
                    // number, session and restore point IsUsed flag; a null RestorePoint gives
                    // nulls in both of its key parts, so such records group by time and session
                    // alone.
                    softwareScanDetails = installDetails.GroupBy(g => new { g.ModifiedTime, g.RestorePoint?.SequenceNumber, g.SessionId, g.RestorePoint?.IsUsed }).Select(group =>
                    {
                        // Triggered comes from the first install record with the same
                        // ModifiedTime, not necessarily one in this group. IsValidRestorePoint
                        // needs any install record in the whole window to be
                        // RESTORE_POINT_CREATED, plus a sequence number above 0, IsUsed not true
                        // and the hide flag off; e.g. sequence 3 with IsUsed null passes if some
                        // record created a restore point. DriversDetails takes every install
                        // record at this ModifiedTime, so groups sharing a time but differing in
                        // session list the same drivers.
                        DnDHistory dnd = new DnDHistory
                        {
                            ScanName = "DRIVERANDDOWNLOADINSTALL",
                            Type = "INSTALL",
                            Triggered = this.GetScanSource(installDetails.FirstOrDefault(installtype => installtype.ModifiedTime == group.Key.ModifiedTime).InstallType, installDetails.FirstOrDefault(installtype => installtype.ModifiedTime == group.Key.ModifiedTime).LaunchContext),
                            Time = group.Key.ModifiedTime,
                            RestoreId = hideRestorePoint ? 0 : group.Key.SequenceNumber.GetValueOrDefault(),
                            IsValidRestorePoint = installDetails.Any(key => key.InstallationStatus == EDriverInstallationStatus.RESTORE_POINT_CREATED) && (group.Key.SequenceNumber > 0) && !(group.Key.IsUsed == true) && !hideRestorePoint ? true : false,
                            DriversDetails = installDetails.Where(w => w.ModifiedTime == group.Key.ModifiedTime).SelectMany(s =>
                            { 
                                // Matches the install record's linked scan RecordID; each match
                                // becomes one driver row whose Status is this install record's
                                // status uppercased, which GetDNDInstallationStatus later
                                // inspects.
                                var driverScanDetails = driverDetails.Where(l => l.RecordID == s.DriverScanDetails.RecordID);
                                if (driverScanDetails is null)
                                {
                                    return null;
                                }else
                                {
                                    // DriverId here is the scan record's RecordID, whereas
                                    // GetAvailableDrivers fills it with the parent scan ID.
                                    return driverScanDetails.Select(d =>
                                    new AvailableDrivers
                                    {
                                        DriverId = d.RecordID,
                                        DriverName = d.DriverTitle,
                                        Version = d.DriverTorritixVersion,
                                        Size = Convert.ToDouble(d.DriverSize),
                                        ImportanceLevel = !string.IsNullOrEmpty(d.DriverImportanceLevel) ? d.DriverImportanceLevel.ToUpper() : string.Empty,
                                        Status = s.InstallationStatus.ToString().ToUpper()
                                    }
                                );
                                }
                            }).ToList(),
                        };
                        return dnd;
                    }).ToList();
                }
                // Runs after grouping, also on an empty list; each entry's summary comes from its
                // driver rows, e.g. rows UPDATED and DOWNLOAD_DONE give FAILED.
                softwareScanDetails.ForEach(x => x.FinalResult = GetDNDInstallationStatus(x.DriversDetails).ToUpper());
            }
            catch (Exception ex)
            {
                this.Logger.Error("An exception occured during Reading the GetDNDInstallationDetails : " + ex.Message);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Get Commercial driver details from the database
        /// </summary>
        /// <param name="driversDetails"></param>
        /// <returns></returns>
        public List<DriverScanDetails> CommercialDriverList(List<DriverScanDetails> driversDetails)
        {
            try
            {
                // Keeps non-null entries whose lowercased DriverTypeName, passed to EqualsAny with
                // the four lowercased enum names BIOS, Firmware, Application and Driver, is
                // accepted. A null DriverTypeName throws here, and the catch then returns an empty
                // list rather than a partial one.
                return driversDetails.Where(x => x != null && x.DriverTypeName.ToLower().EqualsAny(new[] {EBradburyDriverTypeNames.BIOS.ToString().ToLower(), EBradburyDriverTypeNames.Firmware.ToString().ToLower(), EBradburyDriverTypeNames.Application.ToString().ToLower(), EBradburyDriverTypeNames.Driver.ToString().ToLower() })).ToList();
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured in CommercialDriverDetails : " + ex.Message);
            }
            // Reached only when the filter threw.
            return new List<DriverScanDetails>();
        }

        /// <summary>
        /// Get data migration history from the database between specified time period
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns>list of Scan Results</returns>
        
        public List<MigrationResult> GetDataMigrationHistory(DateTime startDate, DateTime endDate)
        {
            List<MigrationResult> migrationResults = new List<MigrationResult>();
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            try
            {
                // Keeps only migrations that both start and end inside the window and whose status
                // name equals completed, completed_with_error or cancelled ignoring case; other
                // states never reach the history.
                foreach (var data in centralDataStore.GetCdmDataMigrationsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.StartDate >= startDate && x.EndDate <= endDate && (x.MigrationStatus.ToString().Equals(ECdmReqMsg.completed.ToString(), StringComparison.CurrentCultureIgnoreCase) || (x.MigrationStatus.ToString().Equals(ECdmReqMsg.completed_with_error.ToString(), StringComparison.CurrentCultureIgnoreCase)) || (x.MigrationStatus.ToString().Equals(ECdmReqMsg.cancelled.ToString(), StringComparison.CurrentCultureIgnoreCase)))))
                {
                    // Both lookups reload their whole tables on every iteration and compare
                    // DataMigrationId as a string with the migration's Id; FirstOrDefault keeps
                    // the first match if several exist.
                    var dataMigrationSetting = centralDataStore.GetDataMigrationSettingsAsync().ConfigureAwait(false).GetAwaiter().GetResult().FirstOrDefault(x => x.DataMigrationId.ToString() == data.Id);
                    var dataMigrationCommonFile = centralDataStore.GetDataMigrationCommonFilesAsync().ConfigureAwait(false).GetAwaiter().GetResult().FirstOrDefault(x => x.DataMigrationId.ToString() == data.Id);

                    // Contains is case-sensitive, so only status text with a capitalized Complete
                    // collapses to COMPLETE; other text is just uppercased, e.g.
                    // completed_with_error becomes COMPLETED_WITH_ERROR.
                    var migrationStatus = data.MigrationStatus.ToString().Contains("Complete") ? "COMPLETE" : data.MigrationStatus.ToString().ToUpper();
                    // Only the hours, minutes and seconds components are formatted below, so whole
                    // days are dropped: 90000 seconds is one day and one hour and shows as
                    // 01:00:00.
                    var timeElapsed = TimeSpan.FromSeconds(data.TimeElapsedInSeconds);

                    // A migration without both a settings row and a common-files row is left out
                    // of the history entirely.
                    if (dataMigrationSetting != null && dataMigrationCommonFile != null)
                    {
                        // FilesNotCopied adds skipped settings to skipped files, e.g. 2 and 5 give
                        // 7; both byte counts go through Convert.ToInt64 before becoming strings.
                        MigrationResult result = new MigrationResult
                        {
                            MigrationId = data.Id,
                            ScanName = "MIGRATIONASSISTANT",
                            Triggered = "MIGRATION",
                            FinalResult = !string.IsNullOrEmpty(data.MigrationStatus.ToString()) ? migrationStatus : string.Empty,
                            Time = data.StartDate,
                            FilesCopied = dataMigrationCommonFile.SuccessFileCount,
                            SettingsCopied = dataMigrationSetting.SuccessSettingsCount,
                            DataTransferred = Convert.ToInt64(dataMigrationCommonFile.DataTransferredInBytes).ToString(),
                            TimeElapsed = $"{timeElapsed.Hours:D2}:{timeElapsed.Minutes:D2}:{timeElapsed.Seconds:D2}",
                            FilesBackedup = dataMigrationCommonFile.FileBackedUpOrReplacedCount,
                            FilesNotCopied = Convert.ToInt64(dataMigrationSetting.SkippedSettingsCount) + Convert.ToInt64(dataMigrationCommonFile.SkippedFileCount),
                            AlreadyExistingDataInBytes = Convert.ToInt64(dataMigrationCommonFile.AlreadyExistingDataInBytes).ToString()
                        };
                        migrationResults.Add(result);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during fetching Migration history details : " + ex.Message);
            }
            return migrationResults;
        }

        /// <summary>
        /// Gets the BSoD alert details from db between specified time period
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns>list of Scan Results</returns>
        public List<BsodAlertDetails> GetBSoDDetailsHistory(DateTime startDate, DateTime endDate)
        {
            try
            {
                // Resolves the store inline and filters on BsodTimeStamp inclusively; the
                // projection below is deferred but materialized by ToList inside the try, so
                // mapping errors are logged too.
                var alerts = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetBsodAlertDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.BsodTimeStamp >= startDate && x.BsodTimeStamp <= endDate);
                // Each alert becomes an entry with fixed ScanName, FinalResult ERROR and Type
                // SCAN, copying the bug check code, its four parameters and the device, driver and
                // report fields unchanged.
                return alerts.Select(alert => new BsodAlertDetails
                {
                    ScanName = "BSOD",
                    FinalResult = "ERROR",
                    Type = "SCAN",
                    Time = alert.BsodTimeStamp,
                    BugCheckCode = alert.BugCheckCode,
                    Parameter1 = alert.Parameter1,
                    Parameter2 = alert.Parameter2,
                    Parameter3 = alert.Parameter3,
                    Parameter4 = alert.Parameter4,
                    DeviceName = alert.DeviceName,
                    DriverVersion = alert.DriverVersion,
                    DriverPath = alert.DriverPath,
                    ReportId = alert.ReportId,
                }).ToList();

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured While Reading the BSoD details : " + ex.Message);
            }
            // Reached only after an exception; success returns from inside the try.
            return new List<BsodAlertDetails>();

        }

        /// <summary>
        /// Gets the support request details from db between specified time period
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns>list of Scan Results</returns>

        public List<CaseDetails> GetCaseDetailsHistory(DateTime startDate, DateTime endDate)
        {
            try
            {   
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // LastUpdatedOn and CreatedOn are strings holding Unix timestamps parsed with
                // long.Parse; a non-numeric value throws FormatException and the whole call
                // returns an empty list. Cases in the inclusive window on LastUpdatedOn are
                // ordered by creation time. The query is deferred, so each Any, Count and Select
                // below reparses and resorts the fetched list.
                var cases = centralDataStore.GetCaseDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => long.Parse(x.LastUpdatedOn).ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && long.Parse(x.LastUpdatedOn).ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate).OrderBy(s => long.Parse(s.CreatedOn).ConvertToSystemDateTimeFromUnixTimeStamp());
                // All alerts are loaded once and searched per case to set IsFRUMail.
                var alertDetails = centralDataStore.GetAlertDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var casLists = new List<CaseDetails>();
                if (cases != null && cases.Any())
                {
                    // Title has every match of ApplicationConstants.RegexPattern removed.
                    // IsFRUMail is true only for a non-empty case id starting with SR, ignoring
                    // case, that has at least one alert with the same CaseId whose service type
                    // and recommended service type are both DELIVERY. CreatedOn uses the current
                    // culture's AM/PM designator.
                    casLists.AddRange(cases.Select(cas => new CaseDetails
                    {
                        CaseId = cas.CaseId,
                        Time = long.Parse(cas.LastUpdatedOn).ConvertToSystemDateTimeFromUnixTimeStamp(),
                        FinalResult = cas.Status.ToUpper(),
                        Title = string.IsNullOrEmpty(cas.Title) ? string.Empty : Regex.Replace(cas.Title, ApplicationConstants.RegexPattern, ""),
                        ScanName = "SUPPORTREQUEST",
                        Type = "SCAN",
                        IsFRUMail = !string.IsNullOrEmpty(cas.CaseId) && alertDetails.Where(alert => alert.CaseId == cas.CaseId && cas.CaseId.StartsWith("SR", StringComparison.CurrentCultureIgnoreCase)).Select(a => a.AlertRecommendations.ServiceType == EAlertServiceType.DELIVERY && a.AlertRecommendations.RecommendedServiceType == EAlertServiceType.DELIVERY).Any(isDelivery => isDelivery),
                        CreatedOn = long.Parse(cas.CreatedOn).ConvertToSystemDateTimeFromUnixTimeStamp().ToString("MM/dd/yyyy h:mm:ss tt")
                    }));
                }
                Logger.Debug(
                    $"GetCaseDetailsHistory has {(cases.Any() ? cases.Count() : 0)} cases, {(alertDetails.Any() ? alertDetails.Count() : 0)} alerts and returning {casLists.Count} case details");
                return casLists.ToList();
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured in GetCaseDetailsHistory : " + ex.Message);
            }
            return new List<CaseDetails>();
        }

        /// <summary>
        /// Gets hardware test history from db between specified time period
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns>list of hardware test details</returns>
        public List<HardwareTestHistory> GetHardwareTestHistoryDetails(DateTime startDate, DateTime endDate)
        {
            // No try block here: date filtering is done by the store call, and any exception
            // reaches the caller.
            return (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore).GetHardwareTestHistoryDetailsAsync(startDate, endDate).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets add on notification (takeover) history from db between specified time period
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns>list of Taken over notifications</returns>


        public List<TakeOverNotifications> GetAddOnNotificationDetails(DateTime startDate, DateTime endDate)
        {
            List<DomainModel.TakeOverNotifications> addOnNotifications = new List<DomainModel.TakeOverNotifications>();
            try
            {
                // Notification history comes from the notification manager, not the central data
                // store, with the window passed to that call.
                List<HistoryInfo> historyInfos = (PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(INotificationManager)) as INotificationManager).GetHistoryInfosAsync(startDate, endDate).ConfigureAwait(false).GetAwaiter().GetResult();
                // A null or empty result leaves the empty list in place.
                if (historyInfos != null && historyInfos.Count > 0)
                {
                    // Title is converted with ToString, and Status and UpdateDate become the
                    // result and the entry time.
                    addOnNotifications = historyInfos.Select(takeoverNotification => new DomainModel.TakeOverNotifications
                    {
                        ScanName = "NOTIFICATION",
                        Type = "SCAN",
                        Title = takeoverNotification.Title.ToString(),
                        FinalResult = takeoverNotification.Status,
                        Time = takeoverNotification.UpdateDate,
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("An exception occured during the getting PCDR Notification Data From Db : " + ex.Message);
            }
            return addOnNotifications;
        }

        /// <summary>
        /// Get the Driver Update details from the database
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<DnDHistory> GetDNDScanDetails(DateTime startDate, DateTime endDate)
        {
            List<DnDHistory> softwareScanDetails = new List<DnDHistory>();
            try
            {
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // Scans are filtered by their Unix ModifiedTime, inclusive at both ends.
                var scanDetail = centralDataStore.GetDriverDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
                // Driver rows flagged IsBSodCausing are excluded, so they count neither toward
                // UpdatesAvailable nor in any driver list.
                var driverDetails = centralDataStore.GetDriverScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ToList().Where(x => x.IsBSodCausing == false).ToList();
                if (scanDetail != null)
                {
                    softwareScanDetails = GetAvailableDrivers(scanDetail, driverDetails);
                }

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the GetDNDScanDetails : " + ex.Message);
            }
            return softwareScanDetails;

        }

        /// <summary>
        /// Gets antivirus scan history details
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns></returns>

        public List<ScanResult> GetAntiVirusScanHistory(DateTime startDate, DateTime endDate)
        {
            // Logs the requested window to help match entries against the dates the UI asked for.
            Logger.Debug($"STARTDATE : {startDate} - ENDDATE : {endDate}");
            List<ScanResult> softwareScanDetails = new List<ScanResult>();
            try
            {
                ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
                // Same inclusive window; ToList materializes the store result, but the filter
                // stays deferred and is re-enumerated by the helper per record.
                var data = centralDataStore.GetAntiVirusScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ToList().Where(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
                softwareScanDetails = GetAntiVirusScanResult(softwareScanDetails, centralDataStore, data);

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the GetAntiVirusHistory : " + ex.Message);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Gets optimize network history
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <returns></returns>
        public List<ScanResult> GetOptimizeNetworkHistory(DateTime startDate, DateTime endDate)
        {
            // Resolved once and shared by both helpers below.
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            List<ScanResult> optimizeNetworkScanDetails = new List<ScanResult>();
            // No try here: each helper catches and logs its own failures and returns what it
            // built, and standard optimization records are placed before DIY ones in the combined
            // list.
            List<ScanResult> optimizeNetworkDetailsHistory = GetOptimizeNetworkDetailsHistory(startDate, endDate, centralDataStore);
            if (optimizeNetworkDetailsHistory != null && optimizeNetworkDetailsHistory.Count > 0)
            {
                optimizeNetworkScanDetails.AddRange(optimizeNetworkDetailsHistory.ToList());
            }
            List<ScanResult> DIYOptimizeNetworkDetailsHistory = GetDIYOptimizeNetworkHistory(startDate, endDate, centralDataStore);
            if (DIYOptimizeNetworkDetailsHistory != null && DIYOptimizeNetworkDetailsHistory.Count > 0)
            {
                optimizeNetworkScanDetails.AddRange(DIYOptimizeNetworkDetailsHistory.ToList());
            }
            return optimizeNetworkScanDetails;
        }

        /// <summary>
        /// Gets the antivirus details of last run scan
        /// </summary>
        /// <returns>Antivirus details</returns>

        public List<ScanResult> GetLastAntiVirusScanDetails()
        {
            // Same last-run flow as the other GetLast methods; the batch id read sits outside the
            // try.
            List<ScanResult> softwareScanDetails = new List<ScanResult>();
            ICentralDataStore centralDataStore = PluginResolver.GetInternalPlugin(UIPlugin.UIAgent, typeof(ICentralDataStore)) as ICentralDataStore;
            string runScanId = centralDataStore.GetAppSettingsValueAsync(EAppSetting.RUNSCANID).ConfigureAwait(false).GetAwaiter().GetResult();
            try
            {
                var data = centralDataStore.GetAntiVirusScanDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().ToList().Where(x => x.BatchId == Convert.ToInt64(runScanId));
                softwareScanDetails = GetAntiVirusScanResult(softwareScanDetails, centralDataStore, data);

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the GetAntiVirusHistory : " + ex.Message);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Maps optimize network scan details to ScanResult class
        /// </summary>
        /// <param name="centralDataStore">centralDataStore</param>
        /// <returns>optimize network scan details</returns>
        private List<ScanResult> GetOptimizeNetworkDetailsHistory(DateTime startDate, DateTime endDate, ICentralDataStore centralDataStore)
        {
            List<ScanResult> optimizeNetworkScanDetails = new List<ScanResult>();
            try
            {
                // The filtered sequence is deferred and is enumerated again inside the loop for
                // each record.
                var networkDetails = centralDataStore.GetOptimizeNetworkAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);

                foreach (var data in networkDetails)
                {
                    // Non-empty only if some record in the window with this Id has ScanType Fix;
                    // it decides whether per-item counts are attached.
                    var networkFixes = networkDetails.Where(x => x.Id == data.Id && x.ScanType == "Fix").ToList();
                    // Fetched for every record, even when the result is discarded because no Fix
                    // row exists or the scan was cancelled.
                    List<OptimizeNetworkDetails> optimizenetworkdetails = centralDataStore.GetOptimizeNetworkFixDetailsAsync(data.Id).ConfigureAwait(false).GetAwaiter().GetResult();
                    // A record with empty DIY counts as a regular scan: Type SCAN, trigger from
                    // its parsed ScanSource and status through GetSREScanFinalResult. Otherwise
                    // DIY becomes the Type, the trigger is MANUAL and the status is only
                    // uppercased. ScanIdAndCountList has one entry per distinct ID and
                    // OptimizationsDone pair, e.g. (5,2), (5,2), (7,1) give Id 5 Count 2 and Id 7
                    // Count 1; it stays null for a status of exactly Cancelled.
                    ScanResult optimizeNetwork = new ScanResult
                    {
                        ScanName = "OPTIMIZENETWORK",
                        Type = string.IsNullOrEmpty(data.DIY) ? "SCAN" : data.DIY,
                        Triggered = string.IsNullOrEmpty(data.DIY) ? GetScanSource(EnumUtility<EScanSource>.Parse(data.ScanSource)) : "MANUAL",
                        FinalResult = string.IsNullOrEmpty(data.DIY) ? GetSREScanFinalResult(data.Status) : data.Status.ToUpper(),
                        Time = (data.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp(),
                        OptimizationsAvailable = data.OptimizationsAvailable,
                        OptimizationsDone = data.OptimizationsDone,
                        ScanIdAndCountList = networkFixes != null && networkFixes.Count > 0 && data.Status != "Cancelled" ? optimizenetworkdetails.GroupBy(x => new { x.ID, x.OptimizationsDone }).Select(group => new ScanIdAndCount { Count = group.Key.OptimizationsDone, Id = group.Key.ID }).ToList() : null
                    };
                    // Records are added one by one, so an exception later in the loop still
                    // returns those already built.
                    optimizeNetworkScanDetails.Add(optimizeNetwork);

                }

            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured during Reading the OptimizeHistory : " + ex.Message);
            }
            return optimizeNetworkScanDetails;
        }

        /// <summary>
        /// Gets optimize network history details
        /// </summary>
        /// <param name="startDate">specified start date</param>
        /// <param name="endDate">specified end date</param>
        /// <param name="centralDataStore">instance of central data store</param>
        /// <returns></returns>
        private List<ScanResult> GetDIYOptimizeNetworkHistory(DateTime startDate, DateTime endDate, ICentralDataStore centralDataStore)
        {
            List<ScanResult> optimizeNetworkScanResult = new List<ScanResult>();
            try
            {
                // Same inclusive Unix-timestamp window as the standard network records.
                var diyOptimizeNetworkDetails = centralDataStore.GetDIYNetworkDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult().Where(x => x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() >= startDate && x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= endDate);
                if (diyOptimizeNetworkDetails != null)
                {
                    // Every DIY record is reported as MANUAL. A non-empty status goes through
                    // GetSREScanFinalResult, and an empty one gives an empty string. FixStatus is
                    // true only for the exact text CompleteWithSuccess, which
                    // GetSREScanFinalResult turns into COMPLETE.
                    optimizeNetworkScanResult = diyOptimizeNetworkDetails.Select(diyDetail => new ScanResult
                    {
                        ScanName = "OPTIMIZENETWORK",
                        Type = string.IsNullOrEmpty(diyDetail.DIYType) ? "SCAN" : diyDetail.DIYType,
                        Triggered = "MANUAL",
                        FinalResult = !string.IsNullOrEmpty(diyDetail.Status) ? GetSREScanFinalResult(diyDetail.Status) : diyDetail.Status.ToUpper(),
                        Time = (diyDetail.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp(),
                        FixStatus = diyDetail.Status == "CompleteWithSuccess" ? true : false
                    }).ToList();
                }
                return optimizeNetworkScanResult;
            }
            catch (Exception ex)
            {
                Logger.Error($"An exception occured While Reading the GetDIYOptimizeNetworkHistory: " + ex.Message);
            }
            return optimizeNetworkScanResult;
        }

        /// <summary>
        /// Fetch the available drivers with details
        /// </summary>
        /// <param name="scanDetails"></param>
        /// <param name="driversDetails"></param>
        /// <returns></returns>
        private List<DnDHistory> GetAvailableDrivers(IEnumerable<DriverScan> scanDetails, List<DriverScanDetails> driversDetails)
        {
            this.Logger.Debug("Getting available drivers for history");

            // For each scan, UpdatesAvailable counts and DriversDetails lists the driver rows
            // whose DriverScan.ID equals the scan's ID, walking the whole driver list twice per
            // scan. DriverId is that scan ID, so every row of one entry carries the same id. The
            // trigger uses the two-argument GetScanSource with the scan's ScanType and launch
            // context.
            return scanDetails.Select(scan => new DnDHistory
            {
                ScanName = "DRIVERANDDOWNLOADSCAN",
                FinalResult = scan.Status.ToString().ToUpper(),
                Type = "SCAN",
                Triggered = GetScanSource(scan.ScanType, scan.LaunchContext),
                Time = scan.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp(),
                UpdatesAvailable = driversDetails.Count(x => x.DriverScan.ID == scan.ID),
                DriversDetails = driversDetails.Where(x => x.DriverScan.ID == scan.ID).Select(availableDrivers => new AvailableDrivers
                {
                    DriverId = availableDrivers.DriverScan.ID,
                    DriverName = availableDrivers.DriverTitle,
                    Version = availableDrivers.DriverTorritixVersion,
                    Size = Convert.ToDouble(availableDrivers.DriverSize),
                    ImportanceLevel = GetImportanceLevel(availableDrivers),
                }).ToList()
            }).ToList();
        }

        /// <summary>
        /// Gets the scan source.
        /// </summary>
        /// <param name="source">The scan source.</param>
        /// <returns></returns>
        private static string GetScanSource(EScanSource source)
        {
            // Used by the clean, tune, antivirus and network mappings, which have no launch
            // context; e.g. SCHEDULER gives SCHEDULED, and any value not listed falls through to
            // its uppercased enum name.
            if (source == EScanSource.USER_INITIATED || source == EScanSource.UPDATE_ON_REBOOT)
            {
                return "MANUAL";
            }
            else if (source == EScanSource.SCHEDULER)
            {
                return "SCHEDULED";
            }
            else if (source == EScanSource.WEB)
            {
                return "WEB";
            }
            else if (source == EScanSource.IOTREMOTESCAN)
            {
                return "IOTREMOTESCAN";
            }

            return source.ToString().ToUpper();
        }

        /// <summary>
        /// Maps any status containing COMPLETE, ignoring case, to COMPLETE and uppercases
        /// everything else; null or empty gives an empty string. E.g. CompleteWithSuccess gives
        /// COMPLETE and Cancelled gives CANCELLED.
        /// </summary>
        private static string GetSREScanFinalResult(string finalStatus)
        {
            const string completionResult = "COMPLETE";
            if (!string.IsNullOrEmpty(finalStatus))
            {
                return finalStatus.Contains(completionResult, StringComparison.CurrentCultureIgnoreCase) ? completionResult : finalStatus.ToUpper();
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets scan source
        /// </summary>
        /// <param name="source">source</param>
        /// <param name="launchContext">launchContext</param>
        /// <returns>scan source</returns>
        private string GetScanSource(EScanSource source, ELaunchContext launchContext)
        {
            Logger.Debug($"Scan source is {source}");
            // The order of checks matters: USER_INITIATED and UPDATE_ON_REBOOT, or IOT launched
            // from UTILITY, are MANUAL whatever the context, and LEARNING under SCHEDULED_ADHOC
            // must be tested before the plain SCHEDULED_ADHOC case or it would read SCHEDULED.
            // E.g. SCHEDULER with UTILITY falls through to SCHEDULER, because here only the launch
            // context marks a scheduled run.
            if ((source == EScanSource.IOT && launchContext == ELaunchContext.UTILITY) || (source == EScanSource.USER_INITIATED || source == EScanSource.UPDATE_ON_REBOOT))
            {
                return "MANUAL";
            }
            else if (source == EScanSource.LEARNING && launchContext == ELaunchContext.SCHEDULED_ADHOC)
            {
                return "REMEDIATION";
            }
            else if (launchContext == ELaunchContext.SCHEDULED_ADHOC)
            {
                return "SCHEDULED";
            }
            else if (source == EScanSource.WEB)
            {
                return "WEB";
            }

            return source.ToString().ToUpper();
        }

        /// <summary>
        /// Get installation status of dnd scan result
        /// </summary>
        /// <param name="driverInstallDetails">driverInstallDetails</param>
        /// <returns>installation status of dnd</returns>
        private static string GetDNDInstallationStatus(IEnumerable<AvailableDrivers> driverInstallDetails)
        {
            // Failure wins over everything: one row in any of these states makes the whole entry
            // FAILED, including rows left at DOWNLOAD_DONE, PREREQUISITE_DONE or a failed restore
            // point. Comparison ignores case, matching the uppercased status strings set by the
            // install history.
            if (driverInstallDetails.Count(x => x.Status.Equals(EDriverInstallationStatus.FAILED.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.FAILED_INSTALLER_CHECKSUMMISMATCH.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.FAILED_PAYLOAD_CORRUPTION.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.FAILED_CONTACT_SUPPORT.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.PREREQUISITE_DONE_WITH_ERROR.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.RESTORE_POINT_CREATE_FAILED.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.PREREQUISITE_DONE.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.DOWNLOAD_DONE.ToString(), StringComparison.InvariantCultureIgnoreCase)) > 0)
            {
                return EDriverInstallationStatus.FAILED.ToString();
            }
            // Checked only when nothing failed: any row still AVAILABLE, POSTPONED or
            // UPDATED_WITH_REBOOT makes the entry AVAILABLE.
            if (driverInstallDetails.Any(x => x.Status.Equals(EDriverInstallationStatus.AVAILABLE.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.POSTPONED.ToString(), StringComparison.InvariantCultureIgnoreCase) || x.Status.Equals(EDriverInstallationStatus.UPDATED_WITH_REBOOT.ToString(), StringComparison.InvariantCultureIgnoreCase)))
            {
                return EDriverInstallationStatus.AVAILABLE.ToString();
            }
            // Reached when no row matched either list, including an empty driver list; e.g. rows
            // UPDATED and RESTORE_POINT_CREATED give UPDATED.
            return EDriverInstallationStatus.UPDATED.ToString();
        }

        /// <summary>
        /// Get the Importance Level
        /// </summary>
        /// <param name="availableDrivers"> available Drivers</param>
        /// <returns>importance level</returns>
        private static string GetImportanceLevel(DriverScanDetails availableDrivers)
        {
            // Null and empty both give an empty string, so driver rows never carry a null
            // importance level.
            if (String.IsNullOrEmpty(availableDrivers.DriverImportanceLevel))
            {
                return string.Empty;
            }
            return availableDrivers.DriverImportanceLevel.ToUpper();
        }

        /// <summary>
        /// Get clean file details
        /// </summary>
        /// <param name="softwareScanDetails">Scan result list containing the scan records</param>
        /// <param name="centralDataStore">Pass the central datastore instance</param>
        /// <param name="cleanData">Pass the cleanup data</param>
        /// <returns>Scan result list with updated records</returns>
        private static List<ScanResult> GetCleanFileResult(List<ScanResult> softwareScanDetails, ICentralDataStore centralDataStore, IEnumerable<CleanFile> cleanData)
        {
            // Appends into the caller's list and returns it, so the caller keeps each added record
            // even if a later iteration throws. cleanData is re-enumerated per record for the Fix
            // check, rerunning any deferred filter.
            foreach (var data in cleanData)
            {
                var cleanFilesFixes = cleanData.Where(x => x.Id == data.Id && x.ScanType == "Fix").ToList();
                // One store call per record; its rows feed both per-item lists below.
                List<CleanFileDetails> cleanFileDetails = centralDataStore.GetCleanFileFixDetailsAsync(data.Id).ConfigureAwait(false).GetAwaiter().GetResult();
                // DeletedFilesList groups the detail rows by ID and SuccessCount,
                // RecoveredStorageInMBList by ID and ReclaimedInMB, each giving one entry per
                // distinct pair; both stay null when no Fix row exists for this Id or the status
                // is exactly Cancelled. A non-empty DIY only changes Type; trigger and result
                // still come from ScanSource and GetSREScanFinalResult.
                ScanResult cleanup = new ScanResult
                {
                    ScanName = "CLEANFILES",
                    Type = string.IsNullOrEmpty(data.DIY) ? "SCAN" : data.DIY,
                    Triggered = GetScanSource(EnumUtility<EScanSource>.Parse(data.ScanSource)),
                    FinalResult = GetSREScanFinalResult(data.Status),
                    Time = (data.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp(),
                    FilesScanned = data.ScannedFiles,
                    DeletedFiles = data.DeletedFiles,
                    PotentialRecoveryInMB = data.PotentialRecoveryInMB,
                    RecoveredStorageInMB = data.RecoveredStorageInMB,
                    DeletedFilesList = cleanFilesFixes != null && cleanFilesFixes.Count > 0 && data.Status != "Cancelled" ? cleanFileDetails.GroupBy(x => new { x.ID,x.SuccessCount}).Select(group => new ScanIdAndCount { Count = group.Key.SuccessCount, Id = group.Key.ID }).ToList() : null,
                    RecoveredStorageInMBList = cleanFilesFixes != null && cleanFilesFixes.Count > 0 && data.Status != "Cancelled" ? cleanFileDetails.GroupBy(x => new { x.ID,x.ReclaimedInMB }).Select(group => new ScanIdAndCount { Count = group.Key.ReclaimedInMB, Id = group.Key.ID }).ToList() : null
                };
                softwareScanDetails.Add(cleanup);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Get System Optimization/ Tune Performance details
        /// </summary>
        /// <param name="softwareScanDetails">Scan result list containing the scan records</param>
        /// <param name="centralDataStore">Pass the central datastore instance</param>
        /// <param name="tunePerformanceData">Pass the System Optimization/ Tune performance details</param>
        /// <returns>Scan result list with updated records</returns>
        private static List<ScanResult> GetTunePerformanceResult(List<ScanResult> softwareScanDetails, ICentralDataStore centralDataStore, IEnumerable<TunePerformance> tunePerformanceData)
        {
            // Same pattern as GetCleanFileResult, with a single list built from distinct ID and
            // OptimizationsDone pairs of the detail rows.
            foreach (var data in tunePerformanceData)
            {
                var tunePerformanceFixes = tunePerformanceData.Where(x => x.Id == data.Id && x.ScanType == "Fix").ToList();
                List<TunePerformanceDetails> tunePerformanceDetails = centralDataStore.GetTunePerformanceFixDetailsAsync(data.Id).ConfigureAwait(false).GetAwaiter().GetResult();
                ScanResult tunePerformance = new ScanResult
                {
                    ScanName = "TUNEPERFORMANCE",
                    Type = string.IsNullOrEmpty(data.DIY) ? "SCAN" : data.DIY,
                    Triggered = GetScanSource(EnumUtility<EScanSource>.Parse(data.ScanSource)),
                    FinalResult = GetSREScanFinalResult(data.Status),
                    Time = (data.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp(),
                    OptimizationsAvailable = data.OptimizationsAvailable,
                    OptimizationsDone = data.OptimizationsDone,
                    ScanIdAndCountList = tunePerformanceFixes != null && tunePerformanceFixes.Count > 0 && data.Status != "Cancelled" ? tunePerformanceDetails.GroupBy(x => new { x.ID, x.OptimizationsDone }).Select(group => new ScanIdAndCount { Count = group.Key.OptimizationsDone, Id = group.Key.ID }).ToList() : null
                };
                softwareScanDetails.Add(tunePerformance);
            }
            return softwareScanDetails;
        }

        /// <summary>
        /// Get antivirus scan details
        /// </summary>
        /// <param name="softwareScanDetails">Scan result list containing the scan records</param>
        /// <param name="centralDataStore">Pass the central datastore instance</param>
        /// <param name="antiVirusData">Pass the antivirus data</param>
        /// <returns>Scan result list with updated records</returns>
        private static List<ScanResult> GetAntiVirusScanResult(List<ScanResult> softwareScanDetails, ICentralDataStore centralDataStore, IEnumerable<AntiVirus> antiVirusData)
        {
            // Same append-and-return pattern as the other result helpers, with one detail fetch
            // per record.
            foreach (var data in antiVirusData)
            {
                var antiVirusFixes = antiVirusData.Where(x => x.Id == data.Id && x.ScanType == "Fix").ToList();
                List<AntiVirusDetails> antiVirusDetails = centralDataStore.GetAntiVirusFixDetailsAsync(data.Id).ConfigureAwait(false).GetAwaiter().GetResult();
                // FixDescription and ScanDescription are built from the same expression: the
                // distinct non-empty Group values of the detail rows joined with commas, e.g.
                // groups A, A, B and a null give A, B. Both are null when no Fix row exists for
                // this Id or the status is exactly Cancelled.
                ScanResult antiVirusResult = new ScanResult
                {
                    ScanName = "SECURITY",
                    Type = string.IsNullOrEmpty(data.DIY) ? "SCAN" : data.DIY,
                    Triggered = GetScanSource(EnumUtility<EScanSource>.Parse(data.ScanSource)),
                    FinalResult = GetSREScanFinalResult(data.Status),
                    Time = (data.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp(),
                    FilesScanned = data.FilesScanned,
                    VirusDetected = data.VirusDetected,
                    VirusDeleted = data.VirusDeleted,
                    SpywareDetected = data.SpywareDetected,
                    SpywareDeleted = data.SpywareDeleted,
                    FixDescription = antiVirusFixes != null && antiVirusFixes.Count > 0 && data.Status != "Cancelled" ? string.Join(", ", antiVirusDetails.GroupBy(x => new { x.Group }).Where(x => !string.IsNullOrEmpty(Convert.ToString(x.Key.Group))).Select(x => x.Key.Group)) : null,
                    ScanDescription = antiVirusFixes != null && antiVirusFixes.Count > 0 && data.Status != "Cancelled" ? string.Join(", ", antiVirusDetails.GroupBy(x => new { x.Group }).Where(x => !string.IsNullOrEmpty(Convert.ToString(x.Key.Group))).Select(x => x.Key.Group)) : null
                };
                softwareScanDetails.Add(antiVirusResult);
            }
            return softwareScanDetails;
        }
    }
}
