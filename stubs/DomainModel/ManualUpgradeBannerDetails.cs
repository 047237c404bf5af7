// Stand-in for the framework's manual upgrade banner state (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class ManualUpgradeBannerDetails
    {
        public bool IsUpdateComplete { get; set; }
        public bool ShowBanner { get; set; }
    }
}
