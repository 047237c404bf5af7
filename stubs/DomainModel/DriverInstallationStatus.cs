// Stand-in for the framework's per-driver install status reported to IoT (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DriverInstallationStatus
    {
        public string Id { get; set; }
        public IotDriverInstallationStatus Sts { get; set; }
    }
}
