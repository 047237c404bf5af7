// Stand-in for the framework's message metadata (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class MetaData
    {
        public EClientSource Source { get; set; }

        public EClientSource Target { get; set; }

        public string SessionSignature { get; set; }

        public long SequenceNumber { get; set; }

        public EMessageType MessageType { get; set; }

        public bool AckRequired { get; set; }

        public string Version { get; set; }
    }
}
