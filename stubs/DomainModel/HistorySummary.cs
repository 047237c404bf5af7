// Stand-in for the framework's 90-day history summary (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class HistorySummary
    {
        public SpaceRecoveredDetails SpaceRecovered { get; set; }
        public FilesOptimizedDetails FilesOptimized { get; set; }
        public VirusDeletedCountDetails VirusDeletedCount { get; set; }
        public UpdatesInstalledCountDetails UpdatesInstalledCount { get; set; }
        public OptimizationDetails OptimizeNetwork { get; set; }
    }
}
