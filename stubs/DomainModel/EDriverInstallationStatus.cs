// Stand-in for the framework's EDriverInstallationStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDriverInstallationStatus
    {
        AVAILABLE,
        ApplyingDriverUpdates,
        Cancelled,
        Completed,
        DOWNLOAD_DONE,
        DownloadingUpdates,
        DriverInstallationCancelled,
        ErrorDriverInstallation,
        FAILED,
        FAILED_CONTACT_SUPPORT,
        FAILED_INSTALLER_CHECKSUMMISMATCH,
        FAILED_PAYLOAD_CORRUPTION,
        FailedToInstallSelUpdates,
        InstallationCompletedSuccessfully,
        InstallingUpdates,
        POSTPONED,
        PREREQUISITE_DONE,
        PREREQUISITE_DONE_WITH_ERROR,
        PlatformNotSupported,
        RESTORE_POINT_CREATED,
        RESTORE_POINT_CREATE_FAILED,
        RestartRequired,
        SKIPPED,
        StartingDriverInstallation,
        Success,
        UPDATED,
        UPDATED_WITH_REBOOT,
        UnknownError,
    }
}
