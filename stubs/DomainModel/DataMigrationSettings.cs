// Stand-in for the framework's per-migration user-settings result record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DataMigrationSettings
    {
        public Guid DataMigrationId { get; set; }
        public int SuccessSettingsCount { get; set; }
        public int SkippedSettingsCount { get; set; }
        public long DataTransferredInBytes { get; set; }
    }
}
