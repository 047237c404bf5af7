// Stand-in for the framework's message tracker (Utilities.Contracts): one timer per tracked key.
using System.Collections.Concurrent;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public class MessageTracker : IMessageTracker
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(MessageTracker));

        private readonly ConcurrentDictionary<EMessageTrackerkey, (Timer Timer, int TimeoutInSeconds)> _timers = new ConcurrentDictionary<EMessageTrackerkey, (Timer, int)>();

        public void Register(EMessageTrackerkey key, Action onTimeout, int timeoutInSeconds)
        {
            UnRegister(key);
            var timer = new Timer(_ =>
            {
                if (_timers.TryRemove(key, out var entry))
                {
                    entry.Timer.Dispose();
                    _logger.Info($"Timer {Names(key)} timed out after {timeoutInSeconds} s.");
                    onTimeout();
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            _timers[key] = (timer, timeoutInSeconds);
            timer.Change(TimeSpan.FromSeconds(timeoutInSeconds), Timeout.InfiniteTimeSpan);
            _logger.Info($"Timer {Names(key)} registered ({timeoutInSeconds} s).");
        }

        public void ResetProgress(EMessageTrackerkey key)
        {
            if (_timers.TryGetValue(key, out var entry))
            {
                entry.Timer.Change(TimeSpan.FromSeconds(entry.TimeoutInSeconds), Timeout.InfiniteTimeSpan);
            }
        }

        public void UnRegister(EMessageTrackerkey key)
        {
            if (_timers.TryRemove(key, out var entry))
            {
                entry.Timer.Dispose();
                _logger.Info($"Timer {Names(key)} unregistered.");
            }
        }

        /// <summary>Every name of the key: several names share one timer.</summary>
        private static string Names(EMessageTrackerkey key) => string.Join("/", Enum.GetNames<EMessageTrackerkey>().Where(name => Enum.Parse<EMessageTrackerkey>(name) == key));

        public bool IsMessageTrackerKeyRegistered(EMessageTrackerkey key)
        {
            return _timers.ContainsKey(key);
        }
    }
}
