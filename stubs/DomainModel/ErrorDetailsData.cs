// Stand-in for the framework's data migration error/status payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class ErrorDetailsData : IResponseData
    {
        public bool Status { get; set; }
        public ErrorCategorySource ErrorCategorySource { get; set; }
        public string WifiName { get; set; }
        public string WifiType { get; set; }
        public string LanName { get; set; }
        public string LanType { get; set; }
        public bool IsSuccess { get; set; }
        public string FailureCode { get; set; }
        public string ErrorCategory { get; set; }
        public string Description { get; set; }
        public bool Recoverable { get; set; }
        public string SourcePCModel { get; set; }
        public string DisplayErrorCode { get; set; }
    }
}
