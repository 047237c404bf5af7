// Stand-in for the host's data migration (CDM) agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IDataMigration
    {
        event EventHandler<MessageResponse> ResponseEvent;
        Task InitializeMigrationAsync(RequestDetails requestDetails);
        Task InitializeCompatibilityMigrationAsync(RequestDetails requestDetails);
        Task<CompatibilityStatusDetails> FetchCompatibilityStatusDetailsAsync();
        Task SetNetworkBatteryStatusDetailsAsync();
        Task InitiateTrustNetworkAsync(RequestDetails requestDetails);
        Task SetFirewallRuleRequestToCDMAsync(RequestDetails requestDetails);
        Task InitiateClosingApplicationsAsync(RequestDetails requestDetails);
        Task ExtendedInitiateClosingApplicationsAsync(RequestDetails requestDetails, List<UserSettings> userSettings, string[] applications);
        Task InstallApplicationsAsync(RequestDetails requestDetails, List<UserSettings> userSettings);
        Task ContinuePreCheckAsync(RequestDetails requestDetails, string errorSelectedByUser);
        Task CancelPreCheckAsync(RequestDetails requestDetails);
        Task CDMVerificationCodeRequestAsync(RequestDetails requestDetails);
        Task VerificationCodeResponseAsync(RequestDetails requestDetails, string verificationCode);
        Task SendMigrationInfoAsync(RequestDetails requestDetails);
        Task SendFolderTreeDetailsAsync(RequestDetails requestDetails, string[] folders);
        Task SendEstimatedTimeResponseAsync(RequestDetails requestDetails);
        Task SetDriveMappingMessageAsync(RequestDetails requestDetails, List<DriveMapping> driveMappings);
        Task SendRecalculateSpaceInfoMessageAsync(RequestDetails requestDetails, bool isDestinationDriveSpaceInfoRequest, List<SelectedCommonFiles> selectedCommonFiles, List<DeselectedCommonFiles> unCheckedFolders, List<DriveMapping> driveMappings, DriveSpaceInfo destinationDriveSpaceInfo);
        Task SendMigrationStartMessageAsync(List<UserSettings> userSettings, CdmMigrationCommonFolder commonFileSelectionInfo, List<DriveMapping> driveMappings, DriveSpaceInfo destinationDriveSpaceInfo, bool isReportingEnabled, RequestDetails requestDetails, string sessionId);
        Task SendMigrationStopMessageAsync(RequestDetails requestDetails);
        Task CancelMigrationAsync(RequestDetails requestDetails);
        Task ViewSummaryAsync(RequestDetails requestDetails, string migrationId);
        Task ViewDetailReportAsync(RequestDetails requestDetails, string migrationId, List<string> categories, ReportFolderTreeDetailsToCdm folderTreeDetails);
        Task ExpandDetailReportTreeAsync(RequestDetails requestDetails, string category, List<string> destinationDrives, ReportFolderTreeDetailsToCdm folderTreeDetails);
    }
}
