// Stand-in for the framework's web service error (WebServiceLayer.Utility): the error part of a reply to the UI.
namespace Torritix.DordeTor.Client.WebServiceLayer.Utility
{
    public class ServiceException
    {
        public string Code { get; set; }

        public string Type { get; set; }

        public string Message { get; set; }
    }
}
