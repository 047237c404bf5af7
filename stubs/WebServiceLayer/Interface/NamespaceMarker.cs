// Stand-in for the namespace Torritix.DordeTor.Client.WebServiceLayer.Interface (the framework's web service contracts): src imports it but uses none of its types, so it only needs to exist.
namespace Torritix.DordeTor.Client.WebServiceLayer.Interface
{
    internal static class NamespaceMarker
    {
    }
}
