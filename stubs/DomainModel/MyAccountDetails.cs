// Stand-in for the framework's My Account token set (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class MyAccountDetails
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefereshToken { get; set; }
    }
}
