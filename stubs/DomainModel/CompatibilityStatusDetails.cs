// Stand-in for the framework's data migration compatibility status (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CompatibilityStatusDetails
    {
        public List<CompatibilityErrorList> CompatibilityErrorList { get; set; }
    }
}
