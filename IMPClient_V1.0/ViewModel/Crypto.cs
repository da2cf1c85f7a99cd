using System;
using System.Security.Cryptography;
using System.Text;

namespace IMPClient_V1._0.ViewModel
{
    /*
     * AES-256-CBC of the text: key = SHA-256 of the key text, IV = first 16 bytes of its MD5, lower-case hex out
     * */
    public class Crypto
    {
        public static string Encrypt(string text, string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            using (Aes aes = Aes.Create())
            {
                // SHA-256 gives 32 bytes, the AES-256 key size.
                aes.Key = SHA256.HashData(keyBytes);
                // MD5 gives 16 bytes, one AES block. The same key always gives the same IV, so
                // equal texts give equal output.
                aes.IV = MD5.HashData(keyBytes);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // PKCS7 pads to whole 16-byte blocks: a 5-byte text gives 16 bytes, which is
                    // 32 hex characters.
                    return Convert.ToHexString(cipher).ToLowerInvariant();
                }
            }
        }
    }
}
