// Stand-in for the framework's process launch arguments contract (Utilities.Contracts).
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface ILaunchProcessArguments
    {
        string ExePath { get; set; }

        string Arguments { get; set; }

        bool WaitForExit { get; set; }

        bool NoWindow { get; set; }
    }
}
