// Stand-in for the framework's registration request (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class RegisterRequest
    {
        public string AccessToken { get; set; }
        public CustomerContact PrimaryContact { get; set; }
        public CustomerContact SecondaryContact { get; set; }
        public bool IsForce { get; set; }
    }
}
