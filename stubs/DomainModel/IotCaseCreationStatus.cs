// Stand-in for the framework's IoT hardware remediation case status enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum IotCaseCreationStatus
    {
        Completed,
        Failed,
        Stop,
    }
}
