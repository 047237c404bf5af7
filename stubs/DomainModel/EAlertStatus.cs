// Stand-in for the framework's EAlertStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EAlertStatus
    {
        CaseThrottling,
        DP,
    }
}
