// Stand-in for the framework's customer (registration) model (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class Customer
    {
        public CustomerContact PrimaryContact { get; set; }
        public CustomerContact SecondaryContact { get; set; }
        public string Company { get; set; }
        public string CountryISO { get; set; }
    }
}
