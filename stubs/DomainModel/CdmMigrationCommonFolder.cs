// Stand-in for the framework's common-folder selection sent to the data migration service (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CdmMigrationCommonFolder
    {
    }
}
