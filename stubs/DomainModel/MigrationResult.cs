// Stand-in for the framework's data migration history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationResult
    {
        public string MigrationId { get; set; }
        public string ScanName { get; set; }
        public string Triggered { get; set; }
        public string FinalResult { get; set; }
        public DateTime Time { get; set; }
        public long FilesCopied { get; set; }
        public long SettingsCopied { get; set; }
        public long FilesBackedup { get; set; }
        public long FilesNotCopied { get; set; }
        public string DataTransferred { get; set; }
        public string AlreadyExistingDataInBytes { get; set; }
        public string TimeElapsed { get; set; }
    }
}
