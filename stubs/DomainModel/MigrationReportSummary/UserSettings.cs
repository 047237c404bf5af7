// Stand-in for the framework's migrated user-settings summary (DomainModel.MigrationReportSummary).
namespace Torritix.DordeTor.Client.DomainModel.MigrationReportSummary
{
    public class UserSettings
    {
        public long SuccessSettingsCount { get; set; }
        public long SkippedSettingsCount { get; set; }
        public long DataTransferredInBytes { get; set; }
    }
}
