// Stand-in for the framework's agent service state (Utilities.Contracts).
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public enum EServiceRunningStatus
    {
        NotRunning,
        Running,
    }
}
