// Stand-in for the framework's last executed scan results summary (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class LastExecutedScanResults
    {
        public SpaceRecoveredDetails LastSpaceRecovered { get; set; }
        public FilesOptimizedDetails LastFilesOptimized { get; set; }
        public VirusDeletedCountDetails LastVirusDeletedCount { get; set; }
        public LastUpdatesInstalledCountDetails LastUpdatesInstalledCount { get; set; }
    }
}
