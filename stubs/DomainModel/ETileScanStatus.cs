// Stand-in for the framework's ETileScanStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ETileScanStatus
    {
        Completed,
        InProgress,
        Initial,
    }
}
