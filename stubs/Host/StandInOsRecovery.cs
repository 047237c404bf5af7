// Stand-in for the host's OS recovery agent: a valid recovery service sized to this machine's system drive; keeps the recovery settings it is given and answers through OnResponseReceived.
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Logger;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInOsRecovery : IOsRecovery
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(StandInOsRecovery));

        /// <summary>
        /// What the agent keeps (a test may set it): its service's version check (valid), backup and snapshots (none yet),
        /// and the spaces in MB, as the plug-in measures free space: the minimum, recommended and maximum a twentieth, a
        /// tenth and a fifth of the system drive, the recommended one opted for.
        /// </summary>
        public OsRecoveryDetails Details { get; } = Sized(new OsRecoveryDetails { IsValidServiceVersion = true, SnapshotDetails = new List<Dictionary<string, object>>() });

        /// <summary>Whether a pre-setup has made the recovery partition, which holds the image an OS reset restores.</summary>
        private bool _partitioned;

        public event EventHandler<MessageResponse> OnResponseReceived;

        public Task GetOsRecoveryDetailsAsync(string requestId) => Answer(requestId, Snapshot());

        /// <summary>
        /// Without the user's consent the missing partition is only reported as needed; with it, the partition is made (done)
        /// when the system drive has the minimum space free, and is unsupported when it has not.
        /// </summary>
        public Task PreSetupAsync(string requestId, bool isUserConsent)
        {
            var details = Snapshot();
            details.PreSetupResult = !isUserConsent ? "PRESETUP_NEEDED" : FreeSpace() >= details.MinimumSpace ? "PRESETUP_DONE" : "PRESETUP_UNSUPPORTED";
            _partitioned |= details.PreSetupResult == "PRESETUP_DONE";
            return Answer(requestId, details);
        }

        public Task GetListOfSnapshotsAsync(string requestId) => Answer(requestId, Snapshot());

        /// <summary>The requested snapshot's details, when one with that id is kept.</summary>
        public Task GetSnapshotDetailsAsync(string requestId, int snapshotId)
        {
            var details = Snapshot();
            details.SnapshotDetails = details.SnapshotDetails.Where(s => s.TryGetValue("SnapshotId", out var id) && Convert.ToString(id) == snapshotId.ToString()).ToList();
            return Answer(requestId, details);
        }

        /// <summary>Restores the snapshot with that id when one is kept (the restart that follows is the plug-in's); without it, recovery does not happen.</summary>
        public Task ApplySnapshotAsync(string requestId, int snapshotId)
        {
            var details = Snapshot();
            details.RecoveryStatus = details.SnapshotDetails.Any(s => s.TryGetValue("SnapshotId", out var id) && Convert.ToString(id) == snapshotId.ToString());
            Logger.Info($"Apply snapshot {snapshotId}: {(details.RecoveryStatus ? "restored on the next restart" : "no such snapshot")}.");
            return details.RecoveryStatus ? Answer(requestId, details) : Answer(requestId, details, NotFound("snapshot " + snapshotId));
        }

        /// <summary>
        /// Resets the OS from the recovery partition's image or the backup when one exists (the restart that follows is the
        /// plug-in's); without either, recovery does not happen.
        /// </summary>
        public Task ApplyOSResetAsync(string requestId)
        {
            var details = Snapshot();
            details.RecoveryStatus = _partitioned || details.BackUpExists;
            Logger.Info($"Reset the OS: {(details.RecoveryStatus ? "reset on the next restart" : "no recovery image")}.");
            return details.RecoveryStatus ? Answer(requestId, details) : Answer(requestId, details, NotFound("recovery image"));
        }

        /// <summary>
        /// Keeps the instant-restore choice and the space the user opted for; a null leaves it as it was. Turning instant
        /// restore on takes a snapshot of the system as it is now.
        /// </summary>
        public Task SaveOsRecoverySettingsAsync(bool? isEnabled, bool? isInstantRestoreEnabled, int? userOptedSpace = null)
        {
            lock (Details)
            {
                if (isInstantRestoreEnabled == true && !Details.IsInstantRestoreEnabled)
                {
                    int snapshotId = Details.SnapshotDetails.Count + 1;
                    Details.SnapshotDetails.Add(new Dictionary<string, object> { ["SnapshotId"] = snapshotId, ["Name"] = "Snapshot " + snapshotId, ["CreatedTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                }
                Details.IsInstantRestoreEnabled = isInstantRestoreEnabled ?? Details.IsInstantRestoreEnabled;
                Details.UserOptedSpace = userOptedSpace ?? Details.UserOptedSpace;
                Details.ModifiedTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            return Task.CompletedTask;
        }

        /// <summary>A copy of the kept details, so a response is not changed by later saves.</summary>
        private OsRecoveryDetails Snapshot()
        {
            lock (Details)
            {
                return JsonSerializer.Deserialize<OsRecoveryDetails>(JsonSerializer.Serialize(Details));
            }
        }

        /// <summary>Free space of this machine's system drive, in MB.</summary>
        private static int FreeSpace() => (int)(SystemDrive().AvailableFreeSpace / (1024 * 1024));

        private static DriveInfo SystemDrive() => new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory) is { Length: > 0 } root ? root : "/");

        private static OsRecoveryDetails Sized(OsRecoveryDetails details)
        {
            int total = (int)(SystemDrive().TotalSize / (1024 * 1024));
            details.MinimumSpace = total / 20;
            details.RecommendedSpace = total / 10;
            details.MaximumSpace = total / 5;
            details.UserOptedSpace = details.RecommendedSpace;
            return details;
        }

        private static ErrorDetails NotFound(string what) => new ErrorDetails { Code = 5001, ErrorNumber = "5001", Description = $"OS recovery has no {what} to recover from." };

        private Task Answer(string requestId, OsRecoveryDetails details, ErrorDetails error = null)
        {
            return AgentResponder.Respond(this, () => OnResponseReceived, new RequestDetails { RequestId = requestId, ScanSource = EScanSource.OsRecovery }, null, details, error);
        }
    }
}
