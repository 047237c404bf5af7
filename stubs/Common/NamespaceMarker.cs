// Stand-in for the namespace Torritix.DordeTor.Client.Common (the framework's common helpers): src imports it but uses none of its types, so it only needs to exist.
namespace Torritix.DordeTor.Client.Common
{
    internal static class NamespaceMarker
    {
    }
}
