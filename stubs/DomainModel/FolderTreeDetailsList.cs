// Stand-in for the framework's migration folder tree payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class FolderTreeDetailsList : IResponseData
    {
        public string FailureCode { get; set; }
        public string Description { get; set; }
        public string ErrorCategory { get; set; }
        public List<object> FolderTreeDetails { get; set; }
    }
}
