// Stand-in for the framework's EStatusCode enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EStatusCode
    {
        ErrorScanNotPerformed,
        HardwareFailureDetected,
        HardwareNotConfigured,
        NoCriticalHealthIssue,
        NoCriticalUpdate,
        NotScanned,
        ScanCancelled,
        ScanFailuresDetected,
        Success,
        ThreatsFound,
        UnKnownError,
        UpdateAvailable,
    }
}
