/*
 * Data carriers for a created support case's summary and state, and for a CRU entry with its
 * description and links.
 */
namespace Torritix.DordeTor.Client.Plugin.UICore.HardwareDiagnostics
{   
    public class IssueCaseDetails
    {
        public string SRNumber { get; set; }
        public object SummaryDescription { get; set; }
        public bool IsThisClosed { get; set; }
        public bool FRUMail { get; set; }
        public string CaseType { get; set; }    
    }

    public class CruDetails
    {
        public string Description { get; set; }
        public string Link { get; set; }
        public string Url { get; set; }
    }
}
