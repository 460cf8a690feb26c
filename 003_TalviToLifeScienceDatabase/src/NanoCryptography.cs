/*
 * Turns strings into Base64 DES ciphertext and back, using one 8-byte value as both key and IV.
 * Decrypt reverses Encrypt only for text produced with the same value. SystemDatabase.Password
 * relies on Decrypt to turn the stored registry value into plain text.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace TalviTo.LifeScience.Database
{
    class NanoCryptography
    {
        // DES secret key and initialization vector. Both must be 8 bytes.
        static byte[] keyAndIV = Encoding.ASCII.GetBytes("CHANGEME");

        /// <summary>
        /// Null or empty input throws ArgumentNullException before any work. The writer is flushed
        /// so its buffered characters reach the crypto stream, and FlushFinalBlock then pads and
        /// emits the last block. Only memoryStream.Length bytes are encoded because GetBuffer can
        /// return a larger array. Any failure is rethrown as a plain Exception that keeps only the
        /// message.
        /// </summary>
        public static string Encrypt(string originalString)
        {
            if (string.IsNullOrEmpty(originalString))
                throw new ArgumentNullException("Cannot encrypt an empty string.");

            try
            {
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(keyAndIV, keyAndIV), CryptoStreamMode.Write);
                StreamWriter writer = new StreamWriter(cryptoStream);
                writer.Write(originalString);
                writer.Flush();
                cryptoStream.FlushFinalBlock();
                writer.Flush();
                return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
            }
            catch (Exception ex)
            {
                throw new Exception("Encryption failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Input must be Base64. Malformed text, or ciphertext from another key, surfaces as an
        /// Exception with the prefix "Decryption failed: ".
        /// </summary>
        public static string Decrypt(string cryptedString)
        {
            if (string.IsNullOrEmpty(cryptedString))
                throw new ArgumentNullException("Cannot decrypt an empty string.");

            try
            {
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
                CryptoStream cryptoStream = new CryptoStream(memoryStream,
                    cryptoProvider.CreateDecryptor(keyAndIV, keyAndIV),
                    CryptoStreamMode.Read);
                StreamReader reader = new StreamReader(cryptoStream);
                return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new Exception("Decryption failed: " + ex.Message);
            }
        }
    }
}
