// Stand-in for the framework's click-feed writer (Utilities): appends click-feed records to files for upload.
using System.Text.Json;
using Torritix.DordeTor.Client.DomainModel;
using Torritix.DordeTor.Client.Utilities.Contracts;

namespace Torritix.DordeTor.Client.Utilities
{
    public class ClickFeedUtility : IClickFeedUtility
    {
        public const string ClickFeedFileName = "ClickFeed.log";

        public const string PageViewFileName = "PageView.log";

        private static readonly object SyncObject = new object();

        public void GenerateClickFeedData(List<ClickFeedLogs> clickFeedLogs, DeviceDetails device, WarrantyDetails warranty, InstallDetails install, bool isPageView)
        {
            string folderPath = FolderPath.GetFolderPath(EFeaurePath.SADataPath, install.ProgramDataDir);
            foreach (ClickFeedLogs log in clickFeedLogs)
            {
                var record = new
                {
                    log.page,
                    log.pageSection,
                    log.details1,
                    log.details2,
                    log.sessionid,
                    device?.ServiceTag,
                    WarrantyStatus = warranty?.StatusDescription,
                    install.Version,
                    TimeUtc = DateTime.UtcNow.ToString("o"),
                };
                WriteCoreClickFeedData(JsonSerializer.Serialize(record), folderPath, isPageView);
            }
        }

        public void WriteCoreClickFeedData(string data, string folderPath, bool isPageView)
        {
            lock (SyncObject)
            {
                Directory.CreateDirectory(folderPath);
                File.AppendAllText(Path.Combine(folderPath, isPageView ? PageViewFileName : ClickFeedFileName), data + Environment.NewLine);
            }
        }
    }
}
