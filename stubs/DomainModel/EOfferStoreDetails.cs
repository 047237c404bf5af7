// Stand-in for the framework's EOfferStoreDetails enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EOfferStoreDetails
    {
        DSS,
        TorritixPremiumService,
        TorritixPrivacyProtection,
    }
}
