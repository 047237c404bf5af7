// Stand-in for the framework's request details (DomainModel): identifies a job sent to an agent.
namespace Torritix.DordeTor.Client.DomainModel
{
    public class RequestDetails
    {
        public string RequestId { get; set; }

        public ELaunchContext LaunchContext { get; set; }

        public EScanSource ScanSource { get; set; }
    }
}
