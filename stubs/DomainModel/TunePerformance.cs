// Stand-in for the framework's tune performance scan record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class TunePerformance
    {
        public long Id { get; set; }
        public long BatchId { get; set; }
        public string DIY { get; set; }
        public string ScanSource { get; set; }
        public string ScanType { get; set; }
        public string Status { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long ModifiedTime { get; set; }
        public int OptimizationsAvailable { get; set; }
        public int OptimizationsDone { get; set; }
    }
}
