// Stand-in for the framework's unchecked-folder entry sent to the data migration service (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class DeselectedCommonFiles
    {
    }
}
