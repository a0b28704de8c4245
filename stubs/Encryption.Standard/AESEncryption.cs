// Stand-in for the Encryption.Standard library, which no registry serves: the one member
// UserService calls, doing real AES (CBC, random IV put before the cipher text, key from SHA-256 of
// the secret), encoded as Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Encryption.Standard.BusinessServices
{
    public static class AESEncryption
    {
        public static string EncryptString(string text, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                var result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}
