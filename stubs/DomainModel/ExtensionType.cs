// Stand-in for the framework's plug-in extension types (DomainModel): the numbers the agent terminator takes.
namespace Torritix.DordeTor.Client.DomainModel
{
    public static class ExtensionType
    {
        public const int SecondaryExtension = 2;
    }
}
