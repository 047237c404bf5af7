// Stand-in for the framework's EMessageTrackerkey enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EMessageTrackerkey
    {
        CancelScan,
        CleanFiles,
        DIY1,
        DIY13WiredActiveInterface,
        DIY13WirelessAvailableDevices,
        DIY15NetworkOptimize,
        DIY15WiredTroubleshoot,
        DIY15WirelessTroubleshoot,
        DIYDetailedScan,
        DIYPCDoctorFirmware,
        DisableStartupPrograms,
        Driver,
        Enumeration,
        GetOptimizeNetworkDIY,
        ISM,
        OsRecoveryCreatePackageApi,
        OsRecoveryInstall,
        OsRecoveryPreSetup,
        OsRecoveryScanStart,
        OsRecoveryStartJob,
        OsRecoveryUninstall,
        OsrecoverySetting,
        RemindMeLater,
        TunePerformance,

        // One job's timer goes by several names: registered under one, reset and removed under the others.
        DriverMessageSenderBusyList = Driver,
        HWDiagEnumeration = Enumeration,
        ISM_ENUMERATION = Enumeration,
        RunTest = ISM,
        OsRecoveryApplySnapShotApi = OsrecoverySetting,
        OsRecoveryDetails = OsrecoverySetting,
        OsRecoveryGetRestorePoints = OsrecoverySetting,
        OsRecoverySettingsReq = OsrecoverySetting,
        OsRecoveryPartition = OsRecoveryPreSetup,
        OsRecoveryDownload = OsRecoveryScanStart,
        OsRecoveryDriverInstallApi = OsRecoveryScanStart,
        // A fix of PUP groups is timed under PupScanMessageTimerKey and ended under the key its job (SoftwareScanFixMessage) maps to.
        PupScanMessageTimerKey = CleanFiles,
        // A software scan's cancel is timed under CancelScan and ended under SoftwareScanStarted.
        SoftwareScanStarted = CancelScan,
    }
}
