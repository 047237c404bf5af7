// Stand-in for the host's central data store agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;
using DriverInstallDetails = Torritix.DordeTor.Client.DomainModel.DriverUpdate.DriverInstallDetails;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface ICentralDataStore
    {
        // App settings, preferences and product state
        Task<string> GetAppSettingsValueAsync(EAppSetting setting);
        Task<bool> SaveAppSettingValueAsync(EAppSetting setting, string value, bool isEncrypted = false);
        Task<bool> DeleteDeploymentDetailsAsync(EAppSetting setting);
        Task<string> GetPreferenceValueAsync(EPreference preference);
        Task<EProjectType> GetSubClientTypeAsync();
        Task<Proxy> GetProxyAsync();
        Task<bool> SaveProxyAsync(Proxy proxy);

        // Device, install, registration and account
        Task<DeviceDetails> GetDeviceDetailsAsync();
        Task<bool> SaveDeviceDetailsAsync(DeviceDetails deviceDetails);
        Task<InstallDetails> GetInstallDetailsAsync();
        Task<int> GetSystemEndOfLifeRemainingDaysAsync();
        Task<RegisterResponse> GetRegistrationDetailsAsync();
        Task<List<CustomerContact>> GetContactDetailsAsync();
        Task<bool> SaveContactDetailsAsync(CustomerContact primaryContact, CustomerContact secondaryContact);
        Task<MyAccountDetails> GetMyAccountDetailsAsync();
        Task<MyAccountDetails> GetMyAccountDetailsForRegistrationAsync();
        Task<TorritixConnectDetails> GetTorritixConnectDetailsAsync();
        Task<bool> SaveTorritixConnectDetailsAsync(TorritixConnectDetails details);
        Task<CustomCatalogDetails> GetCustomCatalogDetailsAsync();

        // Warranty (as last stored by the warranty agent)
        Task<WarrantyDetails> GetWarrantyAsync();
        Task<List<WarrantyDetails>> GetWarrantyListAsync();

        // App state and UI connection
        Task<List<StateInfo>> GetCurrentAppStateAsync();
        Task<bool> SaveCurrentAppStateAsync(StateInfo stateInfo);
        Task<bool> RemoveCurrentAppStateAsync(EOperationType operationType, EScanSource scanSource);
        Task<bool> RemoveCurrentStateOnAppCloseAsync(bool isServiceBusy, EScanSource scanSource);
        Task<bool> IsServiceBusyAsync();
        Task<bool> IsUIBusyAsync();
        Task<bool> IsUIConnectedAsync();
        Task<List<ScheduleScan>> GetScheduleScanDetailsAsync();
        Task<bool> SaveScheduleScanDetailsAsync(List<ScheduleScan> scheduleScans);

        // Hardware alerts, cases and diagnostics
        Task<List<AlertDetails>> GetAlertDetailsAsync();
        Task<List<AlertDetails>> GetAlertDetailsToBeProcessedAsync(bool isShowSkip = false);
        Task<List<AlertDetails>> GetAllAlertsBasedOnAlertStatusAsync(EAlertStatus alertStatus);
        Task<List<BsodAlertDetails>> GetBsodAlertDetailsAsync();
        Task<(EHardwareStatus HardwareStatus, bool IsServerAlert, bool IsClientAlert)> GetHardWareStatusAndAlertTypeAsync();
        Task<bool> IsShowSkipAsync();
        Task<bool> UpdateUserSkipInAlertsAsync(bool isSkipped);
        Task<bool> UpdatePurchaseDetailsForAlertAsync(string eventId, string trapId, bool isNeverRemindMe);
        Task<List<CaseDetails>> GetCaseDetailsAsync();
        Task<List<CaseDetails>> GetUniqueCaseDetailsAsync();
        Task<bool> IsCaseExistAsync();
        Task<bool> ShowManualCaseAsync();
        Task<List<HardwareDiagResults>> GetHardwareDiagsAsync();
        Task<bool> SaveHwDiagResultAsync(HardwareDiagResults result);
        Task<List<HardwareTestHistory>> GetHardwareTestHistoryDetailsAsync(DateTime startDate, DateTime endDate);
        Task<long> GetLastHwScanTimeAsync();
        Task<long> GetHardwareScanEstimatedTimeAsync();

        // Software scans
        Task<List<CleanFile>> GetCleanFilesAsync();
        Task<List<CleanFileDetails>> GetCleanFileFixDetailsAsync(long id);
        Task<long> GetCleanFilesEstimatedTimeAsync();
        Task<List<TunePerformance>> GetTunePerformanceAsync();
        Task<List<TunePerformanceDetails>> GetTunePerformanceFixDetailsAsync(long id);
        Task<long> GetTunePerformanceEstimatedTimeAsync();
        Task<List<OptimizeNetwork>> GetOptimizeNetworkAsync();
        Task<List<OptimizeNetworkDetails>> GetOptimizeNetworkFixDetailsAsync(long id);
        Task<long> GetOptimizeNetworkEstimatedTimeAsync();
        Task<List<DIYNetworkDetails>> GetDIYNetworkDetailsAsync();
        Task<List<AntiVirus>> GetAntiVirusScanDetailsAsync();
        Task<AntiVirus> GetAntiVirusLatestScanResultAsync();
        Task<List<AntiVirusDetails>> GetAntiVirusFixDetailsAsync(long id);
        Task<long> GetAntivirusScanEstimatedTimeAsync();
        Task<List<PupGroup>> GetAntiVirusPupDetailsAsync(bool excludeSafeListed);
        Task<List<PupGroup>> GetAntiVirusSafeListedPupDetailsAsync();
        Task<List<string>> GetAntiVirusSafeListedAvGroupsAsync();
        Task<bool> SaveAntiVirusPreferencesAsync(AntiVirus antiVirus, List<AntiVirusPreferences> preferences);
        Task<bool> RemoveAntiVirusPreferencesAsync(List<string> avGroups);

        // Drivers
        Task<List<DriverScan>> GetDriverDetailsAsync();
        Task<List<DriverScanDetails>> GetDriverScanDetailsAsync();
        Task<List<DriverScanDetails>> GetLastScanDriverDetailsAsync();
        Task<DriverScan> GetLastDriverScanInfoDetailsAsync();
        Task<DriverScan> GetLastDriverScanCompleteDetailsAsync();
        Task<List<DriverInstallDetails>> GetDriverInstallDetailsAsync();
        Task<long> GetDriverScanEstimatedTimeAsync();
        Task<bool> IsDriverScanRequiredAsync();
        Task<bool> UpdateDriverRestorePointAsync(int restoreId);

        // Data migration
        Task<List<CdmDataMigration>> GetCDMActivityDetailsAsync();
        Task<List<CdmDataMigration>> GetCdmDataMigrationsAsync();
        Task<List<DataMigrationSettings>> GetDataMigrationSettingsAsync();
        Task<List<DataMigrationCommonFiles>> GetDataMigrationCommonFilesAsync();
        Task<DataMigrationSettings> GetMigrationSettingsByMigrationIdAsync(string migrationId);
        Task<DataMigrationCommonFiles> GetMigrationCommonFilesByMigrationIdAsync(string migrationId);
    }
}
