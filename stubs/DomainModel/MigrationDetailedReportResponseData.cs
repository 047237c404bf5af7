// Stand-in for the framework's migration detailed report payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationDetailedReportResponseData : IResponseData
    {
        public MigrationReportSummary.MigrationReport MigrationReport { get; set; }
        public string MigrationId { get; set; }
        /// <summary>Callers cast it to Dictionary&lt;string, object&gt;.</summary>
        public object SumamryData { get; set; }
        public List<string> UserAccounts { get; set; }
        public MigrationReportSummary.UserSettings UserSettings { get; set; }
        public List<object> FolderTreeDetailsCoreToUI { get; set; }
    }
}
