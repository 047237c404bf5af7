// Stand-in for the host's My Account agent: there is no account server here, so only a code a test issued signs in.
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

        /// <summary>Sign-in codes the account server would accept, with the tokens it would issue for each (none unless a test adds one).</summary>
        public Dictionary<string, MyAccountDetails> IssuedCodes { get; } = new Dictionary<string, MyAccountDetails>();

        /// <summary>An issued code is exchanged once and signs in (the tokens are stored); any other code gets no tokens.</summary>
        public Task<MyAccountDetails> GetTokensAsync(string code, string codeVerifier)
        {
            lock (IssuedCodes)
            {
                if (code == null || !IssuedCodes.Remove(code, out var tokens))
                {
                    return Task.FromResult(new MyAccountDetails());
                }
                _dataStore.MyAccount = tokens;
                return Task.FromResult(tokens);
            }
        }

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
