// Stand-in for the framework's proxy settings (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class Proxy
    {
        public string ProxyAddress { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxySecretCode { get; set; }

        /// <summary>The settings as text: callers compare a stored and a requested proxy by it.</summary>
        public override string ToString() => $"{ProxyAddress}:{ProxyPort}:{ProxyUserName}:{ProxySecretCode}";
    }
}
