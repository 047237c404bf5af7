// Stand-in for the framework's hardware test history entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class HardwareTestHistory
    {
    }
}
