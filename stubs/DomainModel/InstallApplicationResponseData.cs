// Stand-in for the framework's migration install-applications payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class InstallApplicationResponseData : IResponseData
    {
        public List<string> ApplicationsList { get; set; }
        public bool Success { get; set; }
    }
}
