// Stand-in for the framework's migration estimated time payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationEstimatedTimeResponseData : IResponseData
    {
        public double AverageTransferSpeed { get; set; }
    }
}
