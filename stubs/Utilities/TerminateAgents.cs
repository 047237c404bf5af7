// Stand-in for the framework's agent terminator (Utilities).
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.ServiceRegistry;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class TerminateAgents : ITerminateAgents
    {
        private readonly IPluginResolver _pluginResolver;

        public TerminateAgents(IPluginResolver pluginResolver)
        {
            _pluginResolver = pluginResolver;
        }

        public bool IsAgentAvailableForRequestedSource(IAgent agent, EServiceType serviceType, Type agentContract)
        {
            return _pluginResolver.GetExternalPlugin(agent, agentContract, serviceType) != null;
        }

        /// <summary>The host's agents run inside the host's own process here: there are no sub-agent processes to end.</summary>
        public void UnLoadPluginsAndTerminateSubAgents(IAgent agent, EServiceType serviceType, int extensionType, List<EServiceType> disabledByRequest)
        {
        }
    }
}
