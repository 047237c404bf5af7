// Stand-in for the framework's last software scan times and counts (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class SoftwareScanLastScanTime
    {
        /// <summary>Unix timestamps (seconds) as text, empty when never scanned; DriversLastScanTime may also hold a formatted date.</summary>
        public string CleanFilesLastScanTime { get; set; }
        public string TunePerformanceLastScanTime { get; set; }
        public string OptimizeNetworkLastScanTime { get; set; }
        public string AntiVirusLastScanTime { get; set; }
        public string DriversLastScanTime { get; set; }
        public int DriverSecurity { get; set; }
        public int DriverCritical { get; set; }
        public int DriverRecommended { get; set; }
        public int DriverOptional { get; set; }
        public int AVFixCount { get; set; }
        public int VirusCount { get; set; }
        public bool IsPUPFixValid { get; set; }
    }
}
