// Stand-in for the framework's encryption contract (SecurityHelper).
namespace Torritix.DordeTor.Client.SecurityHelper
{
    public interface IEncryptionDecryption
    {
        /// <summary>Encrypts the text with the key (and salt, when given); the result is Base64 text.</summary>
        string EncryptString(string plainText, string key, string salt = null);

        /// <summary>Decrypts what EncryptString gave for the same key and salt; null or empty text is returned as it is.</summary>
        string DecryptString(string cipherText, string key, string salt = null);
    }
}
