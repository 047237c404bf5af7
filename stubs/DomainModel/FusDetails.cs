// Stand-in for the framework's file upload service result (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class FusDetails
    {
        public bool Status { get; set; }
        public string ErrorNumber { get; set; }
        public string Description { get; set; }
    }
}
