// Stand-in for the framework's hardware diagnostics run-test request (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class RunTestRequest
    {
        public RequestDetails RequestDetails { get; set; }
        public string Language { get; set; }
        public int ProcessId { get; set; }
        public int ParentHandle { get; set; }
        public List<SelectedDeviceInfo> SelectedDevices { get; set; }
        /// <summary>Cached enumeration result reused by component runs; null when none is cached.</summary>
        public SystemInformation systemInformation { get; set; }
    }
}
