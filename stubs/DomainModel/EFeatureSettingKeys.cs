// Stand-in for the framework's EFeatureSettingKeys enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EFeatureSettingKeys
    {
        HashDBDetails,
        TimeInterval,
        ValidityInHours,
    }
}
