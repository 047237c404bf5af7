// Stand-in for the host's data migration agent: with no other PC paired here, every request is answered, through ResponseEvent, as not possible.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.MigrationReportSummary;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInDataMigration : IDataMigration
    {
        public event EventHandler<MessageResponse> ResponseEvent;

        /// <summary>The final answer to the request: not done, naming what was asked.</summary>
        private Task NotPaired(RequestDetails requestDetails, string request)
        {
            string description = $"{request}: no other PC is paired for data migration on this machine.";
            return AgentResponder.Respond(this, () => ResponseEvent, requestDetails, null,
                new ErrorDetailsData { IsSuccess = false, Recoverable = true, Description = description },
                new ErrorDetails { Description = description });
        }

        public Task InitializeMigrationAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Initialize migration");

        public Task InitializeCompatibilityMigrationAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Initialize compatibility check");

        /// <summary>No compatibility check has run: no status details are known.</summary>
        public Task<CompatibilityStatusDetails> FetchCompatibilityStatusDetailsAsync() => Task.FromResult<CompatibilityStatusDetails>(null);

        public Task SetNetworkBatteryStatusDetailsAsync() => Task.CompletedTask;

        public Task InitiateTrustNetworkAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Trust network");

        public Task SetFirewallRuleRequestToCDMAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Firewall rule");

        public Task InitiateClosingApplicationsAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Close applications");

        public Task ExtendedInitiateClosingApplicationsAsync(RequestDetails requestDetails, List<UserSettings> userSettings, string[] applications) =>
            NotPaired(requestDetails, $"Close {applications?.Length ?? 0} applications");

        public Task InstallApplicationsAsync(RequestDetails requestDetails, List<UserSettings> userSettings) =>
            NotPaired(requestDetails, $"Install applications for {userSettings?.Count ?? 0} settings");

        public Task ContinuePreCheckAsync(RequestDetails requestDetails, string errorSelectedByUser) => NotPaired(requestDetails, $"Continue pre-check ({errorSelectedByUser})");

        public Task CancelPreCheckAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Cancel pre-check");

        public Task CDMVerificationCodeRequestAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Verification code request");

        public Task VerificationCodeResponseAsync(RequestDetails requestDetails, string verificationCode) => NotPaired(requestDetails, "Verification code");

        public Task SendMigrationInfoAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Migration info");

        public Task SendFolderTreeDetailsAsync(RequestDetails requestDetails, string[] folders) => NotPaired(requestDetails, $"Folder tree of {folders?.Length ?? 0} folders");

        public Task SendEstimatedTimeResponseAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Estimated time");

        public Task SetDriveMappingMessageAsync(RequestDetails requestDetails, List<DriveMapping> driveMappings) =>
            NotPaired(requestDetails, $"Drive mapping of {driveMappings?.Count ?? 0} drives");

        public Task SendRecalculateSpaceInfoMessageAsync(RequestDetails requestDetails, bool isDestinationDriveSpaceInfoRequest, List<SelectedCommonFiles> selectedCommonFiles,
            List<DeselectedCommonFiles> unCheckedFolders, List<DriveMapping> driveMappings, DriveSpaceInfo destinationDriveSpaceInfo) =>
            NotPaired(requestDetails, $"Recalculate space for {selectedCommonFiles?.Count ?? 0} selections");

        public Task SendMigrationStartMessageAsync(List<UserSettings> userSettings, CdmMigrationCommonFolder commonFileSelectionInfo, List<DriveMapping> driveMappings,
            DriveSpaceInfo destinationDriveSpaceInfo, bool isReportingEnabled, RequestDetails requestDetails, string sessionId) =>
            NotPaired(requestDetails, $"Start migration of {userSettings?.Count ?? 0} settings");

        public Task SendMigrationStopMessageAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Stop migration");

        public Task CancelMigrationAsync(RequestDetails requestDetails) => NotPaired(requestDetails, "Cancel migration");

        public Task ViewSummaryAsync(RequestDetails requestDetails, string migrationId) => NotPaired(requestDetails, $"Summary of migration {migrationId}");

        public Task ViewDetailReportAsync(RequestDetails requestDetails, string migrationId, List<string> categories, ReportFolderTreeDetailsToCdm folderTreeDetails) =>
            NotPaired(requestDetails, $"Detail report of migration {migrationId}");

        public Task ExpandDetailReportTreeAsync(RequestDetails requestDetails, string category, List<string> destinationDrives, ReportFolderTreeDetailsToCdm folderTreeDetails) =>
            NotPaired(requestDetails, $"Expand report tree {category}");
    }
}
