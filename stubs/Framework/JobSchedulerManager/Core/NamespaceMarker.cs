// Stand-in for the namespace Torritix.Client.Framework.JobSchedulerManager.Core (the host framework's job scheduler): src imports it but uses none of its types, so it only needs to exist.
namespace Torritix.Client.Framework.JobSchedulerManager.Core
{
    internal static class NamespaceMarker
    {
    }
}
