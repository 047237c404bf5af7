// Stand-in for the framework's EManualUpgradeState enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EManualUpgradeState
    {
        Complete,
        InstallationInProgress,
        NotStarted,
    }
}
