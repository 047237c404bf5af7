// Stand-in for the framework's process helper (Utilities): logs a restart request instead of restarting this machine.
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class ProcessUtility : IProcessUtility
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ProcessUtility));

        public void RestartSystem(string delaySeconds)
        {
            Logger.Info($"Restart of the system requested in {int.Parse(delaySeconds)} seconds (logged only; a stand-in never restarts this machine)");
        }
    }
}
