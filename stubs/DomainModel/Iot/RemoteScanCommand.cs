// Stand-in for the framework's IoT remote command names (DomainModel.Iot).
namespace Torritix.DordeTor.Client.DomainModel.Iot
{
    public enum RemoteScanCommand
    {
        RestorePointTelemetry,
        RestorePointUnifiedTelemetry,
    }
}
