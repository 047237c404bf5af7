// Stand-in for the framework's client request (DomainModel): a named request with key/value arguments.
namespace Torritix.DordeTor.Client.DomainModel
{
    public class ClientRequest
    {
        public string RequestType { get; set; }

        public List<Arguments> RequestArguments { get; set; }

        public List<Arguments> Response { get; set; }
    }
}
