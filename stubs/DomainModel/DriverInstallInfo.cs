// Stand-in for the framework's driver download/install progress summary (DomainModel).
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class DriverInstallInfo
    {
        public EDriverInstallationStatus CurrentStage { get; set; }
        public string ProgressItemName { get; set; }
        public int CurrentItemNumber { get; set; }
        public int TotalItemNumber { get; set; }
        public long BytesDownloaded { get; set; }
        public long TotalBytesToDownload { get; set; }
        public string CurrentItemSize { get; set; }
        public string TotalItemSize { get; set; }
        public bool OverallErrorStatus { get; set; }
        public List<FileProgress> AllDriversProgress { get; set; }
    }
}
