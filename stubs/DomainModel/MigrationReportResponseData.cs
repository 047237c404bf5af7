// Stand-in for the framework's migration report payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    public class MigrationReportResponseData : IResponseData
    {
        public string MigratedFrom { get; set; }
        public bool RebootRequired { get; set; }
        public string ReasonForRebootKey { get; set; }
        public string ReasonForRebootValue { get; set; }
        public string TimeElapsed { get; set; }
        public MigrationReportSummary.UserSettings UserSettings { get; set; }
        public MigrationReportSummary.CommonFolder CommonFolder { get; set; }
        public string MigrationOccuredDate { get; set; }
        public string MigrationOccuredTime { get; set; }
        public DriveSpaceInfo DriveSpaceInfo { get; set; }
        public MigrationReportSummary.MigrationReport MigrationReport { get; set; }
    }
}
