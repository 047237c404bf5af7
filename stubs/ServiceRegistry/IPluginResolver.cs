// Stand-in for the framework's plug-in resolver contract (ServiceRegistry).
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.ServiceRegistry
{
    public interface IPluginResolver
    {
        /// <summary>The host's agent that implements the contract, for a plug-in of the same service.</summary>
        object GetInternalPlugin(IAgent agent, Type contract);

        /// <summary>The agent that implements the contract in the service of the given type.</summary>
        object GetExternalPlugin(IAgent agent, Type contract, EServiceType serviceType);
    }
}
