// Stand-in for the namespace Torritix.DordeTor.Client.AutoUpdateUtilities.Contracts (the framework's auto-update contracts): src imports it but uses none of its types, so it only needs to exist.
namespace Torritix.DordeTor.Client.AutoUpdateUtilities.Contracts
{
    internal static class NamespaceMarker
    {
    }
}
