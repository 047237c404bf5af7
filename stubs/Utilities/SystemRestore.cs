// Stand-in for the framework's system restore (Utilities): restores to a restore point the host's driver manager made, logging it instead of changing this machine.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.Host;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class SystemRestore : ISystemRestore
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(SystemRestore));

        /// <summary>
        /// The restore points are those the driver manager made before its installs (kept in the data store): a known one
        /// is restored on the next restart (0); an unknown one is not restored (-1). Only logged: this machine is not changed.
        /// </summary>
        public int RestoreSystem(int restorePointId)
        {
            var dataStore = (StandInCentralDataStore)HostAgents.Get(typeof(ICentralDataStore));
            bool known;
            lock (dataStore.RestorePoints)
            {
                known = dataStore.RestorePoints.Any(r => r.RestorePointInfo?.SequenceNumber == restorePointId);
            }
            Logger.Info($"System restore to restore point {restorePointId}: {(known ? "restored on the next restart (logged only)" : "no such restore point")}.");
            return known ? 0 : -1;
        }
    }
}
