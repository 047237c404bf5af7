// Stand-in for the framework's EWindowExternalApi enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EWindowExternalApi
    {
        IsValidUrl,
        PdfFilePath,
        PrivacyDownloadSetting,
        TargetPath,
        UploadLogPath,
        UploadLogSizeBytes,
    }
}
