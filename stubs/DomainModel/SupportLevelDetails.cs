// Stand-in for the framework's support level tile entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class SupportLevelDetails
    {
        public string DisplayName { get; set; }
        public bool ISActive { get; set; }
        public string UpsellWarranty { get; set; }
    }
}
