// Stand-in for the framework's remote session reader contract (SystemInformation.RDP).
namespace Torritix.DordeTor.Client.SystemInformation.RDP
{
    public interface IRdpSessionUtility
    {
        /// <summary>The current session; whether it is remote is worked out only when asked for.</summary>
        SessionInfo GetSessionInfo(bool isRemoteSessionInfoRequired);
    }
}
