// Stand-in for the framework's potentially unwanted program group (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class PupGroup
    {
        public string Name { get; set; }
    }
}
