// Stand-in for the framework's stored registration details (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class RegisterResponse : RegistrationResult
    {
        public bool IsAnonymousRegistration { get; set; }
    }
}
