// Stand-in for the framework's agent response (DomainModel): what the host's agents report back.
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class MessageResponse
    {
        public List<RequestDetails> RequestDetails { get; set; }

        public int Progress { get; set; }

        public IResponseData ResponseData { get; set; }

        public ErrorDetails ErrorDetails { get; set; }
    }
}
