// Stand-in for the framework's web service response code (WebServiceLayer.Utility); its name goes to the UI as text.
namespace Torritix.DordeTor.Client.WebServiceLayer.Utility
{
    public enum EResponseCode
    {
        DomainValidationFailed,
        InvalidHostIPAddress,
        InvalidRequest,
        SessionSaveFailed,
        Unknown,
        UrlValidationFailed,
    }
}
