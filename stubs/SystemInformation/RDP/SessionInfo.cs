// Stand-in for the framework's session details (SystemInformation.RDP).
namespace Torritix.DordeTor.Client.SystemInformation.RDP
{
    public class SessionInfo
    {
        /// <summary>True when the user works over a remote session.</summary>
        public bool IsRdp { get; set; }
    }
}
