// Stand-in for the framework's data migration (CDM) activity record (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CdmDataMigration
    {
        public string Id { get; set; }
        public ECdmReqMsg MigrationStatus { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public long TimeElapsedInSeconds { get; set; }
        public string SourcePC { get; set; }
        public string MigrationReportPath { get; set; }
    }
}
