// Stand-in for the framework's BSoD scan request (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class BsodRequest
    {
        public string Language { get; set; }
        public ELaunchContext LaunchContext { get; set; }
        public int ProcessId { get; set; }
        public int ParentHandle { get; set; }
        public List<SelectedDeviceInfo> SelectedDevices { get; set; }
        public RequestDetails RequestDetails { get; set; }
    }
}
