// Stand-in for the framework's migration start payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationStartData : IResponseData
    {
        public string MigrationCategory { get; set; }
        public List<string> MigrationStartErrorList { get; set; }
    }
}
