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
        HandleForIotRequestIdClean,
        MigrationEraseNotification,
        MigrationRemindMeLater,
        OsRecoveryBackUpJob,
        OsRecoveryFreeSpaceIncreaseJob,
        OsRecoveryFreeSpaceMonthlyJob,
        OsRecoveryFreeSpaceReducedJob,
        OsRecoveryScheduledScanJob,
        OsRecoveryServiceStartJob,
        OsRecoverySuccess,
        OsRecoveryTimerRegister,
        /// <summary>
        /// The same values as the reminders' events: the remind-me-later handlers schedule the jobs under these names and
        /// the reminder listeners wait for the events under the DataMigration... names (both by ToString()).
        /// </summary>
        MigrationEventNotification = DataMigrationRemindMeLaterNotification,
        EraseEventNotification = DataMigrationEraseNotification,
    }
}
