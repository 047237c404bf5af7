// Stand-in for the framework's clean-files scan record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CleanFile
    {
        public long Id { get; set; }
        public long BatchId { get; set; }
        public string DIY { get; set; }
        public string ScanSource { get; set; }
        public string ScanType { get; set; }
        public string Status { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long ModifiedTime { get; set; }
        public long ScannedFiles { get; set; }
        public long DeletedFiles { get; set; }
        public double PotentialRecoveryInMB { get; set; }
        public double RecoveredStorageInMB { get; set; }
    }
}
