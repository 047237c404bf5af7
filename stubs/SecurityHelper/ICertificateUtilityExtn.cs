// Stand-in for the framework's URL and local certificate helpers contract (SecurityHelper).
using System.Security.Cryptography.X509Certificates;

namespace Torritix.DordeTor.Client.SecurityHelper
{
    public interface ICertificateUtilityExtn
    {
        /// <summary>Whether the URL is absolute and on a trusted domain.</summary>
        bool ValidateUrl(string url);

        /// <summary>Creates a self-signed localhost server certificate, saves it as a .pfx in the folder and returns it.</summary>
        X509Certificate2 CreateSelfSignCertificate(string certificateFolder);
    }
}
