// Stand-in for the framework's EHttpRestVerb enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EHttpRestVerb
    {
        POST,
    }
}
