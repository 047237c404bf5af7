// Stand-in for the host's software diagnostics (SRE) agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface ISreDiagnostics
    {
        event EventHandler<MessageResponse> ProgressEvent;
        Task RunCleanFileScanAsync(SoftwareScanRequest request);
        Task RunNetworkOptimizationScanAsync(SoftwareScanRequest request);
        Task RunTunePerformanceScanAsync(SoftwareScanRequest request);
        Task RunSecurityScanAsync(SoftwareScanRequest request);
        Task RunBoostPerformanceScanAsync(SoftwareScanRequest request);
        Task CancelScanAsync(SoftwareScanRequest request);
        Task TerminateSoftwareDiagsProcessAsync();
    }
}
