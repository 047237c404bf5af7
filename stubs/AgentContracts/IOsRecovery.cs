// Stand-in for the host's OS recovery agent contract (AgentContracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.AgentContracts
{
    public interface IOsRecovery
    {
        event EventHandler<MessageResponse> OnResponseReceived;
        Task GetOsRecoveryDetailsAsync(string requestId);
        Task PreSetupAsync(string requestId, bool isUserConsent);
        Task GetListOfSnapshotsAsync(string requestId);
        Task GetSnapshotDetailsAsync(string requestId, int snapshotId);
        Task ApplySnapshotAsync(string requestId, int snapshotId);
        Task ApplyOSResetAsync(string requestId);
        Task SaveOsRecoverySettingsAsync(bool? isEnabled, bool? isInstantRestoreEnabled, int? userOptedSpace = null);
    }
}
