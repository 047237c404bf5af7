// Stand-in for the framework's EWarrantyStatus enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EWarrantyStatus
    {
        /// <summary>First member: a warranty that was never filled reads as unknown, i.e. not entitled.</summary>
        Unknown,
        AboutToExpire,
        Active,
        AutoExtended,
        Basic,
        Expired,
        NoWarranty,
        OnTrial,
        PremiumSupport,
        PremiumSupportPlus,
        ProSupport,
        ProSupportPlus,
        TorritixSoftwareSupport,
    }
}
