// Stand-in for the framework's warranty changed event data (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class WarrantyChangeDetails
    {
        public bool IsExclusiveEntitlementChanged { get; set; }
        public List<WarrantyDetails> NewWarrantyList { get; set; }
    }
}
