// Stand-in for the host's My Account agent: there is no account server here, so no sign-in succeeds and no token is issued.
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInMyAccount : IMyAccount
    {
        private readonly StandInCentralDataStore _dataStore;

        public StandInMyAccount(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        /// <summary>The code can't be exchanged without the account server: the answer carries no tokens.</summary>
        public Task<MyAccountDetails> GetTokensAsync(string code, string codeVerifier) => Task.FromResult(new MyAccountDetails());

        /// <summary>The access token of the stored sign-in, if any.</summary>
        public async Task<string> GetAccessTokenAsync() => (await _dataStore.GetMyAccountDetailsAsync())?.AccessToken;

        /// <summary>Only the stored sign-in's id token identifies a user here: its primary contact.</summary>
        public async Task<CustomerContact> GetUserDetailsAsync(string idToken)
        {
            var account = await _dataStore.GetMyAccountDetailsAsync();
            return !string.IsNullOrEmpty(idToken) && account?.IdToken == idToken ? (await _dataStore.GetContactDetailsAsync()).FirstOrDefault() : null;
        }

        /// <summary>No state list is known without the account server.</summary>
        public Task<string> GetStatesDetailsAsync(string country, string accessToken) => Task.FromResult<string>(null);

        /// <summary>Nothing to check the address against: it is answered back as given, only to a signed-in caller.</summary>
        public Task<string> ValidateAddressAsync(Address address, string accessToken) =>
            Task.FromResult(string.IsNullOrEmpty(accessToken) ? null : JsonSerializer.Serialize(address));

        public Task GetTechDirectUserResponseAsync(string accessToken) => Task.CompletedTask;
    }
}
