// Stand-in for the framework's UI launch arguments (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class LaunchArgs
    {
        public string Language { get; set; }
        public string Version { get; set; }
        public string SessionSignature { get; set; }
        public string Platform { get; set; }
        public string VersionMismatch { get; set; }
        public bool PrivacySetting { get; set; }
        public bool IsConsumer { get; set; }
        public string WSPort { get; set; }
        public bool IsUIRunning { get; set; }
        public string OSLocale { get; set; }
        public string CertificatePath { get; set; }
        public string CommonAppDataPath { get; set; }
        public string InstallDir { get; set; }
        public bool CanShowUserInterface { get; set; }
        public bool IsScanInProgress { get; set; }
        public EClientSource ClientSource { get; set; }
        public bool IsScheduleScanInProgress { get; set; }
        public string ProjectType { get; set; }
        public bool IsRegistrationComplete { get; set; }
        public string RequiredAppxVersion { get; set; }
        public bool IsUIAutoUpdateEnabled { get; set; }
    }
}
