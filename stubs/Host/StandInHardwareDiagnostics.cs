// Stand-in for the host's hardware diagnostics agent: enumerates this machine's devices and tests the requested ones, answering each job through OnProgressChanged.
using System.Text.RegularExpressions;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DiagsHelper;
using Torritix.DordeTor.Client.DomainModel;
using static Torritix.DordeTor.Client.DomainModel.DiagsRunningInformation;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInHardwareDiagnostics : IHardwareDiagnostics
    {
        /// <summary>How long the test of one device takes here.</summary>
        private static readonly TimeSpan TestDuration = TimeSpan.FromMilliseconds(150);

        private readonly StandInCentralDataStore _dataStore;

        /// <summary>The scans running now, by request id, each with what ends it early.</summary>
        private readonly Dictionary<string, CancellationTokenSource> _runningScans = new Dictionary<string, CancellationTokenSource>();

        public StandInHardwareDiagnostics(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> OnProgressChanged;

        /// <summary>Enumeration: this machine's devices (when they were taken); the enumeration's service state ends with it.</summary>
        public Task GetSystemInfoAsync(SystemInfoRequest request)
        {
            _dataStore.RemoveCurrentAppStateAsync(EOperationType.EnumerationService, request.RequestDetails.ScanSource);
            return AgentResponder.Respond(this, () => OnProgressChanged, AsGuiJob(request.RequestDetails), null, new DomainModel.SystemInformation { ModifiedDate = DateTime.Now, Devices = Enumerate() });
        }

        public Task RunTestAsync(RunTestRequest request) => RunScripts(request.RequestDetails, request.SelectedDevices);

        public Task BSODCallAsync(BsodRequest request) => RunScripts(request.RequestDetails, request.SelectedDevices);

        /// <summary>Ends the running scans; each answers on its own request as canceled by the user.</summary>
        public Task CancelJobAsync(RequestDetails requestDetails)
        {
            lock (_runningScans)
            {
                foreach (var scan in _runningScans.Values)
                {
                    scan.Cancel();
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports the requested scripts as running, tests each requested device (a script without a device tests
        /// every device of this machine), then answers the tested devices and the result: passed, or Error with an
        /// alert stored for each requested device this machine does not have.
        /// </summary>
        private Task RunScripts(RequestDetails requestDetails, List<SelectedDeviceInfo> devices)
        {
            var job = AsGuiJob(requestDetails);
            var requested = devices ?? new List<SelectedDeviceInfo>();
            var machine = Enumerate();
            var tested = requested.SelectMany(d => string.IsNullOrEmpty(d.DeviceId) ? machine : new List<string> { d.DeviceId }).Distinct().ToList();
            var cancel = new CancellationTokenSource();
            lock (_runningScans)
            {
                _runningScans[job.RequestId ?? string.Empty] = cancel;
            }
            return Task.Run(async () =>
            {
                Raise(job, 50, new DiagsRunningInformation { TestsRunning = new List<RunningTests> { Tests(requested.Select(d => d.ScriptFileName)) } });
                try
                {
                    await Task.Delay(TestDuration * tested.Count, cancel.Token);
                }
                catch (OperationCanceledException)
                {
                    Raise(job, 100, null, new ErrorDetails { Code = (int)ERestErrorCodes.HARDWARE_DIAGS_SCAN_CANCELED, Description = "Hardware scan canceled by the user" });
                    return;
                }
                finally
                {
                    lock (_runningScans)
                    {
                        _runningScans.Remove(job.RequestId ?? string.Empty);
                    }
                }
                var failed = requested.Where(d => !string.IsNullOrEmpty(d.DeviceId) && !machine.Contains(d.DeviceId)).ToList();
                failed.ForEach(StoreAlert);
                var result = failed.Count == 0 ? HardwareDiagsUtility.EHwDiagScanResults.ScanSuccess : HardwareDiagsUtility.EHwDiagScanResults.Error;
                Raise(job, 100, new DiagsRunningInformation { TestsRunning = new List<RunningTests> { Tests(tested) }, Scripts = Result(result) });
            });
        }

        /// <summary>The alert the host's diagnostics keep for a failed test: the device as the event, the script as the commodity.</summary>
        private void StoreAlert(SelectedDeviceInfo device)
        {
            lock (_dataStore.Alerts)
            {
                _dataStore.Alerts.Add(new AlertDetails
                {
                    TrapId = _dataStore.Alerts.Select(a => a.TrapId).DefaultIfEmpty(0).Max() + 1,
                    EventId = device.DeviceId,
                    Commodity = device.ScriptFileName,
                    EventSource = EEventSource.HardwareDiagnostics,
                    ModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    AlertRecommendations = new AlertRecommendations(),
                });
            }
        }

        private void Raise(RequestDetails job, int progress, IResponseData data, ErrorDetails error = null)
        {
            OnProgressChanged?.Invoke(this, new MessageResponse { RequestDetails = new List<RequestDetails> { job }, Progress = progress, ResponseData = data, ErrorDetails = error });
        }

        /// <summary>
        /// This machine's devices, by the names Linux gives them: processors, and the disks, network adapters and
        /// PCI devices that are hardware (not loop devices or virtual interfaces).
        /// </summary>
        private static List<string> Enumerate()
        {
            static IEnumerable<string> Entries(string dir) => Directory.Exists(dir) ? new DirectoryInfo(dir).GetFileSystemInfos().Select(e => e.Name).OrderBy(name => name, StringComparer.Ordinal) : Enumerable.Empty<string>();
            return Entries("/sys/devices/system/cpu").Where(name => Regex.IsMatch(name, @"^cpu\d+$"))
                .Concat(Entries("/sys/block").Where(name => Directory.Exists(Path.Combine("/sys/block", name, "device"))))
                .Concat(Entries("/sys/class/net").Where(name => Directory.Exists(Path.Combine("/sys/class/net", name, "device"))))
                .Concat(Entries("/sys/bus/pci/devices"))
                .ToList();
        }

        private static RunningTests Tests(IEnumerable<string> names)
        {
            return new RunningTests { Tests = names.Select(name => new TestInfo { Name = name }).ToList() };
        }

        /// <summary>The agent keeps a job asked for by the client's UI agent as a GUI job, and answers it as such.</summary>
        private static RequestDetails AsGuiJob(RequestDetails requestDetails)
        {
            return new RequestDetails { RequestId = requestDetails?.RequestId, LaunchContext = requestDetails?.LaunchContext ?? default, ScanSource = EScanSource.GUI };
        }

        private static ScriptsResult Result(HardwareDiagsUtility.EHwDiagScanResults result)
        {
            return new ScriptsResult { Result = result.ToString(), ResultKey = result.ToString() };
        }
    }
}
