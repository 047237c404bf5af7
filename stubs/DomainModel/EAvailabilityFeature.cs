// Stand-in for the framework's EAvailabilityFeature enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// Values are returned as int and share one scale with EWarrantyVisibility, EDeepApiAvailability
    /// and AntivirusCode: 0 = not available / hidden.
    /// </remarks>
    public enum EAvailabilityFeature
    {
        NotApplicable = 0,
        Enabled = 1,
        Disabled = 2,
    }
}
