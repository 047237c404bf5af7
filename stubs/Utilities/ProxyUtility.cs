// Stand-in for the framework's proxy helpers (Utilities).
using System.Net;
using Torritix.DordeTor.Client.DomainModel;

namespace Torritix.DordeTor.Client.Utilities
{
    public static class ProxyUtility
    {
        /// <summary>The web proxy the settings describe; null when no proxy address is set.</summary>
        public static WebProxy ConvertProxyToWebProxy(Proxy proxy)
        {
            if (string.IsNullOrEmpty(proxy?.ProxyAddress))
            {
                return null;
            }
            var webProxy = new WebProxy(proxy.ProxyAddress, proxy.ProxyPort);
            if (!string.IsNullOrEmpty(proxy.ProxyUserName))
            {
                webProxy.Credentials = new NetworkCredential(proxy.ProxyUserName, proxy.ProxySecretCode);
            }
            return webProxy;
        }
    }
}
