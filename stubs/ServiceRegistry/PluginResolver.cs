// Stand-in for the framework's plug-in resolver (ServiceRegistry): serves the host's agent stand-ins.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Host;

namespace Torritix.DordeTor.Client.ServiceRegistry
{
    public class PluginResolver : IPluginResolver
    {
        public object GetInternalPlugin(IAgent agent, Type contract)
        {
            return HostAgents.Get(contract);
        }

        /// <summary>
        /// All services run in this one process here, so every service type serves the same agent.
        /// </summary>
        public object GetExternalPlugin(IAgent agent, Type contract, EServiceType serviceType)
        {
            return HostAgents.Get(contract);
        }
    }
}
