// Stand-in for the framework's message tracker contract (Utilities.Contracts): time-outs for jobs awaiting progress.
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface IMessageTracker
    {
        /// <summary>Calls onTimeout when no progress is reported for the key within the given seconds.</summary>
        void Register(EMessageTrackerkey key, Action onTimeout, int timeoutInSeconds);

        /// <summary>Progress was reported: the time-out starts again.</summary>
        void ResetProgress(EMessageTrackerkey key);

        /// <summary>Stops tracking the key.</summary>
        void UnRegister(EMessageTrackerkey key);

        bool IsMessageTrackerKeyRegistered(EMessageTrackerkey key);
    }
}
