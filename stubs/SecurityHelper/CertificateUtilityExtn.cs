// Stand-in for the framework's URL and local certificate helpers (SecurityHelper).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.DordeTor.Client.SecurityHelper
{
    public class CertificateUtilityExtn : ICertificateUtilityExtn
    {
        public const string CertificateFileName = "localhost.pfx";

        private readonly ICertificateUtility _certificateUtility;

        public CertificateUtilityExtn(ICertificateUtility certificateUtility)
        {
            _certificateUtility = certificateUtility;
        }

        public bool ValidateUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && _certificateUtility.ValidateDomain($"{uri.Scheme}://{uri.Host}");
        }

        /// <summary>Valid for one year, for localhost and 127.0.0.1; the .pfx has no password and replaces an earlier one.</summary>
        public X509Certificate2 CreateSelfSignCertificate(string certificateFolder)
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var subjectAlternativeNames = new SubjectAlternativeNameBuilder();
            subjectAlternativeNames.AddDnsName("localhost");
            subjectAlternativeNames.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(subjectAlternativeNames.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1));
            byte[] pfx = certificate.Export(X509ContentType.Pfx);
            Directory.CreateDirectory(certificateFolder);
            File.WriteAllBytes(Path.Combine(certificateFolder, CertificateFileName), pfx);
            return X509CertificateLoader.LoadPkcs12(pfx, null, X509KeyStorageFlags.Exportable);
        }
    }
}
