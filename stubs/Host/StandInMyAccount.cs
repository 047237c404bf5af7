// Stand-in for the host's My Account agent: the account server's part is played here, so any non-empty code and verifier signs in once; the states come from States.json.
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

        /// <summary>Tokens a test wants a code to be exchanged for; any other code gets new tokens.</summary>
        public Dictionary<string, MyAccountDetails> IssuedCodes { get; } = new Dictionary<string, MyAccountDetails>();

        /// <summary>Codes already exchanged: an authorization code is used once.</summary>
        private readonly HashSet<string> _usedCodes = new HashSet<string>();

        /// <summary>A non-empty code with a verifier is exchanged once and signs in (the tokens are stored); an empty or used code gets no tokens.</summary>
        public Task<MyAccountDetails> GetTokensAsync(string code, string codeVerifier)
        {
            lock (IssuedCodes)
            {
                if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(codeVerifier) || !_usedCodes.Add(code))
                {
                    return Task.FromResult(new MyAccountDetails());
                }
                if (!IssuedCodes.Remove(code, out var tokens))
                {
                    string id = Guid.NewGuid().ToString("N");
                    tokens = new MyAccountDetails { AccessToken = "access-" + id, IdToken = "id-" + id, RefereshToken = "refresh-" + id };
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

        /// <summary>The states the account server holds per country (ISO alpha-2 code), read from States.json beside the assembly.</summary>
        private static readonly Lazy<Dictionary<string, JsonElement>> States = new Lazy<Dictionary<string, JsonElement>>(() =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "States.json"))).RootElement.GetProperty("States")
                .EnumerateObject().ToDictionary(country => country.Name, country => country.Value, StringComparer.OrdinalIgnoreCase));

        /// <summary>The states of the country as JSON; null for a country it does not hold.</summary>
        public Task<string> GetStatesDetailsAsync(string country, string accessToken) =>
            Task.FromResult(country != null && States.Value.TryGetValue(country, out var states) ? JsonSerializer.Serialize(states) : null);

        /// <summary>Nothing to check the address against: it is answered back as given, only to a signed-in caller.</summary>
        public Task<string> ValidateAddressAsync(Address address, string accessToken) =>
            Task.FromResult(string.IsNullOrEmpty(accessToken) ? null : JsonSerializer.Serialize(address));

        public Task GetTechDirectUserResponseAsync(string accessToken) => Task.CompletedTask;
    }
}
