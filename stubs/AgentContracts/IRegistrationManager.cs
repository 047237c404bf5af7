// Stand-in for the host's product registration agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IRegistrationManager
    {
        Task<RegisterResponse> RegisterAsync(RegisterRequest request);
        Task<RegisterResponse> UpdateContactsAsync(Customer customer, string accessToken, bool updatePrimary, bool updateSecondary);
        Task<List<CustomerContact>> GetContactsAsync(string accessToken);
        Task<bool> DeRegisterAsync(string accessToken, bool isUserInitiated);
        Task<bool> ResetRegistrationDetailsAsync();
        Task<TorritixConnectDetails> GetTorritixConnectPasscodeAsync(string accessToken);
    }
}
