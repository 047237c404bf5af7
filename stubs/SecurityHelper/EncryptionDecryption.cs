// Stand-in for the framework's encryption (SecurityHelper): AES-256-GCM with a key derived from the given key text.
using System.Security.Cryptography;
using System.Text;

namespace Torritix.DordeTor.Client.SecurityHelper
{
    public class EncryptionDecryption : IEncryptionDecryption
    {
        private const int NonceSize = 12;

        private const int TagSize = 16;

        private const int KeyDerivationIterations = 100_000;

        /// <summary>Salt of the key derivation when the caller gives none.</summary>
        private const string DefaultSalt = "Torritix.DordeTor.Client.SecurityHelper";

        /// <summary>The result is Base64 of nonce, tag and cipher text.</summary>
        public string EncryptString(string plainText, string key, string salt = null)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            byte[] output = new byte[NonceSize + TagSize + plain.Length];
            Span<byte> nonce = output.AsSpan(0, NonceSize);
            RandomNumberGenerator.Fill(nonce);
            using var aes = new AesGcm(DeriveKey(key, salt), TagSize);
            aes.Encrypt(nonce, plain, output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize));
            return Convert.ToBase64String(output);
        }

        /// <summary>Throws CryptographicException when the text was not encrypted with this key and salt, or was altered.</summary>
        public string DecryptString(string cipherText, string key, string salt = null)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }
            byte[] input = Convert.FromBase64String(cipherText);
            byte[] plain = new byte[input.Length - NonceSize - TagSize];
            using var aes = new AesGcm(DeriveKey(key, salt), TagSize);
            aes.Decrypt(input.AsSpan(0, NonceSize), input.AsSpan(NonceSize + TagSize), input.AsSpan(NonceSize, TagSize), plain);
            return Encoding.UTF8.GetString(plain);
        }

        private static byte[] DeriveKey(string key, string salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(key, Encoding.UTF8.GetBytes(salt ?? DefaultSalt), KeyDerivationIterations, HashAlgorithmName.SHA256, 32);
        }
    }
}
