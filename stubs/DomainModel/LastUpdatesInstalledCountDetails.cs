// Stand-in for the framework's last driver scan counter (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class LastUpdatesInstalledCountDetails
    {
        public string Optimized { get; set; }
        public bool IsOptimized { get; set; }
    }
}
