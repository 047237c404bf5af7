// Stand-in for the host's hardware diagnostics agent: answers each job through OnProgressChanged from the request it got.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using static Torritix.DordeTor.Client.DomainModel.DiagsRunningInformation;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInHardwareDiagnostics : IHardwareDiagnostics
    {
        public event EventHandler<MessageResponse> OnProgressChanged;

        /// <summary>Enumeration: the system information known here (when it was taken).</summary>
        public Task GetSystemInfoAsync(SystemInfoRequest request)
        {
            return AgentResponder.Respond(this, () => OnProgressChanged, request.RequestDetails, null, new DomainModel.SystemInformation { ModifiedDate = DateTime.Now });
        }

        public Task RunTestAsync(RunTestRequest request) => RunScripts(request.RequestDetails, request.SelectedDevices);

        public Task BSODCallAsync(BsodRequest request) => RunScripts(request.RequestDetails, request.SelectedDevices);

        public Task CancelJobAsync(RequestDetails requestDetails)
        {
            return AgentResponder.Respond(this, () => OnProgressChanged, requestDetails, null, Result(HardwareDiagsUtility.EHwDiagScanResults.CanceledByUser));
        }

        /// <summary>
        /// Reports the requested scripts as running, then their result: the hardware tests can't run on this
        /// machine, so the result is Error, never a pass.
        /// </summary>
        private Task RunScripts(RequestDetails requestDetails, List<SelectedDeviceInfo> devices)
        {
            var running = new DiagsRunningInformation
            {
                TestsRunning = new List<RunningTests>
                {
                    new RunningTests { Tests = (devices ?? new List<SelectedDeviceInfo>()).Select(d => new TestInfo { Name = d.ScriptFileName }).ToList() }
                }
            };
            return AgentResponder.Respond(this, () => OnProgressChanged, requestDetails, running, Result(HardwareDiagsUtility.EHwDiagScanResults.Error));
        }

        private static DiagsRunningInformation Result(HardwareDiagsUtility.EHwDiagScanResults result)
        {
            return new DiagsRunningInformation { Scripts = new ScriptsResult { Result = result.ToString(), ResultKey = result.ToString() } };
        }
    }
}
