// Stand-in for the framework's PUP fixes offered to the UI (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class PupFixAvailable
    {
        public List<PupGroup> Group { get; set; }
    }
}
