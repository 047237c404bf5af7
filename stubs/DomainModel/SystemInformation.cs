// Stand-in for the framework's hardware enumeration result (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class SystemInformation : IResponseData
    {
        /// <summary>When the enumeration was taken; cached results older than a day are not reused.</summary>
        public DateTime ModifiedDate { get; set; }
        /// <summary>The devices found, by id (e.g. cpu0, vda, eth0); a test of any other device fails.</summary>
        public List<string> Devices { get; set; }
    }
}
