// Stand-in for the framework's extended migration precheck (close applications) payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class ExtendedMigrationPrecheckResponse : IResponseData
    {
        public List<string> ApplicationsList { get; set; }
        public bool Success { get; set; }
        public string ErrorCategory { get; set; }
    }
}
