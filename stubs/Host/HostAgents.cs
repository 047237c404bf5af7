// Stand-in for the host's agent registry: the single shared stand-in instance of each agent contract.
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.Host
{
    public static class HostAgents
    {
        private static readonly StandInCentralDataStore DataStore = new StandInCentralDataStore();

        private static readonly Dictionary<Type, object> Agents = new Dictionary<Type, object>
        {
            [typeof(ICentralDataStore)] = DataStore,
            [typeof(IPolicyManager)] = new StandInPolicyManager(),
            [typeof(IWarranty)] = new StandInWarranty(DataStore),
            [typeof(IHardwareDiagnostics)] = new StandInHardwareDiagnostics(DataStore),
            [typeof(ISreDiagnostics)] = new StandInSreDiagnostics(DataStore),
            [typeof(IDriverManager)] = new StandInDriverManager(DataStore),
            [typeof(IOsRecovery)] = new StandInOsRecovery(),
            [typeof(IDataMigration)] = new StandInDataMigration(DataStore),
            [typeof(IIotPlugin)] = new StandInIotPlugin(),
            [typeof(INotificationManager)] = new StandInNotificationManager(DataStore),
            [typeof(IAlertManagement)] = new StandInAlertManagement(DataStore),
            [typeof(IScheduler)] = new StandInScheduler(),
            [typeof(IFileUpload)] = new StandInFileUpload(DataStore),
            [typeof(IMyAccount)] = new StandInMyAccount(DataStore),
            [typeof(IRegistrationManager)] = new StandInRegistrationManager(DataStore),
            [typeof(IEsupport)] = new StandInEsupport(),
            [typeof(ISharedPlugin)] = new StandInSharedPlugin(DataStore),
        };

        /// <summary>The shared stand-in serving the agent contract, or null when the host has none.</summary>
        public static object Get(Type contract)
        {
            lock (Agents)
            {
                return contract != null && Agents.TryGetValue(contract, out var agent) ? agent : null;
            }
        }

        /// <summary>Lets the host serve a contract that a plug-in implements, e.g. IUIPlugin by the loaded UIPlugin.</summary>
        public static void Register(Type contract, object implementation)
        {
            lock (Agents)
            {
                Agents[contract] = implementation;
            }
        }
    }
}
