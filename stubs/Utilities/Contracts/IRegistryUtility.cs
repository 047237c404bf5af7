// Stand-in for the framework's registry helper contract (Utilities.Contracts).
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface IRegistryUtility
    {
        /// <summary>The value of the name under the key path (the agent's own key when none); null when not set.</summary>
        string GetPropertyValue(string name, string keyPath = null);

        void SetPropertyValue(string name, string value, string keyPath = null);

        void DisableRegistryKeyPermissionsForNonAdmin(string keyPath);

        /// <summary>Whether the agent that implements the contract is running.</summary>
        EServiceRunningStatus ServiceRunningStatus(Type agentContract);
    }
}
