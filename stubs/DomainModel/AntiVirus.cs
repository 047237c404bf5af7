// Stand-in for the framework's antivirus scan record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class AntiVirus
    {
        public long Id { get; set; }
        public long BatchId { get; set; }
        public string DIY { get; set; }
        public string ScanSource { get; set; }
        public string ScanType { get; set; }
        public string Status { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long ModifiedTime { get; set; }
        public long FilesScanned { get; set; }
        public long VirusDetected { get; set; }
        public long VirusDeleted { get; set; }
        public long SpywareDetected { get; set; }
        public long SpywareDeleted { get; set; }
        public bool IsSessionExpired { get; set; }
    }
}
