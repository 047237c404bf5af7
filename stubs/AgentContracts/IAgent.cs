// Stand-in for the host's agent contract (AgentContracts): the service that loads the plug-in.
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IAgent
    {
        string ServiceName { get; }

        /// <summary>Calls the handler each time the host raises the named event.</summary>
        void RegisterForEvent(string eventName, EventManagerHandler handler);
    }
}
