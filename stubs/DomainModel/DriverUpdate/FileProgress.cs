// Stand-in for the framework's per-driver download/install progress (DomainModel.DriverUpdate).
namespace Torritix.DordeTor.Client.DomainModel.DriverUpdate
{
    public class FileProgress
    {
        public string DriverId { get; set; }
        public string DriverTitle { get; set; }
        public string FileName { get; set; }
        public string FileUniqueId { get; set; }
        public string DownloadedMB { get; set; }
        public float TotalFileSize { get; set; }
        public int PercentCompleted { get; set; }
        public string ResultCode { get; set; }
        public EDriverInstallationStatus Status { get; set; }
    }
}
