// Stand-in for the framework's driver install record (DomainModel.DriverUpdate).
namespace Torritix.DordeTor.Client.DomainModel.DriverUpdate
{
    public class DriverInstallDetails
    {
        public DriverScanDetails DriverScanDetails { get; set; }
        public EDriverInstallationStatus InstallationStatus { get; set; }
        public int InstallationErrorCode { get; set; }
        public DateTime ModifiedTime { get; set; }
        public string SessionId { get; set; }
        public EScanSource InstallType { get; set; }
        public ELaunchContext LaunchContext { get; set; }
        public RestorePoint RestorePoint { get; set; }
    }
}
