// Stand-in for the framework's entitlement checks (Utilities).
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Utilities
{
    public static class ValidationUtility
    {
        private static readonly string[] ElevatedServiceLevels =
        {
            nameof(EExclusiveEntitlementType.ProSupport),
            nameof(EExclusiveEntitlementType.GLDSP),
            nameof(EExclusiveEntitlementType.PSPPENG),
        };

        /// <summary>
        /// True only for an active, unexpired warranty of a ProSupport service level; no warranty is not elevated.
        /// </summary>
        public static bool IsElevatedAccountWithValidWarranty(WarrantyDetails warranty)
        {
            return warranty != null
                && ElevatedServiceLevels.Any(level => string.Equals(level, warranty.ServiceLevelCode, StringComparison.OrdinalIgnoreCase))
                && warranty.ExpiryDate >= DateTime.Now
                && string.Equals(warranty.StatusDescription, "Active", StringComparison.OrdinalIgnoreCase);
        }
    }
}
