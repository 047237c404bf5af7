// Stand-in for the framework's EOperationType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EOperationType
    {
        /// <summary>First member: no operation (default value).</summary>
        None,
        DRIVERS,
        DataMigration,
        Diagnostics,
        DriverDownload,
        DriverInstall,
        DriverInstallSchedule,
        DriverScan,
        DriverUpdate,
        DriverUpdateDownload,
        Drivers,
        DriversUpdate,
        EnumerateHwDiagnosticsFlow,
        Enumeration,
        EnumerationService,
        HardwareCheck,
        HardwareScan,
        HwDiagnosticsScan,
        InternalError,
        OsRecovery,
        OsRecoveryInstallation,
        OsRecoveryPresetup,
        OsRecoverySchedule,
        SERVICE_ADVISOR,
        Scan,
        SoftwareDiagnostics,
        SoftwareScan,
        /// <summary>The same value as None: the callers use both spellings for "no operation" (IsSystemStateFree saves no state for it).</summary>
        NONE = None,
    }
}
