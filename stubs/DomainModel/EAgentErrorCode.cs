// Stand-in for the framework's EAgentErrorCode enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// Numeric error codes the diagnostics agents report in ErrorDetails.Code (distinct from ERestErrorCodes).
    /// </remarks>
    public enum EAgentErrorCode
    {
        AgentNotAvailable = 4001,
        ScanFailed = 4002,
        ScanTerminated = 4003,
        Requestcancelled = 4004,
        OperationRunningAlready = 4005,
        CategoryRunningAlready = 4006,
        ScanLeaseNotAvailable = 4007,
        FailedToValidateTempAdminCodeBiosPasscode = 4008,
    }
}
