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
        HardwareScan,
        InternalError,
        OsRecovery,
        OsRecoveryPresetup,
        OsRecoverySchedule,
        SERVICE_ADVISOR,
        SoftwareDiagnostics,
        /// <summary>The same value as None: the callers use both spellings for "no operation" (IsSystemStateFree saves no state for it).</summary>
        NONE = None,
        /// <summary>
        /// The same value as Diagnostics: a hardware scan is saved as busy under Diagnostics, cleared under Scan and
        /// HwDiagnosticsScan, and its run-all error is written under Diagnostics or HwDiagnosticsScan and read under HardwareCheck.
        /// </summary>
        Scan = Diagnostics,
        HwDiagnosticsScan = Diagnostics,
        HardwareCheck = Diagnostics,
        /// <summary>The same value as SoftwareDiagnostics: a software scan is saved as busy and cleared under SoftwareDiagnostics, looked for by the cancels and cleared after a cancel under SoftwareScan.</summary>
        SoftwareScan = SoftwareDiagnostics,
        /// <summary>The same value as OsRecoveryPresetup: the OS recovery install is saved as busy under OsRecoveryInstallation and cleared under OsRecoveryPresetup.</summary>
        OsRecoveryInstallation = OsRecoveryPresetup,
    }
}
