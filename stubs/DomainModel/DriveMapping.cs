// Stand-in for the framework's source-to-target drive mapping sent to the data migration service (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DriveMapping
    {
    }
}
