// Stand-in for the framework's server access keys (Utilities.KeyCodeConverters).
namespace Torritix.DordeTor.Client.Utilities.KeyCodeConverters
{
    public class TorritixServerAccessProvider
    {
        /// <summary>
        /// The key of the stand-in's own encryption (EncryptionDecryption) of the endpoint values in the settings files.
        /// </summary>
        public const string AccessProviderKey = "UICore stand-in endpoint settings key";

        public static TorritixServerAccessProvider Instance { get; } = new TorritixServerAccessProvider();

        /// <summary>
        /// The security-token service's function keys per environment. The maker's keys are not part of this
        /// stand-in, so none is set unless a caller sets one.
        /// </summary>
        public string UATSecurityTokenAccessCard { get; set; }

        public string SITSecurityTokenAccessCard { get; set; }

        public string PRODSecurityTokenAccessCard { get; set; }
    }
}
