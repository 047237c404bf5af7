// Stand-in for the framework's support case record / history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CaseDetails
    {
        public string CaseId { get; set; }
        public string Title { get; set; }
        public string Status { get; set; }
        public string ErrorDescription { get; set; }
        /// <summary>Unix timestamps (seconds), as text; ClosedOn is empty or "0" while open.</summary>
        public string CreatedOn { get; set; }
        public string LastUpdatedOn { get; set; }
        public string ClosedOn { get; set; }
        public string ScanName { get; set; }
        public string Type { get; set; }
        public string FinalResult { get; set; }
        public DateTime Time { get; set; }
        public bool IsFRUMail { get; set; }
    }
}
