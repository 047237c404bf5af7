// Stand-in for the framework's BSoD alert record / history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class BsodAlertDetails
    {
        public DateTime BsodTimeStamp { get; set; }
        public string ScanName { get; set; }
        public string FinalResult { get; set; }
        public string Type { get; set; }
        public DateTime Time { get; set; }
        public string BugCheckCode { get; set; }
        public string Parameter1 { get; set; }
        public string Parameter2 { get; set; }
        public string Parameter3 { get; set; }
        public string Parameter4 { get; set; }
        public string DeviceName { get; set; }
        public string DriverVersion { get; set; }
        public string DriverPath { get; set; }
        public string ReportId { get; set; }
    }
}
