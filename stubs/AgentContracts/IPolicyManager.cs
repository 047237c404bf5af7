// Stand-in for the host's policy (feature state) manager agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IPolicyManager
    {
        Task<bool> GetFeatureStateAsync(EFeatureName featureName, ELaunchContext launchContext = ELaunchContext.Default, object parameters = null);
        Task<IEnumerable<DordeTorFeatures>> GetFeatureStateAsync(List<DordeTorFeatures> features);
        Task<object> GetFeatureSettingsAsync(EFeatureSettingKeys settingKey, ELaunchContext launchContext = ELaunchContext.Default);
        Task<string> GetHwDiagnosticScriptsAsync(string scanName);
        Task<bool> ClearFeatureStateDataSetAsync();
    }
}
