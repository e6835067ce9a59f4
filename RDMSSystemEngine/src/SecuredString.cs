/*
 * Encrypt and Decrypt turn a string into Base64 of the 16-byte IV followed by the AES cipher text,
 * and back again. The AES key is derived by PBKDF2 from the key string, with a fixed salt and
 * 10000 iterations. Because the IV is random on each call, the same text and key encrypt to
 * different strings, while any Encrypt output decrypts with the same key string. Null and empty
 * strings pass through unchanged.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RDMSSystemEngine
{
    /// <summary>
    /// Encryption at rest of the settings and credentials: AES with a key derived from the key
    /// string and a random IV stored before the cipher text, all as Base64.
    /// </summary>
    public static class SecuredString
    {
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("RDMSSystemEngine.SecuredString");

        public static string Encrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            using (var aes = CreateAes(key))
            using (var output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                // The CryptoStream is disposed before ToArray, which flushes the final padded
                // block into the output.
                using (var cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var data = Encoding.UTF8.GetBytes(text);
                    cryptoStream.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var data = Convert.FromBase64String(text);
            using (var aes = CreateAes(key))
            {
                // AES has a 128-bit block, so this reads the first 16 bytes as the IV written by
                // Encrypt.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(key, salt, 10000))
            {
                aes.Key = derive.GetBytes(32);
            }
            // Encrypt uses this fresh IV; Decrypt replaces it with the one read from the data.
            aes.GenerateIV();
            return aes;
        }
    }
}
