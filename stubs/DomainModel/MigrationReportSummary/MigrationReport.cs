// Stand-in for the framework's migration report location (DomainModel.MigrationReportSummary).
namespace Torritix.DordeTor.Client.DomainModel.MigrationReportSummary
{
    public class MigrationReport
    {
        public string Path { get; set; }
    }
}
