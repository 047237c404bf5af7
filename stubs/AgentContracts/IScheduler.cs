// Stand-in for the host's scheduler agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IScheduler
    {
        /// <summary>Registers (or replaces) the job; the host raises the job's event name on the agent when it is due.</summary>
        Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration configuration, string eventName, decimal delayInMinutes = 0, bool runAtOnce = true);
        Task<bool> UnRegisterAsync(string eventName);
        Task<bool> IsScheduledCriteriaAvailableAsync(string eventName);
    }
}
