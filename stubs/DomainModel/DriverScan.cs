// Stand-in for the framework's driver scan record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DriverScan
    {
        public long ID { get; set; }
        public long BatchId { get; set; }
        public EDriverScanStatus Status { get; set; }
        public EScanSource ScanType { get; set; }
        public ELaunchContext LaunchContext { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long ModifiedTime { get; set; }
        public int AvailableDriversForUpdate { get; set; }
    }
}
