// Stand-in for the framework's per-migration common-files result record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DataMigrationCommonFiles
    {
        public Guid DataMigrationId { get; set; }
        public int SuccessFileCount { get; set; }
        public int SkippedFileCount { get; set; }
        public int FileBackedUpOrReplacedCount { get; set; }
        public long DataTransferredInBytes { get; set; }
        public long AlreadyExistingDataInBytes { get; set; }
    }
}
