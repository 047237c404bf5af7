// Stand-in for the host's My Account (sign-in) agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IMyAccount
    {
        Task<MyAccountDetails> GetTokensAsync(string code, string codeVerifier);
        Task<string> GetAccessTokenAsync();
        Task<CustomerContact> GetUserDetailsAsync(string idToken);
        Task<string> GetStatesDetailsAsync(string country, string accessToken);
        Task<string> ValidateAddressAsync(Address address, string accessToken);
        Task GetTechDirectUserResponseAsync(string accessToken);
    }
}
