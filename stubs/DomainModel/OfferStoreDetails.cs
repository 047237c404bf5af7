// Stand-in for the framework's offer store tile details (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class OfferStoreDetails
    {
        public bool ShowServiceOfferTile { get; set; }
        public bool IsServiceAlreadyPurchased { get; set; }
        public DateTime PurchaseDate { get; set; }
        public DateTime ExpiresOn { get; set; }
        public bool AdvancedExchange { get; set; }
        public string ExpiredWarrantyEntitlement { get; set; }
    }
}
