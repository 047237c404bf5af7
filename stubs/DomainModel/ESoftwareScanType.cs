// Stand-in for the framework's ESoftwareScanType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ESoftwareScanType
    {
        Boost,
        DordeTorScan,
        DriverScan,
        I13,
        Network,
        QuickScan,
        Start,
        UIRecheck,
    }
}
