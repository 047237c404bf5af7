// Stand-in for the framework's process helper contract (Utilities.Contracts).
namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface IProcessUtility
    {
        /// <summary>Restarts the machine after the given delay in seconds.</summary>
        void RestartSystem(string delaySeconds);
    }
}
