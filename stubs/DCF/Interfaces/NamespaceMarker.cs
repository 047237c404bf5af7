// Stand-in for the namespace DCF.Interfaces (the host's plug-in interfaces): src imports it but uses none of its types, so it only needs to exist.
namespace DCF.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}
