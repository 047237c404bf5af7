// Stand-in for the framework's EPreference enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EPreference
    {
        /// <summary>First member: no preference (default value).</summary>
        None,
        AutoUpdateUI,
        BoostPerformance,
        DetectViruses,
        DordeTorUI,
        DriverNotificationEvent,
        DriverScanEnabled,
        EnableScheduledAutomaticDriversUpdate,
        EnableScheduledHardwareMonitoring,
        EnabledUserGroup,
        InternetConnectionCheckerEnabled,
        JunkFilesScannerEnabled,
        OptimizeSystemNetworkPerformance,
        PerformanceAdvisorEnabled,
        ScanHardwareEvent,
        SecureAvEnabled,
    }
}
