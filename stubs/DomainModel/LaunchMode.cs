// Stand-in for the framework's UI launch mode enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum LaunchMode
    {
        GUI,
        HeadlessFull,
        ListenToTTK,
        Quite,
    }
}
