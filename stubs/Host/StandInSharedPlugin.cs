// Stand-in for the host's shared plug-in agent: auto upgrade is allowed when the UI auto-update preference says so.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInSharedPlugin : ISharedPlugin
    {
        private readonly ICentralDataStore _dataStore;

        public StandInSharedPlugin(ICentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public async Task<bool> IsAutoUpgradeAllowedAsync()
        {
            string preference = await _dataStore.GetPreferenceValueAsync(EPreference.AutoUpdateUI);
            return bool.TryParse(preference, out bool allowed) && allowed;
        }
    }
}
