// Stand-in for the framework's EInitMessage enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EInitMessage
    {
        SupportLevelInfo,
        Warranty,
    }
}
