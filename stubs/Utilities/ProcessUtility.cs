// Stand-in for the framework's process helper (Utilities): restarts the machine through shutdown.
using System.Diagnostics;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class ProcessUtility : IProcessUtility
    {
        /// <summary>Windows' shutdown takes the delay in seconds; the Linux one takes whole minutes, so it is rounded up.</summary>
        public void RestartSystem(string delaySeconds)
        {
            int seconds = int.Parse(delaySeconds);
            string arguments = OperatingSystem.IsWindows() ? $"/r /t {seconds}" : $"-r +{(seconds + 59) / 60}";
            Process.Start("shutdown", arguments);
        }
    }
}
