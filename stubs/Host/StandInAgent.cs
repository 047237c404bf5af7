// Stand-in for the host service's agent (IAgent) that loads the plug-in: keeps event handlers and raises them by name; the scheduler raises due jobs through it.
using System.Collections.Concurrent;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInAgent : IAgent
    {
        private readonly ConcurrentDictionary<string, EventManagerHandler> _handlers = new ConcurrentDictionary<string, EventManagerHandler>();

        public StandInAgent(string serviceName)
        {
            ServiceName = serviceName;
            if (HostAgents.Get(typeof(IScheduler)) is StandInScheduler scheduler)
            {
                scheduler.Agent = this;
            }
        }

        public string ServiceName { get; }

        public void RegisterForEvent(string eventName, EventManagerHandler handler)
        {
            // A handler equal to one already registered for the event is not added again.
            _handlers.AddOrUpdate(eventName, handler, (_, existing) => existing.GetInvocationList().Contains(handler) ? existing : existing + handler);
        }

        /// <summary>
        /// Raises the named event, as the host does, with the given tag; false when nothing registered for it.
        /// </summary>
        public bool RaiseEvent(string eventName, object tag = null)
        {
            if (!_handlers.TryGetValue(eventName, out var handler))
            {
                return false;
            }

            handler(this, new EventManagerArgs { Tag = tag });
            return true;
        }
    }
}
