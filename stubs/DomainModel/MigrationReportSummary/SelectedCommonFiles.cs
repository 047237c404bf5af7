// Stand-in for the framework's common-folder selection sent by the UI (DomainModel.MigrationReportSummary).
namespace Torritix.DordeTor.Client.DomainModel.MigrationReportSummary
{
    public class SelectedCommonFiles
    {
    }
}
