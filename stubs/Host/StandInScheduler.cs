// Stand-in for the host's scheduler agent: keeps the registered jobs; the host (or a test) raises a due job's event on the agent.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInScheduler : IScheduler
    {
        private readonly Dictionary<string, SchedulerConfiguration> _jobs = new Dictionary<string, SchedulerConfiguration>();

        public Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration configuration, string eventName, decimal delayInMinutes = 0, bool runAtOnce = true)
        {
            lock (_jobs)
            {
                _jobs[eventName] = configuration;
            }
            return Task.FromResult(true);
        }

        public Task<bool> UnRegisterAsync(string eventName)
        {
            lock (_jobs)
            {
                return Task.FromResult(_jobs.Remove(eventName));
            }
        }

        public Task<bool> IsScheduledCriteriaAvailableAsync(string eventName)
        {
            lock (_jobs)
            {
                return Task.FromResult(_jobs.ContainsKey(eventName));
            }
        }
    }
}
