// Stand-in for the host's policy manager agent: feature states and settings from a plain settings table.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInPolicyManager : IPolicyManager
    {
        /// <summary>Features switched off (or on) by policy; a feature not listed is on. Hiding restore points is a policy an admin turns on.</summary>
        public Dictionary<EFeatureName, bool> FeatureStates { get; } = new Dictionary<EFeatureName, bool> { [EFeatureName.HIDE_RESTORE_POINT] = false };
        public Dictionary<EFeatureSettingKeys, object> FeatureSettings { get; } = new Dictionary<EFeatureSettingKeys, object>();
        /// <summary>Hardware diagnostics script file per scan name; a scan not listed runs the script of its own name.</summary>
        public Dictionary<string, string> HwDiagnosticScripts { get; } = new Dictionary<string, string>();

        private bool IsOn(EFeatureName featureName)
        {
            lock (FeatureStates)
            {
                return !FeatureStates.TryGetValue(featureName, out bool state) || state;
            }
        }

        public Task<bool> GetFeatureStateAsync(EFeatureName featureName, ELaunchContext launchContext = ELaunchContext.Default, object parameters = null) =>
            Task.FromResult(IsOn(featureName));

        public Task<IEnumerable<DordeTorFeatures>> GetFeatureStateAsync(List<DordeTorFeatures> features)
        {
            features.ForEach(f => f.State = IsOn(f.FeatureName));
            return Task.FromResult<IEnumerable<DordeTorFeatures>>(features);
        }

        public Task<object> GetFeatureSettingsAsync(EFeatureSettingKeys settingKey, ELaunchContext launchContext = ELaunchContext.Default)
        {
            lock (FeatureSettings)
            {
                return Task.FromResult(FeatureSettings.GetValueOrDefault(settingKey));
            }
        }

        public Task<string> GetHwDiagnosticScriptsAsync(string scanName)
        {
            lock (HwDiagnosticScripts)
            {
                return Task.FromResult(HwDiagnosticScripts.GetValueOrDefault(scanName, scanName));
            }
        }

        /// <summary>States are read from the table on every call; no cached set to clear.</summary>
        public Task<bool> ClearFeatureStateDataSetAsync() => Task.FromResult(true);
    }
}
