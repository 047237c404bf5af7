// Stand-in for the host's hardware diagnostics agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IHardwareDiagnostics
    {
        event EventHandler<MessageResponse> OnProgressChanged;
        Task GetSystemInfoAsync(SystemInfoRequest request);
        Task RunTestAsync(RunTestRequest request);
        Task BSODCallAsync(BsodRequest request);
        Task CancelJobAsync(RequestDetails requestDetails);
    }
}
