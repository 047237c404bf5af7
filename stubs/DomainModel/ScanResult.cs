// Stand-in for the framework's software scan history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class ScanResult
    {
        public string ScanName { get; set; }
        public string Type { get; set; }
        public string Triggered { get; set; }
        public string FinalResult { get; set; }
        public DateTime Time { get; set; }
        public bool FixStatus { get; set; }
        public string FixDescription { get; set; }
        public string ScanDescription { get; set; }
        public long FilesScanned { get; set; }
        public long DeletedFiles { get; set; }
        public List<ScanIdAndCount> DeletedFilesList { get; set; }
        public double PotentialRecoveryInMB { get; set; }
        public double RecoveredStorageInMB { get; set; }
        public List<ScanIdAndCount> RecoveredStorageInMBList { get; set; }
        public int OptimizationsAvailable { get; set; }
        public int OptimizationsDone { get; set; }
        public List<ScanIdAndCount> ScanIdAndCountList { get; set; }
        public long VirusDetected { get; set; }
        public long VirusDeleted { get; set; }
        public long SpywareDetected { get; set; }
        public long SpywareDeleted { get; set; }
    }
}
