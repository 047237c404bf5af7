// Stand-in for the host's driver manager agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IDriverManager
    {
        event EventHandler<MessageResponse> DriverProgressChangedEvent;
        Task CancelAsync(RequestDetails requestDetails, string sessionId);
        Task<List<RestorePointDetails>> GetFilteredRestorePointDetailsAsync();
    }
}
