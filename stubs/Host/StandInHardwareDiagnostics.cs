// Stand-in for the host's hardware diagnostics agent: answers each job through OnProgressChanged from the request it got.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using static Torritix.DordeTor.Client.DomainModel.DiagsRunningInformation;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInHardwareDiagnostics : IHardwareDiagnostics
    {
        private readonly ICentralDataStore _dataStore;

        public StandInHardwareDiagnostics(ICentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> OnProgressChanged;

        /// <summary>Enumeration: the system information known here (when it was taken); the enumeration's service state ends with it.</summary>
        public Task GetSystemInfoAsync(SystemInfoRequest request)
        {
            _dataStore.RemoveCurrentAppStateAsync(EOperationType.EnumerationService, request.RequestDetails.ScanSource);
            return AgentResponder.Respond(this, () => OnProgressChanged, AsGuiJob(request.RequestDetails), null, new DomainModel.SystemInformation { ModifiedDate = DateTime.Now });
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
            return AgentResponder.Respond(this, () => OnProgressChanged, AsGuiJob(requestDetails), running, Result(HardwareDiagsUtility.EHwDiagScanResults.Error));
        }

        /// <summary>The agent keeps a job asked for by the client's UI agent as a GUI job, and answers it as such.</summary>
        private static RequestDetails AsGuiJob(RequestDetails requestDetails)
        {
            return new RequestDetails { RequestId = requestDetails?.RequestId, LaunchContext = requestDetails?.LaunchContext ?? default, ScanSource = EScanSource.GUI };
        }

        private static DiagsRunningInformation Result(HardwareDiagsUtility.EHwDiagScanResults result)
        {
            return new DiagsRunningInformation { Scripts = new ScriptsResult { Result = result.ToString(), ResultKey = result.ToString() } };
        }
    }
}
