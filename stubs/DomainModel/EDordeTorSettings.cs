// Stand-in for the framework's EDordeTorSettings enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDordeTorSettings
    {
        NotificationSettings,
        OsRecovery,
        OsRecoverySettings,
        PrivacyAndBitlockerSettings,
        Schedule,
        ScheduleScanSettings,
        WinHTTPProxySettings,
    }
}
