// Stand-in for the framework's data migration pairing result (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class PairingConfirmationData : IResponseData
    {
        /// <summary>0 when pairing succeeded.</summary>
        public int FailureCode { get; set; }
        public string Component { get; set; }
        public string Details { get; set; }
        public ECdmErrorCategory ErrorCategory { get; set; }
        public bool NewPC { get; set; }
        public string PairingStatus { get; set; }
        public int RetryDelayInSeconds { get; set; }
        public string ModelOfPairedPC { get; set; }
        public string HostnameOfPairedPC { get; set; }
    }
}
