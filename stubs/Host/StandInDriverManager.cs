// Stand-in for the host's driver manager agent: answers through DriverProgressChangedEvent and serves the stored restore points.
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInDriverManager : IDriverManager
    {
        private readonly StandInCentralDataStore _dataStore;

        public StandInDriverManager(StandInCentralDataStore dataStore)
        {
            _dataStore = dataStore;
        }

        public event EventHandler<MessageResponse> DriverProgressChangedEvent;

        /// <summary>The cancelled job's final message, marked cancelled, back to the caller.</summary>
        public Task CancelAsync(RequestDetails requestDetails, string sessionId)
        {
            var cancelled = new DriverUpdateProgressResponse { PercentageCompleted = 100, IsFinalResponse = true, IsCancelled = true };
            return AgentResponder.Respond(this, () => DriverProgressChangedEvent, requestDetails, null, cancelled);
        }

        /// <summary>
        /// Scan: the updates found are the drivers the data store's catalog lists; the scan is recorded in the data store.
        /// </summary>
        public Task ScanAsync(RequestDetails requestDetails, bool isSilent)
        {
            List<DriverScanDetails> found;
            lock (_dataStore.DriverScans)
            {
                found = _dataStore.DriverScanDetails.ToList();
                _dataStore.DriverScans.Add(new DriverScan
                {
                    ID = _dataStore.DriverScans.Count + 1,
                    Status = found.Count > 0 ? EDriverScanStatus.UpdateAvailable : EDriverScanStatus.Complete,
                    ScanType = requestDetails.ScanSource,
                    LaunchContext = requestDetails.LaunchContext,
                    ModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    AvailableDriversForUpdate = found.Count,
                });
            }
            return AgentResponder.Respond(this, () => DriverProgressChangedEvent, requestDetails, new DriverUpdateProgressResponse { PercentageCompleted = 50 },
                new DriverUpdateProgressResponse { PercentageCompleted = 100, IsFinalResponse = true, DriverDetails = found });
        }

        /// <summary>
        /// Install of the requested drivers (a JSON list of {"DriverID"} or one plug-in id): each is reported downloading,
        /// then failed, as drivers can't be installed on this machine.
        /// </summary>
        public Task DownloadInstallAsync(RequestDetails requestDetails, string driverInstallData, bool isSilent)
        {
            var ids = driverInstallData?.TrimStart().StartsWith('[') == true
                ? JsonSerializer.Deserialize<List<JsonElement>>(driverInstallData).Select(d => d.GetProperty("DriverID").GetString()).ToList()
                : new List<string> { driverInstallData };
            List<DriverScanDetails> known;
            lock (_dataStore.DriverScans)
            {
                known = _dataStore.DriverScanDetails.ToList();
            }
            DriverUpdateProgressResponse Progress(EDriverProgressStage stage, EDriverInstallationStatus status, bool isFinal) => new DriverUpdateProgressResponse
            {
                Stage = stage,
                PercentageCompleted = isFinal ? 100 : 50,
                IsFinalResponse = isFinal,
                DriverInstallInfo = new DriverInstallInfo
                {
                    CurrentStage = status,
                    TotalItemNumber = ids.Count,
                    OverallErrorStatus = isFinal,
                    AllDriversProgress = ids.Select(id => (Id: id, Driver: known.FirstOrDefault(d => d.DriverId == id || d.PluginId == id))).Select(d => new FileProgress
                    {
                        DriverId = d.Driver?.DriverId ?? d.Id,
                        DriverTitle = d.Driver?.DriverTitle,
                        FileName = d.Driver?.FileName,
                        FileUniqueId = d.Driver?.FileUniqueId,
                        PercentCompleted = isFinal ? 100 : 0,
                        Status = status,
                    }).ToList(),
                },
            };
            return AgentResponder.Respond(this, () => DriverProgressChangedEvent, requestDetails,
                Progress(EDriverProgressStage.Downloading, EDriverInstallationStatus.DownloadingUpdates, false),
                Progress(EDriverProgressStage.Installing, EDriverInstallationStatus.ErrorDriverInstallation, true));
        }

        /// <summary>The restore points known to the data store, newest first (none on a system without system restore).</summary>
        public Task<List<RestorePointDetails>> GetFilteredRestorePointDetailsAsync()
        {
            lock (_dataStore.RestorePoints)
            {
                return Task.FromResult(_dataStore.RestorePoints.OrderByDescending(r => r.RestorePointInfo?.ModifiedTime).ToList());
            }
        }
    }
}
