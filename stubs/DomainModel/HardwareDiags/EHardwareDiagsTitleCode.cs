// Stand-in for the framework's EHardwareDiagsTitleCode enum (DomainModel.HardwareDiags).
namespace Torritix.DordeTor.Client.DomainModel.HardwareDiags
{
    /// <remarks>
    /// Alert title codes (shown as "Title_" + code; 1000 and above show as an error); AnotherScanRunning shares 1015
    /// with the software scan's "busy with another scan" code.
    /// </remarks>
    public enum EHardwareDiagsTitleCode
    {
        DiagnosticsScanStopped = 1013,
        AnotherScanRunning = 1015,
        CategoryScanAlreadyRunning = 1016,
    }
}
