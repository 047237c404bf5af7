// Stand-in for the framework's stored hardware diagnostics result (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class HardwareDiagResults
    {
        public long Id { get; set; }
        public EDiagnosticFlowType SourceType { get; set; }
        public EScanSource ScanSource { get; set; }
        public ELaunchContext LaunchContext { get; set; }
        public string ScriptResult { get; set; }
        public string ScriptResultKey { get; set; }
        public string ScriptDuration { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long ModifiedTime { get; set; }
    }
}
