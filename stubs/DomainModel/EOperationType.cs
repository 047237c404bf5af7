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
        NONE,
        OsRecovery,
        OsRecoveryInstallation,
        OsRecoveryPresetup,
        OsRecoverySchedule,
        SERVICE_ADVISOR,
        Scan,
        SoftwareDiagnostics,
        SoftwareScan,
    }
}
