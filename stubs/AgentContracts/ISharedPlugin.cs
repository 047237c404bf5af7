// Stand-in for the host's shared plug-in agent contract (AgentContracts).
namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface ISharedPlugin
    {
        Task<bool> IsAutoUpgradeAllowedAsync();
    }
}
