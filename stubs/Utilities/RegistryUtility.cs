// Stand-in for the framework's registry helper (Utilities): there is no registry here, values live in memory.
using System.Collections.Concurrent;
using System.Diagnostics;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class RegistryUtility : IRegistryUtility
    {
        /// <summary>The agent's own key, used when no key path is given.</summary>
        private const string AgentKeyPath = @"SOFTWARE\TORRITIX\DordeTorAgent";

        /// <summary>The values set so far, by key path and name; shared like the registry, and case-insensitive like it.</summary>
        private static readonly ConcurrentDictionary<string, string> Values = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string GetPropertyValue(string name, string keyPath = null)
        {
            return Values.TryGetValue(ValueKey(name, keyPath), out string value) ? value : null;
        }

        public void SetPropertyValue(string name, string value, string keyPath = null)
        {
            Values[ValueKey(name, keyPath)] = value;
        }

        /// <summary>Values kept in memory carry no access rights, so there are none to take away.</summary>
        public void DisableRegistryKeyPermissionsForNonAdmin(string keyPath)
        {
        }

        /// <summary>An agent runs as a process named after its contract without the leading "I" (IHardwareDiagnostics: HardwareDiagnostics).</summary>
        public EServiceRunningStatus ServiceRunningStatus(Type agentContract)
        {
            return Process.GetProcessesByName(agentContract.Name.Substring(1)).Length > 0 ? EServiceRunningStatus.Running : EServiceRunningStatus.NotRunning;
        }

        private static string ValueKey(string name, string keyPath)
        {
            return (keyPath ?? AgentKeyPath) + @"\" + name;
        }
    }
}
