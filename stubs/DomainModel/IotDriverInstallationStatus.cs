// Stand-in for the framework's IoT driver installation status enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum IotDriverInstallationStatus
    {
        Installed,
        InstalledSkippedReboot,
    }
}
