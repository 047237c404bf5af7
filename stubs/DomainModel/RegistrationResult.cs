// Stand-in for the framework's registration service result (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class RegistrationResult
    {
        /// <summary>Empty when registration failed.</summary>
        public string RegistrationId { get; set; }
    }
}
