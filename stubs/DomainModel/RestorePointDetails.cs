// Stand-in for the framework's restore point with the drivers it covers (DomainModel).
using Torritix.DordeTor.Client.DomainModel.DriverUpdate;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class RestorePointDetails
    {
        public RestorePoint RestorePointInfo { get; set; }
        public List<DriverDetails> RestorePointDriverDetails { get; set; }
    }
}
