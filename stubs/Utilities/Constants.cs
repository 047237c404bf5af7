// Stand-in for the framework's shared constants (Utilities): registry names and paths of installed components.
namespace Torritix.DordeTor.Client.Utilities
{
    public static class Constants
    {
        /// <summary>Registry value holding a component's state, e.g. "Running".</summary>
        public const string StatusDescription = "StatusDescription";

        public const string Running = "Running";

        public const string DCFComponentRegistryPath = @"SOFTWARE\Torritix\DCF\Components";

        public const string NGAClientComponentRegistryPath = @"SOFTWARE\Torritix\NGAClient\Components";

        /// <summary>The MyTorritix desktop client is the signed program in its console folder.</summary>
        public const string MyTorritixThickClientFileExtension = ".exe";
    }
}
