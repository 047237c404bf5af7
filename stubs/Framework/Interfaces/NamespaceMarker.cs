// Stand-in for the namespace Torritix.Client.Framework.Interfaces (the host framework's interfaces): src imports it but uses none of its types, so it only needs to exist.
namespace Torritix.Client.Framework.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}
