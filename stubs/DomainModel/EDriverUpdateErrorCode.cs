// Stand-in for the framework's EDriverUpdateErrorCode enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// Sent as ErrorDetails.Code; starts at 1 because a Code of 0 means "no code".
    /// </remarks>
    public enum EDriverUpdateErrorCode
    {
        AgentAlreadyProcessingRequest = 1,
        DRV_ERR_BulkInstallHasBeenCanceled,
        DRV_ERR_DownloadInternetNotAvailable,
        DRV_ERR_ExpInstallChängenotFound,
        DRV_ERR_ExpScanChängenotFound,
        DRV_ERR_InstallHasBeenCanceled,
        DRV_ERR_NoAdminRights,
        DRV_ERR_PlatformNotSupported,
        InvalidOperationErrorCode,
        MessageFacadeBusy,
        RequestFailed,
        RequestTimedout,
    }
}
