// Stand-in for the host's software diagnostics (SRE) agent: runs each scan where it can look on this machine, answers through ProgressEvent from the request it got and keeps what each scan did in the data store.
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Host
{
    /// <summary>
    /// Changes nothing on this machine. Clean files counts the temporary files and their size, tune performance the
    /// programs started at log-in; network and security have nothing here to look at and find nothing. Each scan is
    /// kept (its kind, time, source and what it found); a fix of PUP groups keeps the groups fixed and the safe-listed ones.
    /// </summary>
    public class StandInSreDiagnostics : ISreDiagnostics
    {
        /// <summary>The host's agent takes minutes: each scan is held open this long after its half-way progress, so that a cancel can reach it.</summary>
        private static readonly TimeSpan ScanTime = TimeSpan.FromSeconds(1);

        private readonly ILogger _logger = LogManager.GetLogger(typeof(StandInSreDiagnostics));

        private readonly StandInCentralDataStore _dataStore;

        /// <summary>Cancelled (and replaced) by a cancel: every scan running then ends.</summary>
        private CancellationTokenSource _cancel = new CancellationTokenSource();

        public StandInSreDiagnostics(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> ProgressEvent;

        public Task RunCleanFileScanAsync(SoftwareScanRequest request) => Scan(request, LookAtTemporaryFiles, KeepCleanFiles);

        public Task RunNetworkOptimizationScanAsync(SoftwareScanRequest request) => Scan(request, found => { }, KeepOptimizeNetwork);

        public Task RunTunePerformanceScanAsync(SoftwareScanRequest request) => Scan(request, LookAtStartupPrograms, KeepTunePerformance);

        public Task RunSecurityScanAsync(SoftwareScanRequest request) => Scan(request, found => { }, KeepSecurity);

        /// <summary>Boost performance is clean files and tune performance together.</summary>
        public Task RunBoostPerformanceScanAsync(SoftwareScanRequest request) => Scan(request,
            found => { LookAtTemporaryFiles(found); LookAtStartupPrograms(found); },
            (scan, found, status) => { KeepCleanFiles(scan, found, status); KeepTunePerformance(scan, found, status); });

        /// <summary>Ends the scans in progress (kept as cancelled, with no answer of their own) and answers the cancel at full progress.</summary>
        public Task CancelScanAsync(SoftwareScanRequest request)
        {
            Interlocked.Exchange(ref _cancel, new CancellationTokenSource()).Cancel();
            return AgentResponder.Respond(this, () => ProgressEvent, request.RequestDetails, null, Data(request, 100, true));
        }

        /// <summary>No scan process of its own runs here, so there is nothing to end.</summary>
        public Task TerminateSoftwareDiagsProcessAsync() => Task.CompletedTask;

        /// <summary>
        /// Half-way progress, then it looks, holds the scan open and, unless cancelled meanwhile, keeps it and answers
        /// 100 of 100 with redirect and what it found.
        /// </summary>
        private Task Scan(SoftwareScanRequest request, Action<SreResponseData> look, Action<SoftwareScanRequest, SreResponseData, string> keep)
        {
            var cancel = Volatile.Read(ref _cancel).Token;
            var details = new List<RequestDetails> { request.RequestDetails };
            return Task.Run(() =>
            {
                ProgressEvent?.Invoke(this, new MessageResponse { RequestDetails = details, Progress = 50, ResponseData = Data(request, 50, false) });
                var found = Data(request, 100, true);
                look(found);
                bool cancelled = cancel.WaitHandle.WaitOne(ScanTime);
                keep(request, found, cancelled ? "Cancelled" : "CompleteWithSuccess");
                if (!cancelled)
                {
                    ProgressEvent?.Invoke(this, new MessageResponse { RequestDetails = details, Progress = 100, ResponseData = found });
                }
            });
        }

        private static SreResponseData Data(SoftwareScanRequest request, int value, bool isFinal)
        {
            return new SreResponseData { ScanName = request.ScanID, Command = request.Type, CurrValue = value, MaxValue = 100, IsRedirectRequired = isFinal };
        }

        /// <summary>The files under the temporary folder and their size; none is deleted here.</summary>
        private static void LookAtTemporaryFiles(SreResponseData found)
        {
            var files = new DirectoryInfo(Path.GetTempPath()).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 }).ToList();
            found.ScannedFiles = files.Count;
            found.ScannedSpace = Math.Round(files.Sum(f => f.Length) / (1024.0 * 1024.0), 2);
        }

        /// <summary>The programs started at log-in (autostart entries of the user and of the system); none is changed here.</summary>
        private static void LookAtStartupPrograms(SreResponseData found)
        {
            string[] folders = { Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart"), "/etc/xdg/autostart" };
            found.OptimizationsAvailable = folders.Where(Directory.Exists).Sum(folder => Directory.GetFiles(folder, "*.desktop").Length);
        }

        private static string Diy(SoftwareScanRequest request) => request.ScanID?.StartsWith("DIY") == true ? request.ScanID : null;

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        private void KeepCleanFiles(SoftwareScanRequest request, SreResponseData found, string status)
        {
            if (request.Type == "Fix")
            {
                _logger.Info($"Asked to delete {found.ScannedFiles} temporary files ({found.ScannedSpace} MB): a stand-in deletes nothing on this machine.");
            }
            lock (_dataStore.CleanFiles)
            {
                _dataStore.CleanFiles.Add(new CleanFile
                {
                    Id = _dataStore.CleanFiles.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1,
                    DIY = Diy(request),
                    ScanSource = request.RequestDetails.ScanSource.ToString(),
                    ScanType = request.Type ?? "Scan",
                    Status = status,
                    ModifiedTime = Now,
                    ScannedFiles = found.ScannedFiles,
                    PotentialRecoveryInMB = found.ScannedSpace,
                });
            }
        }

        private void KeepTunePerformance(SoftwareScanRequest request, SreResponseData found, string status)
        {
            lock (_dataStore.TunePerformances)
            {
                _dataStore.TunePerformances.Add(new TunePerformance
                {
                    Id = _dataStore.TunePerformances.Select(t => t.Id).DefaultIfEmpty(0).Max() + 1,
                    DIY = Diy(request),
                    ScanSource = request.RequestDetails.ScanSource.ToString(),
                    ScanType = request.Type ?? "Scan",
                    Status = status,
                    ModifiedTime = Now,
                    OptimizationsAvailable = found.OptimizationsAvailable,
                });
            }
        }

        /// <summary>The optimize network scan is kept as such; the network troubleshooters (DIY1, DIY20, their rechecks, ...) as DIY network details.</summary>
        private void KeepOptimizeNetwork(SoftwareScanRequest request, SreResponseData found, string status)
        {
            if (request.ScanID != EApiMessageId.OptimizeNetwork.ToString())
            {
                lock (_dataStore.DIYNetworkDetails)
                {
                    _dataStore.DIYNetworkDetails.Add(new DIYNetworkDetails { DIYType = request.ScanID, Status = status, ModifiedTime = Now });
                }
                return;
            }
            lock (_dataStore.OptimizeNetworks)
            {
                _dataStore.OptimizeNetworks.Add(new OptimizeNetwork
                {
                    Id = _dataStore.OptimizeNetworks.Select(o => o.Id).DefaultIfEmpty(0).Max() + 1,
                    ScanSource = request.RequestDetails.ScanSource.ToString(),
                    ScanType = request.Type ?? "Scan",
                    Status = status,
                    ModifiedTime = Now,
                });
            }
        }

        /// <summary>
        /// A scan finds no PUP group here. A fix (the request's FixParam) keeps the groups fixed with it; as nothing is
        /// removed from this machine they stay found, as do the groups the user keeps (Ignore), safe-listed by the caller.
        /// </summary>
        private void KeepSecurity(SoftwareScanRequest request, SreResponseData found, string status)
        {
            bool isFix = request.FixParam != null;
            lock (_dataStore.AntiViruses)
            {
                var scan = new AntiVirus
                {
                    Id = _dataStore.AntiViruses.Select(a => a.Id).DefaultIfEmpty(0).Max() + 1,
                    DIY = Diy(request),
                    ScanSource = request.RequestDetails.ScanSource.ToString(),
                    ScanType = isFix ? "Fix" : request.Type ?? "Scan",
                    Status = status,
                    ModifiedTime = Now,
                };
                _dataStore.AntiViruses.Add(scan);
                if (!isFix || status == "Cancelled")
                {
                    return;
                }
                _logger.Info($"Asked to remove the PUP groups {string.Join(", ", request.FixParam)}: a stand-in removes nothing from this machine.");
                _dataStore.AntiVirusFixes[scan.Id] = request.FixParam.Select(group => new AntiVirusDetails { Group = group }).ToList();
                _dataStore.PupGroups.AddRange((request.Ignore ?? new List<string>()).Where(name => !_dataStore.PupGroups.Any(group => group.Name == name)).Select(name => new PupGroup { Name = name }));
            }
        }
    }
}
