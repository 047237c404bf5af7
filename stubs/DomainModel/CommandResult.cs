// Stand-in for the framework's IoT command result sent device-to-cloud (DomainModel).
using Torritix.DordeTor.Client.DomainModel.Iot;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class CommandResult
    {
        public RemoteScanCommand Cmd { get; set; }
        public Dictionary<string, object> Details { get; set; }
        public string ErrorCode { get; set; }
        public RemoteActionTriggerdSource src { get; set; }
    }
}
