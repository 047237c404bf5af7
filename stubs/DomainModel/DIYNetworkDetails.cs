// Stand-in for the framework's do-it-yourself network optimization record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DIYNetworkDetails
    {
        public string DIYType { get; set; }
        public string Status { get; set; }
        /// <summary>Unix timestamp (seconds).</summary>
        public long ModifiedTime { get; set; }
    }
}
