// Stand-in for the framework's ENotificationName enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ENotificationName
    {
        BackgroundApplicationLaunch,
        DataMigrationEraseLaterDesktopNotification,
        DataMigrationNotification,
        DataMigrationRemindLaterDesktopNotification,
        DownloadFailed,
        IdleCardAction,
        InstallationFailed,
        IotOOBRemediation,
        LowDiskSpace,
        MediaPartitionInProgress,
        OOBESetupAction,
        OSRecoveryInProgress,
        OffLineBackUpAvailable,
        OsRecoveryBackupCompleted,
        OsRecoveryError,
        OsRecoveryInstall,
        OsRecoveryNotEnoughSpace,
        OsRecoveryPartitionAskUser,
        OsRecoveryPartitionInterrupted,
        OsRecoveryPartitionNeeded,
        OsRecoverySuccess,
        TriggerOsRecovBackupFoundNotification,
    }
}
