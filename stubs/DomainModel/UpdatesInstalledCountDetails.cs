// Stand-in for the framework's 90-day driver updates installed summary (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class UpdatesInstalledCountDetails
    {
        public string Optimized { get; set; }
        public string ToBeOptimized { get; set; }
        public bool IsOptimized { get; set; }
    }
}
