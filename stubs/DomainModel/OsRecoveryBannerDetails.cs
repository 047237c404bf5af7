// Stand-in for the framework's OS recovery banner state (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class OsRecoveryBannerDetails
    {
        public bool OSRecoveryViewProgress { get; set; }
    }
}
