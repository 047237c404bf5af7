// Stand-in for the framework's migrated common-files summary (DomainModel.MigrationReportSummary).
namespace Torritix.DordeTor.Client.DomainModel.MigrationReportSummary
{
    public class CommonFolder
    {
        public long SuccessFileCount { get; set; }
        public long SkippedFileCount { get; set; }
        public long FileBackedUpOrReplacedCount { get; set; }
        public long DataTransferredInBytes { get; set; }
        public long AlreadyExistingDataInBytes { get; set; }
    }
}
