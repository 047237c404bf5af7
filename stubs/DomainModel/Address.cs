// Stand-in for the framework's postal address model (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string StateCode { get; set; }
        public string StateDecsription { get; set; }
        public string ZipOrPostalCode { get; set; }
        public string TimeZone { get; set; }
    }
}
