// Stand-in for the host's registration agent: registers only a signed-in caller, keeping the registration, contacts and remote-assist passcode in the data store.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInRegistrationManager : IRegistrationManager
    {
        private readonly StandInCentralDataStore _dataStore;

        public StandInRegistrationManager(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        /// <summary>The token must be the stored sign-in's; a registration without one gets no id.</summary>
        private async Task<bool> IsSignedIn(string accessToken)
        {
            return !string.IsNullOrEmpty(accessToken) && (await _dataStore.GetMyAccountDetailsAsync())?.AccessToken == accessToken;
        }

        public async Task<RegisterResponse> RegisterAsync(RegisterRequest request)
        {
            if (!await IsSignedIn(request.AccessToken))
            {
                return new RegisterResponse();
            }
            await _dataStore.SaveContactDetailsAsync(request.PrimaryContact, request.SecondaryContact);
            _dataStore.Registration = new RegisterResponse { RegistrationId = Guid.NewGuid().ToString() };
            return _dataStore.Registration;
        }

        public async Task<RegisterResponse> UpdateContactsAsync(Customer customer, string accessToken, bool updatePrimary, bool updateSecondary)
        {
            var registration = await _dataStore.GetRegistrationDetailsAsync();
            if (!await IsSignedIn(accessToken) || string.IsNullOrEmpty(registration?.RegistrationId))
            {
                return new RegisterResponse();
            }
            var contacts = await _dataStore.GetContactDetailsAsync();
            await _dataStore.SaveContactDetailsAsync(updatePrimary ? customer.PrimaryContact : contacts.ElementAtOrDefault(0),
                updateSecondary ? customer.SecondaryContact : contacts.ElementAtOrDefault(1));
            _dataStore.Registration = new RegisterResponse { RegistrationId = registration.RegistrationId };
            return _dataStore.Registration;
        }

        public async Task<List<CustomerContact>> GetContactsAsync(string accessToken) =>
            await IsSignedIn(accessToken) ? await _dataStore.GetContactDetailsAsync() : new List<CustomerContact>();

        public async Task<bool> DeRegisterAsync(string accessToken, bool isUserInitiated) =>
            await IsSignedIn(accessToken) && !string.IsNullOrEmpty((await _dataStore.GetRegistrationDetailsAsync())?.RegistrationId);

        public async Task<bool> ResetRegistrationDetailsAsync()
        {
            _dataStore.Registration = new RegisterResponse();
            return await _dataStore.SaveContactDetailsAsync(null, null);
        }

        /// <summary>Issues a signed-in caller a new remote-assist passcode, kept in the data store as the remote-assist record; none without a sign-in.</summary>
        public async Task<TorritixConnectDetails> GetTorritixConnectPasscodeAsync(string accessToken)
        {
            if (!await IsSignedIn(accessToken))
            {
                return null;
            }
            string passcode = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant().Insert(8, "-").Insert(4, "-");
            await _dataStore.SaveTorritixConnectDetailsAsync(new TorritixConnectDetails { Passcode = passcode, Type = nameof(ETorritixConnect.RemoteAssist) });
            return await _dataStore.GetTorritixConnectDetailsAsync();
        }
    }
}
