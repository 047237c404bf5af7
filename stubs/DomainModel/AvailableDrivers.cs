// Stand-in for the framework's driver entry of a driver history record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class AvailableDrivers
    {
        public long DriverId { get; set; }
        public string DriverName { get; set; }
        public string Version { get; set; }
        public double Size { get; set; }
        public string ImportanceLevel { get; set; }
        public string Status { get; set; }
    }
}
