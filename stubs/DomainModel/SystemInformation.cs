// Stand-in for the framework's hardware enumeration result (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class SystemInformation : IResponseData
    {
        /// <summary>When the enumeration was taken; cached results older than a day are not reused.</summary>
        public DateTime ModifiedDate { get; set; }
    }
}
