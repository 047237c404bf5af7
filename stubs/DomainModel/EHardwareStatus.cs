// Stand-in for the framework's EHardwareStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EHardwareStatus
    {
        /// <summary>First member: no hardware status known (default value).</summary>
        None,
        Degraded,
        Detected,
        Failed,
        Healthy,
        NotScheduled,
        OK,
        Red,
        ShowRecommendedActionsCru,
        ShowRecommendedActionsFru,
        Unknown,
        Warning,
    }
}
