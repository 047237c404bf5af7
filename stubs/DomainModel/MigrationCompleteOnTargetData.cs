// Stand-in for the framework's migration-complete-on-target payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationCompleteOnTargetData : IResponseData
    {
        public bool Result { get; set; }
        public object ResponseDataForMigrationComplete { get; set; }
    }
}
