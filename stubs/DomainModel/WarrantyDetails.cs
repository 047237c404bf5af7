// Stand-in for the framework's warranty / entitlement record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class WarrantyDetails
    {
        public string DisplayName { get; set; }
        public string ServiceLevelCode { get; set; }
        public EWarrantyStatus Status { get; set; }
        /// <summary>"Active" for an entitlement in force.</summary>
        public string StatusDescription { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool SubscriptionEnabled { get; set; }
        /// <summary>Business unit id of the entitlement.</summary>
        public string BUId { get; set; }
    }
}
