// Stand-in for the framework's data migration pre-check result (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class PrecheckMigrationResponseData : IResponseData
    {
        public bool Success { get; set; }
        public bool Status { get; set; }
        public ECdmErrorCategory ErrorCategory { get; set; }
        public EErrorType ErrorType { get; set; }
        public string DisplayErrorCode { get; set; }
        public string Network { get; set; }
        public string NetworkName { get; set; }
        public List<string> ApplicationsList { get; set; }
    }
}
