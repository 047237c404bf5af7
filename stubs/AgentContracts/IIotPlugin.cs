// Stand-in for the host's IoT (remote support connection) agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IIotPlugin
    {
        event EventHandler<MessageResponse> ResponseEvent;
        Task IotScanReadinessAsync(string requestId);
        Task<string> GetIotScanNameAsync();
        Task<List<string>> GetParmsDetailsAsync();
        Task<string> GetIotCmdNameOnTncSelectionAsync(bool isAccepted);
        Task<string> GetPageNameOnNotificationClickAsync();
        Task CancelSoftwareScanAsync();
        Task HandleUICloseAsync();
        Task SendErrorMessageBackToIot();
        Task SendErrorResponseforUnavailablePupAsync();
        Task SendDriverErrorDetailstoDTCAsync();
        Task SendIotHWRemediationStatusAsync(IotCaseCreationStatus status, string caseNumber);
        Task<bool> SendSystemRestoreD2CAsync(CommandResult commandResult);
    }
}
