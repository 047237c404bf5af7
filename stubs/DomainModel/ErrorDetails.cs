// Stand-in for the framework's error details (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public class ErrorDetails
    {
        public int Code { get; set; }

        public string Description { get; set; }

        public string ErrorNumber { get; set; }
    }
}
