// Stand-in for the framework's migration info (source PC details) payload (DomainModel).
using Torritix.DordeTor.Client.AgentContracts;

namespace Torritix.DordeTor.Client.DomainModel
{
    /// <remarks>
    /// UserSettings and DriveMappings use the element types the UI sends back in MigrationUI/Start.
    /// </remarks>
    public class MigrationInfoDetailsData : IResponseData
    {
        public List<MigrationReportSummary.UserSettings> UserSettings { get; set; }
        public List<string> UserAccounts { get; set; }
        public object LoggedInUserInfo { get; set; }
        public List<DriveMapping> DriveMappings { get; set; }
        public DriveSpaceInfo DriveSpaceInfo { get; set; }
    }
}
