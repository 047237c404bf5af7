// Stand-in for the framework's report folder tree request to the data migration agent (DomainModel.MigrationReportSummary).
namespace Torritix.DordeTor.Client.DomainModel.MigrationReportSummary
{
    public class ReportFolderTreeDetailsToCdm
    {
        public List<string> RootDirectory { get; set; }
        public List<string> Category { get; set; }
    }
}
