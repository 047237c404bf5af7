// Stand-in for the framework's shared constants (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public static class DordeTorConstants
    {
        public const string EmptyString = "";
    }
}
