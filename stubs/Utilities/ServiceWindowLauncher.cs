// Stand-in for the framework's process launcher (Utilities): starts programs for the user; a
// request to start the shutdown program is only logged.
using System.ComponentModel;
using System.Diagnostics;
using Torritix.DordeTor.Client.Logger;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        private const string AppWireProcessName = "DordeTorAppWire";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ServiceWindowLauncher));

        public int StartProcess(string fileName, string arguments, bool waitForExit = false, string workingDirectory = null, IDictionary<string, string> environment = null)
        {
            if (string.Equals(Path.GetFileNameWithoutExtension(fileName), "shutdown", StringComparison.OrdinalIgnoreCase))
            {
                Logger.Info($"Restart of the system requested ({fileName} {arguments}; logged only; a stand-in never restarts this machine)");
                return 0;
            }
            var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty) { WorkingDirectory = workingDirectory ?? string.Empty };
            foreach (var variable in environment ?? new Dictionary<string, string>())
            {
                startInfo.Environment[variable.Key] = variable.Value;
            }
            using var process = Process.Start(startInfo);
            if (!waitForExit)
            {
                return 0;
            }
            process.WaitForExit();
            return process.ExitCode;
        }

        public bool LaunchProcessAndReadStdOutput(ILaunchProcessArguments launchArguments, string processName = "")
        {
            var startInfo = new ProcessStartInfo(launchArguments.ExePath, launchArguments.Arguments ?? string.Empty)
            {
                CreateNoWindow = launchArguments.NoWindow,
                RedirectStandardOutput = launchArguments.WaitForExit,
            };
            try
            {
                using var process = Process.Start(startInfo);
                if (!launchArguments.WaitForExit)
                {
                    return true;
                }
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Logger.Info($"{processName} {launchArguments.ExePath} exited with {process.ExitCode}: {output}");
                return process.ExitCode == 0;
            }
            catch (Win32Exception ex)
            {
                Logger.Error($"{processName} {launchArguments.ExePath} could not start: {ex.Message}");
                return false;
            }
        }

        public void LaunchUWP(string packageFamilyName, string applicationId, string arguments)
        {
            Process.Start(new ProcessStartInfo($@"shell:AppsFolder\{packageFamilyName}!{applicationId}", arguments) { UseShellExecute = true });
        }

        /// <summary>Whether this process runs with administrator (root) rights.</summary>
        public bool CheckAdminPrivilegesForCurrentUser()
        {
            return Environment.IsPrivilegedProcess;
        }

        public bool ValidateIfUserIsAdmin()
        {
            return CheckAdminPrivilegesForCurrentUser();
        }

        /// <summary>Whether an app wire process runs as root (real user id 0 in its /proc status).</summary>
        public bool CheckDordeTorAppWireElevated()
        {
            return Process.GetProcessesByName(AppWireProcessName).Any(process =>
                File.ReadLines($"/proc/{process.Id}/status").Any(line => line.StartsWith("Uid:")
                    && line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1] == "0"));
        }
    }
}
