// Stand-in for the framework's debug log upload request (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DebugLogsRequest
    {
        public EDebugLogType DebugLogType { get; set; }
        public List<string> LogFilePath { get; set; }
    }
}
