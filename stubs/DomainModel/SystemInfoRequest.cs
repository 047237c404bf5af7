// Stand-in for the framework's hardware enumeration request (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class SystemInfoRequest
    {
        public RequestDetails RequestDetails { get; set; }
        public string Language { get; set; }
        public EEnumerationType EnumerationType { get; set; }
    }
}
