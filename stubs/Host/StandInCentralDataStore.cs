// Stand-in for the host's central data store agent: a small in-memory store that keeps what is saved and returns it.
using System.Globalization;
using System.Runtime.InteropServices;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using DriverInstallDetails = Torritix.DordeTor.Client.DomainModel.DriverUpdate.DriverInstallDetails;

namespace Torritix.DordeTor.Client.Host
{
    /// <summary>
    /// Tables the host's other agents (or a test) fill are public; everything starts empty except one plain
    /// device record and one install record describing this machine and this build.
    /// </summary>
    public class StandInCentralDataStore : ICentralDataStore
    {
        private readonly object _sync = new object();
        private readonly Dictionary<EAppSetting, string> _appSettings = new Dictionary<EAppSetting, string>();
        private readonly List<StateInfo> _appStates = new List<StateInfo>();
        private readonly List<AntiVirusPreferences> _antiVirusPreferences = new List<AntiVirusPreferences>();
        private bool _isAlertSkipped;

        public Dictionary<EPreference, string> Preferences { get; } = new Dictionary<EPreference, string>();
        /// <summary>Estimated scan durations by scan ("CleanFiles", "TunePerformance", "OptimizeNetwork", "AntiVirus", "Hardware", "DriverScan").</summary>
        public Dictionary<string, long> EstimatedTimes { get; } = new Dictionary<string, long>();
        public bool IsUIConnected { get; set; }
        public DeviceDetails Device { get; set; }
        public InstallDetails Install { get; set; }
        /// <summary>No proxy configured: an empty record, as the host keeps one.</summary>
        public Proxy Proxy { get; set; } = new Proxy();
        public RegisterResponse Registration { get; set; } = new RegisterResponse();
        public List<CustomerContact> Contacts { get; set; } = new List<CustomerContact>();
        public MyAccountDetails MyAccount { get; set; } = new MyAccountDetails();
        /// <summary>No remote session yet: an empty record, as the host keeps one.</summary>
        public TorritixConnectDetails TorritixConnect { get; set; } = new TorritixConnectDetails();
        public CustomCatalogDetails CustomCatalog { get; set; }
        /// <summary>No warranty until the warranty agent (or a test) stores one: not entitled, an unnamed record.</summary>
        public WarrantyDetails Warranty { get; set; } = new WarrantyDetails { Status = EWarrantyStatus.NoWarranty, DisplayName = string.Empty };
        public List<WarrantyDetails> Warranties { get; set; } = new List<WarrantyDetails>();
        public List<ScheduleScan> ScheduleScans { get; set; } = new List<ScheduleScan>();
        public List<AlertDetails> Alerts { get; } = new List<AlertDetails>();
        public Dictionary<EAlertStatus, List<AlertDetails>> AlertsByStatus { get; } = new Dictionary<EAlertStatus, List<AlertDetails>>();
        public List<BsodAlertDetails> BsodAlerts { get; } = new List<BsodAlertDetails>();
        public List<CaseDetails> Cases { get; } = new List<CaseDetails>();
        public List<HardwareDiagResults> HardwareDiagResults { get; } = new List<HardwareDiagResults>();
        public List<CleanFile> CleanFiles { get; } = new List<CleanFile>();
        public Dictionary<long, List<CleanFileDetails>> CleanFileFixes { get; } = new Dictionary<long, List<CleanFileDetails>>();
        public List<TunePerformance> TunePerformances { get; } = new List<TunePerformance>();
        public Dictionary<long, List<TunePerformanceDetails>> TunePerformanceFixes { get; } = new Dictionary<long, List<TunePerformanceDetails>>();
        public List<OptimizeNetwork> OptimizeNetworks { get; } = new List<OptimizeNetwork>();
        public Dictionary<long, List<OptimizeNetworkDetails>> OptimizeNetworkFixes { get; } = new Dictionary<long, List<OptimizeNetworkDetails>>();
        public List<DIYNetworkDetails> DIYNetworkDetails { get; } = new List<DIYNetworkDetails>();
        public List<AntiVirus> AntiViruses { get; } = new List<AntiVirus>();
        public Dictionary<long, List<AntiVirusDetails>> AntiVirusFixes { get; } = new Dictionary<long, List<AntiVirusDetails>>();
        public List<PupGroup> PupGroups { get; } = new List<PupGroup>();
        public List<DriverScan> DriverScans { get; } = new List<DriverScan>();
        public List<DriverScanDetails> DriverScanDetails { get; } = new List<DriverScanDetails>();
        public List<DriverInstallDetails> DriverInstalls { get; } = new List<DriverInstallDetails>();
        public List<RestorePointDetails> RestorePoints { get; } = new List<RestorePointDetails>();
        public List<CdmDataMigration> DataMigrations { get; } = new List<CdmDataMigration>();
        public List<DataMigrationSettings> DataMigrationSettings { get; } = new List<DataMigrationSettings>();
        public List<DataMigrationCommonFiles> DataMigrationCommonFiles { get; } = new List<DataMigrationCommonFiles>();

        public StandInCentralDataStore()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "DordeTor");
            Device = new DeviceDetails
            {
                Model = Environment.MachineName,
                OperatingSystem = RuntimeInformation.OSDescription,
                OSArchitecture = RuntimeInformation.OSArchitecture.ToString(),
                OSLocale = CultureInfo.CurrentCulture.Name,
                CountryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName,
                Platform = Environment.OSVersion.Platform.ToString(),
            };
            Install = new InstallDetails
            {
                Version = typeof(StandInCentralDataStore).Assembly.GetName().Version?.ToString(),
                Build = "PROD",
                ProjectType = EProjectType.Consumer,
                InstallDir = AppContext.BaseDirectory,
                InstallBinDir = AppContext.BaseDirectory,
                ProgramDataDir = dataDir,
                ProgramDataSREDir = Path.Combine(dataDir, "SRE"),
            };
            // Settings the host's install leaves: no privacy consent given yet, no update downloaded yet.
            _appSettings[EAppSetting.Privacy] = "false";
            _appSettings[EAppSetting.UpdateAvailable] = "false";
        }

        private Task<T> Read<T>(Func<T> read)
        {
            lock (_sync)
            {
                return Task.FromResult(read());
            }
        }

        private static List<T> FixesOf<T>(Dictionary<long, List<T>> fixes, long id)
        {
            return fixes.TryGetValue(id, out var list) ? list.ToList() : new List<T>();
        }

        private static long LastTime(IEnumerable<long> times)
        {
            return times.DefaultIfEmpty(0).Max();
        }

        // App settings, preferences and product state
        public Task<string> GetAppSettingsValueAsync(EAppSetting setting) => Read(() => _appSettings.TryGetValue(setting, out var value) ? value : null);

        public Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value, bool isEncrypted = false) => Read(() => { _appSettings[setting] = value; return true; });

        public Task<bool> DeleteDeploymentDetailsAsync(EAppSetting setting) => Read(() => _appSettings.Remove(setting));

        public Task<string> GetPreferenceValueAsync(EPreference preference) => Read(() => Preferences.TryGetValue(preference, out var value) ? value : null);

        public Task<EProjectType> GetSubClientTypeAsync() => Read(() => Install?.ProjectType ?? EProjectType.Consumer);

        public Task<Proxy> GetProxyAsync() => Read(() => Proxy);

        public Task<bool> SaveProxyAsync(Proxy proxy) => Read(() => { Proxy = proxy; return true; });

        // Device, install, registration and account
        public Task<DeviceDetails> GetDeviceDetailsAsync() => Read(() => Device);

        public Task<bool> SaveDeviceDetailsAsync(DeviceDetails deviceDetails) => Read(() => { Device = deviceDetails; return true; });

        public Task<InstallDetails> GetInstallDetailsAsync() => Read(() => Install);

        /// <summary>Days left to the device's end of life (a Unix time); 0 when it is unknown or past.</summary>
        public Task<int> GetSystemEndOfLifeRemainingDaysAsync() => Read(() => Device?.SystemEndOfLife is long endOfLife
            ? Math.Max(0, (int)(DateTimeOffset.FromUnixTimeSeconds(endOfLife) - DateTimeOffset.UtcNow).TotalDays)
            : 0);

        public Task<RegisterResponse> GetRegistrationDetailsAsync() => Read(() => Registration);

        public Task<List<CustomerContact>> GetContactDetailsAsync() => Read(() => Contacts.ToList());

        public Task<bool> SaveContactDetailsAsync(CustomerContact primaryContact, CustomerContact secondaryContact) =>
            Read(() => { Contacts = new[] { primaryContact, secondaryContact }.Where(c => c != null).ToList(); return true; });

        public Task<MyAccountDetails> GetMyAccountDetailsAsync() => Read(() => MyAccount);

        public Task<MyAccountDetails> GetMyAccountDetailsForRegistrationAsync() => Read(() => MyAccount);

        public Task<TorritixConnectDetails> GetTorritixConnectDetailsAsync() => Read(() => TorritixConnect);

        /// <summary>Updates only the fields given (callers pass one at a time); a connect (status true) is stamped with the time it was saved.</summary>
        public Task<bool> SaveTorritixConnectDetailsAsync(TorritixConnectDetails details) => Read(() =>
        {
            TorritixConnect.TorritixConnectStatus = details.TorritixConnectStatus ?? TorritixConnect.TorritixConnectStatus;
            TorritixConnect.TorritixConnectTimeStamp = details.TorritixConnectStatus == true ? DateTime.Now : TorritixConnect.TorritixConnectTimeStamp;
            TorritixConnect.ToolKitTimeStamp = details.ToolKitTimeStamp != default ? details.ToolKitTimeStamp : TorritixConnect.ToolKitTimeStamp;
            TorritixConnect.Passcode = details.Passcode ?? TorritixConnect.Passcode;
            TorritixConnect.Type = details.Type ?? TorritixConnect.Type;
            return true;
        });

        public Task<CustomCatalogDetails> GetCustomCatalogDetailsAsync() => Read(() => CustomCatalog);

        // Warranty
        public Task<WarrantyDetails> GetWarrantyAsync() => Read(() => Warranty);

        public Task<List<WarrantyDetails>> GetWarrantyListAsync() => Read(() => Warranties.ToList());

        // App state and UI connection
        public Task<List<StateInfo>> GetCurrentAppStateAsync() => Read(() => _appStates.ToList());

        /// <summary>Adds the state, replacing one of the same operation and owner.</summary>
        public Task<bool> SaveCurrentAppStateAsync(StateInfo stateInfo) => Read(() =>
        {
            _appStates.RemoveAll(s => s.OperationType == stateInfo.OperationType && s.CurrentOwner == stateInfo.CurrentOwner);
            _appStates.Add(stateInfo);
            return true;
        });

        /// <summary>Ends the operation's state whoever saved it: IsSystemStateFree saves it as DordeTor, the job ends it under its own source (UI, GUI, ...).</summary>
        public Task<bool> RemoveCurrentAppStateAsync(EOperationType operationType, EScanSource scanSource) =>
            Read(() => _appStates.RemoveAll(s => s.OperationType == operationType) > 0);

        /// <summary>On app close: drops the states the closing source owns with the given service-busy flag.</summary>
        public Task<bool> RemoveCurrentStateOnAppCloseAsync(bool isServiceBusy, EScanSource scanSource) =>
            Read(() => _appStates.RemoveAll(s => s.CurrentOwner == scanSource && s.IsServiceBusy == isServiceBusy) > 0);

        public Task<bool> IsServiceBusyAsync() => Read(() => _appStates.Any(s => s.IsServiceBusy));

        public Task<bool> IsUIBusyAsync() => Read(() => _appStates.Any(s => s.IsUIBusy));

        public Task<bool> IsUIConnectedAsync() => Read(() => IsUIConnected);

        public Task<List<ScheduleScan>> GetScheduleScanDetailsAsync() => Read(() => ScheduleScans.ToList());

        public Task<bool> SaveScheduleScanDetailsAsync(List<ScheduleScan> scheduleScans) => Read(() => { ScheduleScans = scheduleScans.ToList(); return true; });

        // Hardware alerts, cases and diagnostics
        public Task<List<AlertDetails>> GetAlertDetailsAsync() => Read(() => Alerts.ToList());

        /// <summary>The open alerts; none once the user skipped them, unless the skipped ones are asked for.</summary>
        public Task<List<AlertDetails>> GetAlertDetailsToBeProcessedAsync(bool isShowSkip = false) =>
            Read(() => _isAlertSkipped && !isShowSkip ? new List<AlertDetails>() : Alerts.ToList());

        public Task<List<AlertDetails>> GetAllAlertsBasedOnAlertStatusAsync(EAlertStatus alertStatus) =>
            Read(() => AlertsByStatus.TryGetValue(alertStatus, out var alerts) ? alerts.ToList() : new List<AlertDetails>());

        public Task<List<BsodAlertDetails>> GetBsodAlertDetailsAsync() => Read(() => BsodAlerts.ToList());

        /// <summary>OK without alerts, Degraded with any; smart alerts are the client's own, the rest come from the server.</summary>
        public Task<(EHardwareStatus HardwareStatus, bool IsServerAlert, bool IsClientAlert)> GetHardWareStatusAndAlertTypeAsync() => Read(() =>
            (Alerts.Count == 0 ? EHardwareStatus.OK : EHardwareStatus.Degraded,
             Alerts.Any(a => a.EventSource != EEventSource.SmartAlert),
             Alerts.Any(a => a.EventSource == EEventSource.SmartAlert)));

        public Task<bool> IsShowSkipAsync() => Read(() => _isAlertSkipped && Alerts.Count > 0);

        public Task<bool> UpdateUserSkipInAlertsAsync(bool isSkipped) => Read(() => { _isAlertSkipped = isSkipped; return true; });

        /// <summary>Finds the alert; "never remind me" takes it off the open alerts.</summary>
        public Task<bool> UpdatePurchaseDetailsForAlertAsync(string eventId, string trapId, bool isNeverRemindMe) => Read(() =>
        {
            Predicate<AlertDetails> match = a => a.EventId == eventId && a.TrapId.ToString() == trapId;
            bool found = Alerts.Exists(match);
            if (found && isNeverRemindMe)
            {
                Alerts.RemoveAll(match);
            }
            return found;
        });

        public Task<List<CaseDetails>> GetCaseDetailsAsync() => Read(() => Cases.ToList());

        public Task<List<CaseDetails>> GetUniqueCaseDetailsAsync() => Read(() => Cases.GroupBy(c => c.CaseId).Select(g => g.First()).ToList());

        public Task<bool> IsCaseExistAsync() => Read(() => Cases.Any(c => string.IsNullOrEmpty(c.ClosedOn) || c.ClosedOn == "0"));

        /// <summary>A manual case is offered when no case is open.</summary>
        public Task<bool> ShowManualCaseAsync() => Read(() => !Cases.Any(c => string.IsNullOrEmpty(c.ClosedOn) || c.ClosedOn == "0"));

        public Task<List<HardwareDiagResults>> GetHardwareDiagsAsync() => Read(() => HardwareDiagResults.ToList());

        public Task<bool> SaveHwDiagResultAsync(HardwareDiagResults result) => Read(() =>
        {
            result.Id = HardwareDiagResults.Count + 1;
            result.ModifiedTime = result.ModifiedTime == 0 ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : result.ModifiedTime;
            HardwareDiagResults.Add(result);
            return true;
        });

        /// <summary>The hardware tests whose results were saved in the date window, one entry a result.</summary>
        public Task<List<HardwareTestHistory>> GetHardwareTestHistoryDetailsAsync(DateTime startDate, DateTime endDate) => Read(() => HardwareDiagResults
            .Where(r => DateTimeOffset.FromUnixTimeSeconds(r.ModifiedTime).LocalDateTime >= startDate && DateTimeOffset.FromUnixTimeSeconds(r.ModifiedTime).LocalDateTime <= endDate)
            .Select(r => new HardwareTestHistory { ScanName = r.SourceType.ToString(), Type = "SCAN", Triggered = r.ScanSource.ToString(), FinalResult = r.ScriptResult, Time = DateTimeOffset.FromUnixTimeSeconds(r.ModifiedTime).LocalDateTime })
            .ToList());

        public Task<long> GetLastHwScanTimeAsync() => Read(() => LastTime(HardwareDiagResults.Select(r => r.ModifiedTime)));

        public Task<long> GetHardwareScanEstimatedTimeAsync() => Read(() => EstimatedTimes.GetValueOrDefault("Hardware"));

        // Software scans
        public Task<List<CleanFile>> GetCleanFilesAsync() => Read(() => CleanFiles.ToList());

        public Task<List<CleanFileDetails>> GetCleanFileFixDetailsAsync(long id) => Read(() => FixesOf(CleanFileFixes, id));

        public Task<long> GetCleanFilesEstimatedTimeAsync() => Read(() => EstimatedTimes.GetValueOrDefault("CleanFiles"));

        public Task<List<TunePerformance>> GetTunePerformanceAsync() => Read(() => TunePerformances.ToList());

        public Task<List<TunePerformanceDetails>> GetTunePerformanceFixDetailsAsync(long id) => Read(() => FixesOf(TunePerformanceFixes, id));

        public Task<long> GetTunePerformanceEstimatedTimeAsync() => Read(() => EstimatedTimes.GetValueOrDefault("TunePerformance"));

        public Task<List<OptimizeNetwork>> GetOptimizeNetworkAsync() => Read(() => OptimizeNetworks.ToList());

        public Task<List<OptimizeNetworkDetails>> GetOptimizeNetworkFixDetailsAsync(long id) => Read(() => FixesOf(OptimizeNetworkFixes, id));

        public Task<long> GetOptimizeNetworkEstimatedTimeAsync() => Read(() => EstimatedTimes.GetValueOrDefault("OptimizeNetwork"));

        public Task<List<DIYNetworkDetails>> GetDIYNetworkDetailsAsync() => Read(() => DIYNetworkDetails.ToList());

        public Task<List<AntiVirus>> GetAntiVirusScanDetailsAsync() => Read(() => AntiViruses.ToList());

        public Task<AntiVirus> GetAntiVirusLatestScanResultAsync() => Read(() => AntiViruses.OrderBy(a => a.Id).LastOrDefault());

        public Task<List<AntiVirusDetails>> GetAntiVirusFixDetailsAsync(long id) => Read(() => FixesOf(AntiVirusFixes, id));

        public Task<long> GetAntivirusScanEstimatedTimeAsync() => Read(() => EstimatedTimes.GetValueOrDefault("AntiVirus"));

        public Task<List<PupGroup>> GetAntiVirusPupDetailsAsync(bool excludeSafeListed) =>
            Read(() => PupGroups.Where(p => !excludeSafeListed || !IsSafeListed(p.Name)).ToList());

        public Task<List<PupGroup>> GetAntiVirusSafeListedPupDetailsAsync() => Read(() => PupGroups.Where(p => IsSafeListed(p.Name)).ToList());

        public Task<List<string>> GetAntiVirusSafeListedAvGroupsAsync() => Read(() => _antiVirusPreferences.Where(p => p.IsSafe).Select(p => p.AvGroup).ToList());

        private bool IsSafeListed(string avGroup) => _antiVirusPreferences.Any(p => p.IsSafe && p.AvGroup == avGroup);

        /// <summary>Keeps the preferences given for the scan result, one per group.</summary>
        public Task<bool> SaveAntiVirusPreferencesAsync(AntiVirus antiVirus, List<AntiVirusPreferences> preferences) => Read(() =>
        {
            _antiVirusPreferences.RemoveAll(p => preferences.Any(n => n.AvGroup == p.AvGroup));
            _antiVirusPreferences.AddRange(preferences);
            return true;
        });

        public Task<bool> RemoveAntiVirusPreferencesAsync(List<string> avGroups) => Read(() => _antiVirusPreferences.RemoveAll(p => avGroups.Contains(p.AvGroup)) > 0);

        // Drivers
        public Task<List<DriverScan>> GetDriverDetailsAsync() => Read(() => DriverScans.ToList());

        public Task<List<DriverScanDetails>> GetDriverScanDetailsAsync() => Read(() => DriverScanDetails.ToList());

        /// <summary>The drivers the last driver scan found.</summary>
        public Task<List<DriverScanDetails>> GetLastScanDriverDetailsAsync() =>
            Read(() =>
            {
                long lastScan = DriverScans.Select(s => s.ID).DefaultIfEmpty().Max();
                return DriverScanDetails.Where(d => d.DriverScan != null && d.DriverScan.ID == lastScan).ToList();
            });

        /// <summary>The last driver scan; before any, an empty record of a scan that did not complete.</summary>
        public Task<DriverScan> GetLastDriverScanInfoDetailsAsync() => Read(() => DriverScans.OrderBy(s => s.ID).LastOrDefault() ?? new DriverScan { Status = EDriverScanStatus.Failed });

        public Task<DriverScan> GetLastDriverScanCompleteDetailsAsync() =>
            Read(() => DriverScans.Where(s => s.Status != EDriverScanStatus.Failed).OrderBy(s => s.ID).LastOrDefault());

        public Task<List<DriverInstallDetails>> GetDriverInstallDetailsAsync() => Read(() => DriverInstalls.ToList());

        public Task<long> GetDriverScanEstimatedTimeAsync() => Read(() => EstimatedTimes.GetValueOrDefault("DriverScan"));

        /// <summary>A driver scan is needed until one has completed.</summary>
        public Task<bool> IsDriverScanRequiredAsync() => Read(() => !DriverScans.Any(s => s.Status != EDriverScanStatus.Failed));

        /// <summary>Marks the restore point the system was restored to as used.</summary>
        public Task<bool> UpdateDriverRestorePointAsync(int restoreId) => Read(() =>
        {
            var restorePoint = RestorePoints.Select(r => r.RestorePointInfo).FirstOrDefault(r => r?.SequenceNumber == restoreId);
            if (restorePoint != null)
            {
                restorePoint.IsUsed = true;
            }
            return restorePoint != null;
        });

        // Data migration
        public Task<List<CdmDataMigration>> GetCDMActivityDetailsAsync() => Read(() => DataMigrations.ToList());

        public Task<List<CdmDataMigration>> GetCdmDataMigrationsAsync() => Read(() => DataMigrations.ToList());

        public Task<List<DataMigrationSettings>> GetDataMigrationSettingsAsync() => Read(() => DataMigrationSettings.ToList());

        public Task<List<DataMigrationCommonFiles>> GetDataMigrationCommonFilesAsync() => Read(() => DataMigrationCommonFiles.ToList());

        public Task<DataMigrationSettings> GetMigrationSettingsByMigrationIdAsync(string migrationId) =>
            Read(() => DataMigrationSettings.FirstOrDefault(s => s.DataMigrationId.ToString() == migrationId));

        public Task<DataMigrationCommonFiles> GetMigrationCommonFilesByMigrationIdAsync(string migrationId) =>
            Read(() => DataMigrationCommonFiles.FirstOrDefault(f => f.DataMigrationId.ToString() == migrationId));
    }
}
