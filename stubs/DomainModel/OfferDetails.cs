// Stand-in for the framework's offer store tiles (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class OfferDetails
    {
        public OfferStoreDetails TorritixDataMigration { get; set; }
        public OfferStoreDetails TorritixSoftwareSupport { get; set; }
        public OfferStoreDetails TorritixPrivacyProtection { get; set; }
        public OfferStoreDetails TorritixPremiumService { get; set; }
        public OfferStoreDetails TorritixTradeIn { get; set; }
        public OfferStoreDetails TorritixPartsAndAccessories { get; set; }
    }
}
