// Stand-in for the framework's data migration compatibility error entry (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class CompatibilityErrorList
    {
        public string ErrorCategory { get; set; }
        public ECdmDisplayStatus DisplayStatus { get; set; }
    }
}
