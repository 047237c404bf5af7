// Stand-in for the framework's EDriverStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDriverStatus
    {
        Cancelled,
        Downloading,
        Eligible,
        Failed,
        InstallationCompleted,
        Installing,
        Reboot,
        Success,
    }
}
