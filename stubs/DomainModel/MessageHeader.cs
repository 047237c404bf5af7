// Stand-in for the framework's message header (DomainModel): which handler, and the payload.
namespace Torritix.DordeTor.Client.DomainModel
{
    public class MessageHeader
    {
        public string MessageID { get; set; }

        public string Command { get; set; }

        public Dictionary<string, object> Message { get; set; }

        public Dictionary<string, object> Progress { get; set; }

        public bool Status { get; set; }

        public object ErrorDetails { get; set; }
    }
}
