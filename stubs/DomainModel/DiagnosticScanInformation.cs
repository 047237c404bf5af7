// Stand-in for the framework's state of the running hardware diagnostics scan (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DiagnosticScanInformation
    {
        public EDiagnosticFlowType DiagnosticFlowType { get; set; }
        public EScanSource ScanSource { get; set; }
        public ELaunchContext LaunchContext { get; set; }
        public AlertFlowStatus AlertFlowStatus { get; set; }
    }
}
