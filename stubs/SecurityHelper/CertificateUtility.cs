// Stand-in for the framework's certificate and domain checks (SecurityHelper).
namespace Torritix.DordeTor.Client.SecurityHelper
{
    public class CertificateUtility : ICertificateUtility
    {
        /// <summary>The publisher's domain and this machine, where the stand-in services answer.</summary>
        private static readonly string[] TrustedDomains = { "torritix.com", "localhost" };

        /// <summary>True for an https origin whose host is a trusted domain or one of its sub-domains.</summary>
        public bool ValidateDomain(string origin)
        {
            return Uri.TryCreate(origin, UriKind.Absolute, out Uri uri)
                && uri.Scheme == Uri.UriSchemeHttps
                && TrustedDomains.Any(domain => uri.Host.Equals(domain, StringComparison.OrdinalIgnoreCase)
                    || uri.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Authenticode signatures can't be verified by this stand-in (no WinVerifyTrust here), so no file counts as
        /// validly signed and nothing that depends on this check is started.
        /// </summary>
        public bool ValidateFileCertificate(string filePath, List<string> subjectNames = null)
        {
            return false;
        }
    }
}
