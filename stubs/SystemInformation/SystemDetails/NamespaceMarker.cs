// Stand-in for the namespace Torritix.DordeTor.Client.SystemInformation.SystemDetails (the framework's system details readers): src imports it but uses none of its types, so it only needs to exist.
namespace Torritix.DordeTor.Client.SystemInformation.SystemDetails
{
    internal static class NamespaceMarker
    {
    }
}
