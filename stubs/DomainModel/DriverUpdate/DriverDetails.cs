// Stand-in for the framework's driver entry of a restore point (DomainModel.DriverUpdate).
namespace Torritix.DordeTor.Client.DomainModel.DriverUpdate
{
    public class DriverDetails
    {
        public string DriverId { get; set; }
    }
}
