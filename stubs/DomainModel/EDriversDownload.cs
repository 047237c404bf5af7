// Stand-in for the framework's EDriversDownload enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDriversDownload
    {
        AllFilesProgress,
        BrandingDetails,
        CompletedData,
        DriverDetails,
        HeaderDetails,
        IsDownloadCompleted,
        Optional,
        PerDriverData,
        PercentageCompleted,
        Recommended,
        TotalPercentage,
        TotalScanDrivers,
        UpdatesFound,
        Urgent,
        driverFiles,
    }
}
