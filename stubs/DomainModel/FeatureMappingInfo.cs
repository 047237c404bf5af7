// Stand-in for the framework's per-page feature mapping sent to the UI (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class FeatureMappingInfo
    {
        public Dictionary<string, object> TabSettings { get; set; }
        public Dictionary<string, object> TroubleShooting { get; set; }
        public Dictionary<string, object> History { get; set; }
        public Dictionary<string, object> Settings { get; set; }
        public Dictionary<string, object> GetSupport { get; set; }
        public Dictionary<string, object> About { get; set; }
    }
}
