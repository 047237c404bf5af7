// Stand-in for the framework's EScheduleScanName enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EScheduleScanName
    {
        DriverDetectionScan,
        HardWareDetectionScan,
        SystemScan,
    }
}
