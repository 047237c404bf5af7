// Stand-in for the namespace Torritix.Plugin.Common.Utility (the plug-ins' shared utilities): src imports it but uses none of its types, so it only needs to exist.
namespace Torritix.Plugin.Common.Utility
{
    internal static class NamespaceMarker
    {
    }
}
