// Stand-in for the framework's agent terminator contract (Utilities.Contracts).
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface ITerminateAgents
    {
        /// <summary>Whether the service of the given type has an agent for the contract.</summary>
        bool IsAgentAvailableForRequestedSource(IAgent agent, EServiceType serviceType, Type agentContract);

        void UnLoadPluginsAndTerminateSubAgents(IAgent agent, EServiceType serviceType, int extensionType, List<EServiceType> disabledByRequest);
    }
}
