// Stand-in for the framework's IoT telemetry test result (DomainModel.Iot).
namespace Torritix.DordeTor.Client.DomainModel.Iot
{
    public enum TestResult
    {
        Pass,
    }
}
