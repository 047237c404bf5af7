// Stand-in for the framework's EContactType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EContactType
    {
        PRIMARY,
        Primary,
        SECONDARY,
        Secondary,
    }
}
