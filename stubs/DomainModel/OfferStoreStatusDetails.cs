// Stand-in for the framework's offer store status (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class OfferStoreStatusDetails
    {
        public OfferDetails OfferStoreDetailsList { get; set; }
    }
}
