// Stand-in for the framework's hardware test history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class HardwareTestHistory
    {
        public string ScanName { get; set; }
        public string Type { get; set; }
        public string Triggered { get; set; }
        public string FinalResult { get; set; }
        public DateTime Time { get; set; }
    }
}
