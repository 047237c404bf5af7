// Stand-in for the host's driver manager agent: scans against the driver server's catalog, installs what is asked, answers through DriverProgressChangedEvent and serves the stored restore points.
using System.Globalization;
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInDriverManager : IDriverManager
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(StandInDriverManager));

        private readonly StandInCentralDataStore _dataStore;

        /// <summary>The install running now (one at a time) and the way to cancel it; null when none runs.</summary>
        private (RequestDetails Request, CancellationTokenSource Cancel)? _running;

        public StandInDriverManager(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> DriverProgressChangedEvent;

        /// <summary>What the driver server offers this machine (Host/DriverCatalog.json, copied beside the assembly; a test may change it).</summary>
        public List<DriverScanDetails> Catalog { get; } =
            JsonSerializer.Deserialize<List<DriverScanDetails>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DriverCatalog.json")));

        /// <summary>How long downloading the drivers of an install takes (the time a cancel has to stop it).</summary>
        public TimeSpan DownloadTime { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Cancels the install that is running: it answers on its own request, cancelled. With none running, the cancel's
        /// own request gets the cancelled final message.
        /// </summary>
        public Task CancelAsync(RequestDetails requestDetails, string sessionId)
        {
            var running = _running;
            if (running != null)
            {
                Logger.Info($"Cancelling install {running.Value.Request.RequestId}.");
                running.Value.Cancel.Cancel();
                return Task.CompletedTask;
            }
            var cancelled = new DriverUpdateProgressResponse { PercentageCompleted = 100, IsFinalResponse = true, IsCancelled = true };
            return AgentResponder.Respond(this, () => DriverProgressChangedEvent, requestDetails, null, cancelled);
        }

        /// <summary>
        /// Scan: the updates found are the catalog's drivers not installed yet; the scan and what it found are recorded in the data store.
        /// </summary>
        public Task ScanAsync(RequestDetails requestDetails, bool isSilent)
        {
            List<DriverScanDetails> found;
            lock (_dataStore.DriverScans)
            {
                var installed = _dataStore.DriverInstalls.Where(i => i.InstallationStatus == EDriverInstallationStatus.InstallationCompletedSuccessfully)
                    .Select(i => i.DriverScanDetails?.DriverId).ToHashSet();
                long recordId = _dataStore.DriverScanDetails.Select(d => d.RecordID).DefaultIfEmpty().Max();
                var scan = new DriverScan
                {
                    ID = _dataStore.DriverScans.Select(s => s.ID).DefaultIfEmpty().Max() + 1,
                    ScanType = requestDetails.ScanSource,
                    LaunchContext = requestDetails.LaunchContext,
                    ModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                };
                found = Catalog.Where(d => !installed.Contains(d.DriverId)).Select(d =>
                {
                    var record = JsonSerializer.Deserialize<DriverScanDetails>(JsonSerializer.Serialize(d));
                    record.RecordID = ++recordId;
                    record.DriverScan = scan;
                    return record;
                }).ToList();
                scan.Status = found.Count > 0 ? EDriverScanStatus.UpdateAvailable : EDriverScanStatus.Complete;
                scan.AvailableDriversForUpdate = found.Count;
                _dataStore.DriverScans.Add(scan);
                _dataStore.DriverScanDetails.AddRange(found);
            }
            return AgentResponder.Respond(this, () => DriverProgressChangedEvent, requestDetails, new DriverUpdateProgressResponse { PercentageCompleted = 50 },
                new DriverUpdateProgressResponse { PercentageCompleted = 100, IsFinalResponse = true, DriverDetails = found });
        }

        /// <summary>
        /// Install of the requested drivers (a JSON list of {"DriverID"} or one plug-in id): each is reported downloading, then
        /// installed (kept in the data store under a new restore point) or, when the catalog does not hold it, failed. The last
        /// progress message reports every driver's end, then the final one follows. A cancel while downloading ends each cancelled.
        /// </summary>
        public Task DownloadInstallAsync(RequestDetails requestDetails, string driverInstallData, bool isSilent)
        {
            var ids = driverInstallData?.TrimStart().StartsWith('[') == true
                ? JsonSerializer.Deserialize<List<JsonElement>>(driverInstallData).Select(d => d.GetProperty("DriverID").GetString()).ToList()
                : new List<string> { driverInstallData };
            var drivers = ids.Select(id => (Id: id, Driver: Catalog.FirstOrDefault(d => d.DriverId == id || string.Equals(d.PluginId, id, StringComparison.OrdinalIgnoreCase)))).ToList();
            var cancel = new CancellationTokenSource();
            _running = (requestDetails, cancel);
            return Task.Run(async () =>
            {
                try
                {
                    Raise(requestDetails, Progress(EDriverProgressStage.Downloading, drivers.Select(d => (d.Id, d.Driver, EDriverInstallationStatus.DownloadingUpdates)), false));
                    bool cancelled = false;
                    try
                    {
                        await Task.Delay(DownloadTime, cancel.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        cancelled = true;
                    }
                    var ended = drivers.Select(d => (d.Id, d.Driver, cancelled ? EDriverInstallationStatus.DriverInstallationCancelled
                        : d.Driver == null ? EDriverInstallationStatus.ErrorDriverInstallation : EDriverInstallationStatus.InstallationCompletedSuccessfully)).ToList();
                    if (!cancelled)
                    {
                        Keep(requestDetails, ended.Where(d => d.Driver != null).Select(d => d.Driver).ToList());
                    }
                    Raise(requestDetails, Progress(EDriverProgressStage.Installing, ended, false));
                    var final = Progress(EDriverProgressStage.Installing, ended, true);
                    final.IsCancelled = cancelled;
                    Raise(requestDetails, final);
                }
                finally
                {
                    _running = null;
                }
            });
        }

        /// <summary>The restore points known to the data store, newest first (none on a system without system restore).</summary>
        public Task<List<RestorePointDetails>> GetFilteredRestorePointDetailsAsync()
        {
            lock (_dataStore.RestorePoints)
            {
                return Task.FromResult(_dataStore.RestorePoints.OrderByDescending(r => r.RestorePointInfo?.ModifiedTime).ToList());
            }
        }

        /// <summary>Records the installed drivers, each under the restore point made before installing them (with its own record).</summary>
        private void Keep(RequestDetails requestDetails, List<DriverScanDetails> installed)
        {
            if (installed.Count == 0)
            {
                return;
            }
            DateTime now = DateTime.Now;
            lock (_dataStore.RestorePoints)
            {
                var restorePoint = new RestorePoint { SequenceNumber = _dataStore.RestorePoints.Select(r => r.RestorePointInfo.SequenceNumber).DefaultIfEmpty().Max() + 1, ModifiedTime = now };
                _dataStore.RestorePoints.Add(new RestorePointDetails
                {
                    RestorePointInfo = restorePoint,
                    RestorePointDriverDetails = installed.Select(d => new DriverDetails { DriverId = d.DriverId }).ToList(),
                });
                lock (_dataStore.DriverScans)
                {
                    DriverInstallDetails Record(DriverScanDetails driver, EDriverInstallationStatus status) => new DriverInstallDetails
                    {
                        // The record of the driver's last scan, when it was scanned, so the history finds its details.
                        DriverScanDetails = _dataStore.DriverScanDetails.LastOrDefault(s => s.DriverId == driver.DriverId) ?? driver,
                        InstallationStatus = status,
                        ModifiedTime = now,
                        InstallType = requestDetails.ScanSource,
                        LaunchContext = requestDetails.LaunchContext,
                        RestorePoint = restorePoint,
                    };
                    _dataStore.DriverInstalls.Add(new DriverInstallDetails
                    {
                        DriverScanDetails = new DriverScanDetails(),
                        InstallationStatus = EDriverInstallationStatus.RESTORE_POINT_CREATED,
                        ModifiedTime = now,
                        InstallType = requestDetails.ScanSource,
                        LaunchContext = requestDetails.LaunchContext,
                        RestorePoint = restorePoint,
                    });
                    _dataStore.DriverInstalls.AddRange(installed.Select(d => Record(d, EDriverInstallationStatus.InstallationCompletedSuccessfully)));
                }
            }
        }

        private void Raise(RequestDetails requestDetails, DriverUpdateProgressResponse progress)
        {
            DriverProgressChangedEvent?.Invoke(this, new MessageResponse
            {
                RequestDetails = new List<RequestDetails> { requestDetails },
                Progress = progress.PercentageCompleted,
                ResponseData = progress,
            });
        }

        private static DriverUpdateProgressResponse Progress(EDriverProgressStage stage, IEnumerable<(string Id, DriverScanDetails Driver, EDriverInstallationStatus Status)> drivers, bool isFinal)
        {
            var list = drivers.ToList();
            bool ended = list.All(d => d.Status != EDriverInstallationStatus.DownloadingUpdates);
            static float Megabytes(DriverScanDetails driver) =>
                (float)Math.Round(Convert.ToDouble(driver?.DriverSize ?? "0", CultureInfo.InvariantCulture) / 1024 / 1024, 2);
            float total = list.Sum(d => Megabytes(d.Driver));
            return new DriverUpdateProgressResponse
            {
                Stage = stage,
                PercentageCompleted = ended ? 100 : 0,
                IsFinalResponse = isFinal,
                DriverInstallInfo = new DriverInstallInfo
                {
                    CurrentStage = list.Select(d => d.Status).FirstOrDefault(),
                    TotalItemNumber = list.Count,
                    CurrentItemNumber = ended ? list.Count : 0,
                    CurrentItemSize = list.Where(d => d.Status == EDriverInstallationStatus.InstallationCompletedSuccessfully).Sum(d => Megabytes(d.Driver)).ToString(CultureInfo.InvariantCulture),
                    TotalItemSize = total.ToString(CultureInfo.InvariantCulture),
                    OverallErrorStatus = list.Any(d => d.Status == EDriverInstallationStatus.ErrorDriverInstallation),
                    AllDriversProgress = list.Select(d => new FileProgress
                    {
                        DriverId = d.Driver?.DriverId ?? d.Id,
                        DriverTitle = d.Driver?.DriverTitle,
                        FileName = d.Driver?.FileName,
                        FileUniqueId = d.Driver?.FileUniqueId,
                        TotalFileSize = Megabytes(d.Driver),
                        DownloadedMB = (d.Status == EDriverInstallationStatus.InstallationCompletedSuccessfully ? Megabytes(d.Driver) : 0).ToString(CultureInfo.InvariantCulture),
                        PercentCompleted = ended ? 100 : 0,
                        Status = d.Status,
                    }).ToList(),
                },
            };
        }
    }
}
