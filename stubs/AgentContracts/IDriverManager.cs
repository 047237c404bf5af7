// Stand-in for the host's driver manager agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IDriverManager
    {
        event EventHandler<MessageResponse> DriverProgressChangedEvent;
        Task CancelAsync(RequestDetails requestDetails, string sessionId);
        /// <summary>Scans for driver updates; answers through DriverProgressChangedEvent.</summary>
        Task ScanAsync(RequestDetails requestDetails, bool isSilent);
        /// <summary>Downloads and installs the drivers named by the install data; answers through DriverProgressChangedEvent.</summary>
        Task DownloadInstallAsync(RequestDetails requestDetails, string driverInstallData, bool isSilent);
        Task<List<RestorePointDetails>> GetFilteredRestorePointDetailsAsync();
    }
}
