// Stand-in for the framework's software diagnostics (SRE) scan request (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class SoftwareScanRequest
    {
        public RequestDetails RequestDetails { get; set; }
        public string ScanID { get; set; }
        public string Type { get; set; }
        public string TriggerSourceSessionId { get; set; }
        public bool Chatbot { get; set; }
        public bool GenerateReportOnScanComplete { get; set; }
        public List<string> FixParam { get; set; }
        public List<string> Ignore { get; set; }
    }
}
