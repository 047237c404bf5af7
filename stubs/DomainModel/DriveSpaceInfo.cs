// Stand-in for the framework's destination drive space info passed between the UI and the data migration service (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DriveSpaceInfo
    {
    }
}
