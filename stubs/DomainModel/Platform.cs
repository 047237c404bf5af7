// Stand-in for the framework's platform names (DomainModel), usable in attributes.
namespace Torritix.DordeTor.Client.DomainModel
{
    public static class Platform
    {
        public const string Windows = "windows";
    }
}
