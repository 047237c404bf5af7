// Stand-in for the framework's data migration verification code request (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class PairingVerificationCodeRequestData : IResponseData
    {
        public string ValidationRegEx { get; set; }
        public int VerificationCodeLength { get; set; }
    }
}
