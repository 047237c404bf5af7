// Stand-in for the framework's DomainModel.Constants namespace: src imports it but uses no type from it, so this only makes the namespace exist.
namespace Torritix.DordeTor.Client.DomainModel.Constants
{
    internal static class NamespaceAnchor
    {
    }
}
