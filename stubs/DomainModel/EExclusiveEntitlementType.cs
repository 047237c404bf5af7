// Stand-in for the framework's EExclusiveEntitlementType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EExclusiveEntitlementType
    {
        CDM,
        DEN,
        DSS,
        GLDSP,
        PSPPENG,
        ProSupport,
    }
}
