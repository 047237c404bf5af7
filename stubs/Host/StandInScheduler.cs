// Stand-in for the host's scheduler agent: keeps the registered jobs and raises each one's event on the host's agent when it is due.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Host
{
    /// <summary>
    /// A job is due its interval (plus the delay) after it is registered, and again each interval after it was raised.
    /// A system-event job watches the free space of this machine's system drive (in MB, as the plug-in measures it)
    /// against its disk-space threshold, and is raised each time its condition comes to hold.
    /// </summary>
    public class StandInScheduler : IScheduler
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(StandInScheduler));

        private readonly Dictionary<string, Job> _jobs = new Dictionary<string, Job>();

        private readonly Timer _timer;

        public StandInScheduler()
        {
            _timer = new Timer(_ => RaiseDueJobs(DateTime.Now), null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(5));
        }

        /// <summary>The host's agent that loaded the plug-ins: the jobs' events are raised on it.</summary>
        public StandInAgent Agent { get; set; }

        public Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration configuration, string eventName, decimal delayInMinutes = 0, bool runAtOnce = true)
        {
            lock (_jobs)
            {
                _jobs[eventName] = new Job { Configuration = configuration, Due = DateTime.Now.AddMinutes((double)delayInMinutes + configuration.TimeIntervalInMinutes) };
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

        /// <summary>When the registered job is next due by its interval; null when no such job is registered.</summary>
        public DateTime? DueTime(string eventName)
        {
            lock (_jobs)
            {
                return _jobs.TryGetValue(eventName, out var job) ? job.Due : null;
            }
        }

        /// <summary>Raises the event of every job that is due at the given time, as the host's clock does.</summary>
        public void RaiseDueJobs(DateTime now)
        {
            var due = new List<string>();
            lock (_jobs)
            {
                // Measured only when a system-event job is registered.
                var freeSpace = new Lazy<double>(() => new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory) is { Length: > 0 } root ? root : "/").AvailableFreeSpace / (1024.0 * 1024));
                foreach (var (eventName, job) in _jobs)
                {
                    if (job.Configuration.PrimaryTriggerCondition == PrimaryTriggerCondition.SystemEvent)
                    {
                        bool holds = job.Configuration.SecondaryTriggerConditions?.Any(condition => condition is SecondaryTriggerCondition.DiskSizeReduced or SecondaryTriggerCondition.FreeDiskSpaceLess
                            ? freeSpace.Value < job.Configuration.DiskSpace
                            : freeSpace.Value > job.Configuration.DiskSpace) ?? false;
                        if (holds && !job.Held)
                        {
                            due.Add(eventName);
                        }
                        job.Held = holds;
                    }
                    else if (job.Due <= now)
                    {
                        due.Add(eventName);
                        job.Due = now.AddMinutes(Math.Max(1, job.Configuration.TimeIntervalInMinutes));
                    }
                }
            }

            foreach (string eventName in due)
            {
                Logger.Info($"Scheduled job {eventName} is due.");
                try
                {
                    Agent?.RaiseEvent(eventName);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Scheduled job {eventName} failed: {ex}");
                }
            }
        }

        private sealed class Job
        {
            public SchedulerConfiguration Configuration { get; set; }

            public DateTime Due { get; set; }

            /// <summary>Whether a system-event job's condition held at the last check.</summary>
            public bool Held { get; set; }
        }
    }
}
