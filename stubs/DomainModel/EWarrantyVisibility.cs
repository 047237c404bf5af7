// Stand-in for the framework's EWarrantyVisibility enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// Same int scale as EAvailabilityFeature: AvScanNone = NotApplicable (0), AvScanDefault = Enabled (1).
    /// </remarks>
    public enum EWarrantyVisibility
    {
        AvScanNone = (int)EAvailabilityFeature.NotApplicable,
        AvScanDefault = (int)EAvailabilityFeature.Enabled,
    }
}
