// Stand-in for the framework's hardware diagnostics error code enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// Values follow the codes HardwareDiagsEventProcessor.HandleError maps, so each error reaches
    /// its matching branch there.
    /// </remarks>
    public enum ErrorCode
    {
        CommonErrorCode = (int)ERestErrorCodes.GENERAL_FAILURE,
        AgentNotInstalledOrNotRunning = (int)EAgentErrorCode.AgentNotAvailable,
        TemporaryAdminAccessPasscodeValidationFailed = (int)EAgentErrorCode.FailedToValidateTempAdminCodeBiosPasscode,
    }
}
