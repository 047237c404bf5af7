// Stand-in for the framework's software support (DSS) subscription (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DssSubscription
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
