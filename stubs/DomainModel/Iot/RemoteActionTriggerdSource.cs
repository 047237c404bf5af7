// Stand-in for the framework's IoT remote action trigger source (DomainModel.Iot).
namespace Torritix.DordeTor.Client.DomainModel.Iot
{
    public enum RemoteActionTriggerdSource
    {
        ApplyDriverUpdates,
    }
}
