// Stand-in for the framework's EScheulerJobEventName enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EScheulerJobEventName
    {
        AutoLaunchMigrationNotification,
        CachedEnumeration,
        DCHClientIOTScan,
        DataMigrationEraseNotification,
        DataMigrationRemindMeLaterNotification,
        EraseEventNotification,
        HandleForIotRequestIdClean,
        MigrationEraseNotification,
        MigrationEventNotification,
        MigrationRemindMeLater,
        OsRecoveryBackUpJob,
        OsRecoveryFreeSpaceIncreaseJob,
        OsRecoveryFreeSpaceMonthlyJob,
        OsRecoveryFreeSpaceReducedJob,
        OsRecoveryScheduledScanJob,
        OsRecoveryServiceStartJob,
        OsRecoverySuccess,
        OsRecoveryTimerRegister,
    }
}
