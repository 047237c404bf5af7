// Stand-in for the framework's EPage enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EPage
    {
        AlertTroubleshooterGarage,
        AlertTroubleshooterHardwareIssue,
        DriverDownload,
        DriverDownloadScan,
        HomePage,
        UIAlreadyConnected,
        UIBusy,
    }
}
