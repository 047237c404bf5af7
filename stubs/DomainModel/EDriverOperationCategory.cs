// Stand-in for the framework's EDriverOperationCategory enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EDriverOperationCategory
    {
        DriverInstall,
        Scan,
    }
}
