// Stand-in for the host's remote support (eSupport) service agent contract (AgentContracts).
namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IEsupport
    {
        Task<bool> StartEsupportServiceAsync();
        Task<bool> StopEsupportServiceAsync();
    }
}
