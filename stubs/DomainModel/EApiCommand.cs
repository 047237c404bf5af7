// Stand-in for the framework's EApiCommand enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EApiCommand
    {
        FullScan,
        Invoke,
        QuickScan,
        started,
    }
}
