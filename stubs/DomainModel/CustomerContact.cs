// Stand-in for the framework's customer contact model (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CustomerContact
    {
        public EContactType ContactType { get; set; }
        public string CompanyName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string AltrenateEmail { get; set; }
        public string PrimaryNumber { get; set; }
        public string AltrenatePhoneNumber { get; set; }
        public string PreferedContactMethod { get; set; }
        public string PreferedContactTimeFrame { get; set; }
        public string PreferedLanguage { get; set; }
        public Address ShippingAddress { get; set; }
    }
}
