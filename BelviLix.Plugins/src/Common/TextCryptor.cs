using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// Decrypts text that a service sends encrypted with a shared passphrase: Base64 of the
    /// 16-byte IV followed by the AES-256-CBC cipher text, the key being the SHA-256 of the
    /// passphrase.
    /// </summary>
    public static class TextCryptor
    {
        public static string Decrypt(string cipherText, string passphrase)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (var sha = SHA256.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                byte[] iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                using (var stream = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
