// Stand-in for the host's OS recovery agent: keeps the recovery settings it is given and answers through OnResponseReceived.
using System.Text.Json;
using Torritix.DordeTor.Client.AgentContracts;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Host
{
    public class StandInOsRecovery : IOsRecovery
    {
        /// <summary>What the agent keeps: its service's version check, the spaces, backup and snapshots (a test may set them).</summary>
        public OsRecoveryDetails Details { get; } = new OsRecoveryDetails { SnapshotDetails = new List<Dictionary<string, object>>() };

        public event EventHandler<MessageResponse> OnResponseReceived;

        public Task GetOsRecoveryDetailsAsync(string requestId) => Answer(requestId, Snapshot());

        /// <summary>Without the user's consent the missing partition is only reported as needed; with it, partitioning can't run on this machine.</summary>
        public Task PreSetupAsync(string requestId, bool isUserConsent)
        {
            var details = Snapshot();
            details.PreSetupResult = isUserConsent ? "PRESETUP_UNSUPPORTED" : "PRESETUP_NEEDED";
            return Answer(requestId, details);
        }

        public Task GetListOfSnapshotsAsync(string requestId) => Answer(requestId, Snapshot());

        /// <summary>The requested snapshot's details, when one with that id is kept (none are taken here).</summary>
        public Task GetSnapshotDetailsAsync(string requestId, int snapshotId)
        {
            var details = Snapshot();
            details.SnapshotDetails = details.SnapshotDetails.Where(s => s.TryGetValue("SnapshotId", out var id) && Convert.ToString(id) == snapshotId.ToString()).ToList();
            return Answer(requestId, details);
        }

        /// <summary>Restoring needs a snapshot: with none kept here, recovery does not happen.</summary>
        public Task ApplySnapshotAsync(string requestId, int snapshotId) => Answer(requestId, Snapshot(), Unsupported("apply snapshot " + snapshotId));

        public Task ApplyOSResetAsync(string requestId) => Answer(requestId, Snapshot(), Unsupported("reset the OS"));

        /// <summary>Keeps the instant-restore choice and the space the user opted for; a null leaves it as it was.</summary>
        public Task SaveOsRecoverySettingsAsync(bool? isEnabled, bool? isInstantRestoreEnabled, int? userOptedSpace = null)
        {
            lock (Details)
            {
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

        private static ErrorDetails Unsupported(string action) => new ErrorDetails { Code = 5001, Description = $"OS recovery can't {action} on this machine." };

        private Task Answer(string requestId, OsRecoveryDetails details, ErrorDetails error = null)
        {
            return AgentResponder.Respond(this, () => OnResponseReceived, new RequestDetails { RequestId = requestId, ScanSource = EScanSource.OsRecovery }, null, details, error);
        }
    }
}
