// Stand-in for the framework's data migration space recalculation result (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class RecalculateSpaceInfoData : IResponseData
    {
        public List<DriveMapping> DriveMappings { get; set; }
        public DriveSpaceInfo DriveSpaceInfo { get; set; }
    }
}
