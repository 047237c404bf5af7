// Stand-in for the framework's remote support (Torritix Connect) session details (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class TorritixConnectDetails
    {
        public bool? TorritixConnectStatus { get; set; }
        public DateTime TorritixConnectTimeStamp { get; set; }
        public DateTime ToolKitTimeStamp { get; set; }
        public string Passcode { get; set; }
        /// <summary>Name of an ETorritixConnect value.</summary>
        public string Type { get; set; }
    }
}
