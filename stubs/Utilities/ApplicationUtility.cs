// Stand-in for the framework's UI helper launcher (Utilities): runs the UI helper program and reads its answer.
using System.ComponentModel;
using System.Diagnostics;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class ApplicationUtility : IApplicationUtility
    {
        private const string UIHelperFileName = "Torritix.DordeTor.Client.UIHelper.exe";

        public (string Output, bool Status) LaunchUIHelper(string helperFolder, string arguments, bool waitForExit)
        {
            return Launch(helperFolder, arguments, waitForExit, false);
        }

        public (string Output, bool Status) LaunchShowUIHelper(string helperFolder, string arguments, bool waitForExit)
        {
            return Launch(helperFolder, arguments, waitForExit, true);
        }

        /// <summary>Not waited for, a started helper counts as success with no output.</summary>
        private static (string Output, bool Status) Launch(string helperFolder, string arguments, bool waitForExit, bool showWindow)
        {
            var startInfo = new ProcessStartInfo(Path.Combine(helperFolder, UIHelperFileName), arguments)
            {
                CreateNoWindow = !showWindow,
                RedirectStandardOutput = waitForExit,
            };
            try
            {
                using var process = Process.Start(startInfo);
                if (!waitForExit)
                {
                    return (null, true);
                }
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return (output, process.ExitCode == 0);
            }
            catch (Win32Exception)
            {
                return (null, false);
            }
        }
    }
}
