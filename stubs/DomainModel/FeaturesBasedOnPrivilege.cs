// Stand-in for the framework's feature flags by user privilege (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class FeaturesBasedOnPrivilege
    {
        public bool GetDriversAndDownloads { get; set; }
        public bool GetDriversAndDownloadsSystemSupport { get; set; }
        public bool ScanHardware { get; set; }
        public bool CleanFiles { get; set; }
        public bool TunePerformance { get; set; }
        public bool OptimizeNetwork { get; set; }
        public bool VirusMalware { get; set; }
        public bool ComponentScan { get; set; }
        public bool StressScan { get; set; }
        public bool BSOD { get; set; }
        public bool InternetIssues { get; set; }
        public bool StorageSpace { get; set; }
        public bool SystemActivityHistory { get; set; }
        public bool ContactOption { get; set; }
        public bool OpenSupportRequest { get; set; }
        public bool SendFilestoTechSupport { get; set; }
        public bool UploadLogFiles { get; set; }
        public bool StartTorritixConnectSession { get; set; }
        public bool Registration { get; set; }
        public bool TTK { get; set; }
        public bool Settings { get; set; }
        public bool IsAdmin { get; set; }
        public bool Profile { get; set; }
        public bool WarrantyBanner { get; set; }
        public bool IsSetupMyPCAvailable { get; set; }
        public bool IsCommercial { get; set; }
        public bool MyTorritix { get; set; }
        public bool IsPendoEnabled { get; set; }
        public bool IsDriverScanAllowedByPreference { get; set; }
    }
}
