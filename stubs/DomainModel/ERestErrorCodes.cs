// Stand-in for the framework's ERestErrorCodes enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// Numeric codes: they are ErrorDetails.Code / alert title codes sent to the UI and share one
    /// switch with EAgentErrorCode and EHardwareDiagsTitleCode, so all values differ; >= 1000 shows as an error title.
    /// </remarks>
    public enum ERestErrorCodes
    {
        GENERAL_FAILURE = 2000,
        GENERAL_EXCEPTION = 2001,
        HARDWARE_DIAGS_SCAN_CANCELED = 2101,
        HARDWARE_DIAGS_SCAN_USERCACELLED = 2102,
        HARDWARE_DIAGS_SCAN_CONFIGURATIONCONFLICT = 2103,
        HARDWARE_DIAGS_SCAN_INVALIDPARAMETER = 2104,
    }
}
