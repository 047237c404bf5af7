// Stand-in for the framework's process launch arguments (Utilities).
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class LaunchProcessArguments : ILaunchProcessArguments
    {
        public string ExePath { get; set; }

        public string Arguments { get; set; }

        public bool WaitForExit { get; set; }

        public bool NoWindow { get; set; }
    }
}
