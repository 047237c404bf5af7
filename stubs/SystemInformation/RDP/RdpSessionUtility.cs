// Stand-in for the framework's remote session reader (SystemInformation.RDP); here a remote desktop or shell session counts as remote.
namespace Torritix.DordeTor.Client.SystemInformation.RDP
{
    public class RdpSessionUtility : IRdpSessionUtility
    {
        public SessionInfo GetSessionInfo(bool isRemoteSessionInfoRequired)
        {
            return new SessionInfo
            {
                // The remote desktop server and the remote shell each mark their sessions in the environment.
                IsRdp = isRemoteSessionInfoRequired
                    && (Environment.GetEnvironmentVariable("XRDP_SESSION") != null || Environment.GetEnvironmentVariable("SSH_CONNECTION") != null)
            };
        }
    }
}
