// Stand-in for the framework's EEnvironmentType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EEnvironmentType
    {
        PRODUCTION,
        SIT,
        UAT,
    }
}
