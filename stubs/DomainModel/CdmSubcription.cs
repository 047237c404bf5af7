// Stand-in for the framework's data migration (CDM) subscription (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CdmSubcription
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
