// Stand-in for the framework's click-feed writer contract (Utilities.Contracts).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Utilities.Contracts
{
    public interface IClickFeedUtility
    {
        /// <summary>Writes each log, with the device, warranty and install it came from, to the click-feed data of the install.</summary>
        void GenerateClickFeedData(List<ClickFeedLogs> clickFeedLogs, DeviceDetails device, WarrantyDetails warranty, InstallDetails install, bool isPageView);

        /// <summary>Appends the data as one line to the click-feed file (or page-view file) in the folder.</summary>
        void WriteCoreClickFeedData(string data, string folderPath, bool isPageView);
    }
}
