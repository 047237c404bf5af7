// Stand-in for the framework's system restore (Utilities).
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class SystemRestore : ISystemRestore
    {
        /// <summary>
        /// Windows System Restore does not exist on this machine, so no restore point can be applied:
        /// every request answers -1 (not restored).
        /// </summary>
        public int RestoreSystem(int restorePointId)
        {
            return -1;
        }
    }
}
