/*
 * Encrypts text with AES in CBC mode under a key read from configuration. init must run first,
 * inside a request, because it reaches configuration through the current HttpContext, and it
 * reports whether a key was found. Each call uses the fresh random IV that Aes.Create makes, UTF-8
 * bytes and PKCS7 padding, so the result is 16 IV bytes followed by the ciphertext.
 */
using System.Security.Cryptography;
using System.Text;

namespace GALLANIX.WebServer.Handlers.Authentication
{
    public enum SAMLFeature { Unknown, CVAccounts }

    // AES with the key (base64) of appsettings.json's CryptoHelper:Key; the IV leads the encrypted bytes.
    public class CryptoHelper
    {
        private byte[] key;

        public bool init()
        {
            var configured = new HttpContextAccessor().HttpContext?.RequestServices.GetRequiredService<IConfiguration>()["CryptoHelper:Key"];
            key = string.IsNullOrEmpty(configured) ? null : Convert.FromBase64String(configured);
            return key != null;
        }

        public byte[] EncryptStringToBytes(string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV)).ToArray();
        }
    }
}
