// Stand-in for the framework's EDriverScanStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDriverScanStatus
    {
        Complete,
        Failed,
        UpdateAvailable,
    }
}
