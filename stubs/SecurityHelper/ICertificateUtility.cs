// Stand-in for the framework's certificate and domain checks contract (SecurityHelper).
namespace Torritix.DordeTor.Client.SecurityHelper
{
    public interface ICertificateUtility
    {
        /// <summary>Whether the origin ("https://host") belongs to a trusted domain.</summary>
        bool ValidateDomain(string origin);

        /// <summary>Whether the file carries a valid signature (from one of the subjects, when given).</summary>
        bool ValidateFileCertificate(string filePath, List<string> subjectNames = null);
    }
}
