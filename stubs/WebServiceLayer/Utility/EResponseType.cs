// Stand-in for the framework's web service response kind (WebServiceLayer.Utility); its name goes to the UI as text.
namespace Torritix.DordeTor.Client.WebServiceLayer.Utility
{
    public enum EResponseType
    {
        Error,
        NotAllowed,
        Unknown,
    }
}
