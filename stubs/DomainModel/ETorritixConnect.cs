// Stand-in for the framework's ETorritixConnect enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ETorritixConnect
    {
        RemoteAssist,
    }
}
