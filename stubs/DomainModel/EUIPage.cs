// Stand-in for the framework's EUIPage enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EUIPage
    {
        Home,
    }
}
