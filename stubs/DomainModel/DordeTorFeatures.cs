// Stand-in for the framework's feature-state query/answer entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DordeTorFeatures
    {
        public EFeatureName FeatureName { get; set; }
        public ELaunchContext Context { get; set; }
        public bool State { get; set; }
    }
}
