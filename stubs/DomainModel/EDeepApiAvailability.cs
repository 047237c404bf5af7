// Stand-in for the framework's EDeepApiAvailability enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// Same int scale as EAvailabilityFeature: NotRequired = NotApplicable (0).
    /// </remarks>
    public enum EDeepApiAvailability
    {
        NotRequired = (int)EAvailabilityFeature.NotApplicable,
        Default = (int)EAvailabilityFeature.Enabled,
    }
}
