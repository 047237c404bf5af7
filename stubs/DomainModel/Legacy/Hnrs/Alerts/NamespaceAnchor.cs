// Stand-in for the framework's DomainModel.Legacy.Hnrs.Alerts namespace: src imports it but names no type from it, so this only makes the namespace exist.
namespace Torritix.DordeTor.Client.DomainModel.Legacy.Hnrs.Alerts
{
    internal static class NamespaceAnchor
    {
    }
}
