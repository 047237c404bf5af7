// Stand-in for the host's software diagnostics (SRE) agent: answers each scan through ProgressEvent from the request it got.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInSreDiagnostics : ISreDiagnostics
    {
        public event EventHandler<MessageResponse> ProgressEvent;

        public Task RunCleanFileScanAsync(SoftwareScanRequest request) => Scan(request);

        public Task RunNetworkOptimizationScanAsync(SoftwareScanRequest request) => Scan(request);

        public Task RunTunePerformanceScanAsync(SoftwareScanRequest request) => Scan(request);

        public Task RunSecurityScanAsync(SoftwareScanRequest request) => Scan(request);

        public Task RunBoostPerformanceScanAsync(SoftwareScanRequest request) => Scan(request);

        /// <summary>The cancelled scan's final message: full progress, back to the caller.</summary>
        public Task CancelScanAsync(SoftwareScanRequest request)
        {
            return AgentResponder.Respond(this, () => ProgressEvent, request.RequestDetails, null, Data(request, 100, true));
        }

        /// <summary>No scan process of its own runs here, so there is nothing to end.</summary>
        public Task TerminateSoftwareDiagsProcessAsync() => Task.CompletedTask;

        /// <summary>Half-way progress, then 100 of 100 with redirect; nothing is found, as no scan can run here.</summary>
        private Task Scan(SoftwareScanRequest request)
        {
            return AgentResponder.Respond(this, () => ProgressEvent, request.RequestDetails, Data(request, 50, false), Data(request, 100, true));
        }

        private static SreResponseData Data(SoftwareScanRequest request, int value, bool isFinal)
        {
            return new SreResponseData { ScanName = request.ScanID, Command = request.Type, CurrValue = value, MaxValue = 100, IsRedirectRequired = isFinal };
        }
    }
}
