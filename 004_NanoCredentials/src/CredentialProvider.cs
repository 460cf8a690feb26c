/*
 * Derives a fixed-length password from a caller string by mixing it with a key read from an
 * embedded resource and hashing the result. GenerateSystemPassword gets the key from GetKey, which
 * records any failure in the shared static Error field and returns null, then hashes a formatted
 * string with HashString.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace NanoCredentials
{
    public class CredentialProvider
    {
        private static string TYPE_CLASS_NAME = "NanoCredentials.CredentialProvider"; //"[Your Assembly].[Your Class Name]"
        private static string KEY_RESOURCE = @"NanoCredentials.Keys.key.txt";

        public static string Error;
        public static int DEFAULT_PWD_LENGTH = 10;

        private static string HashString(string input, int returnCount)
        {
            using (var hasher = SHA256.Create())
            {
                var pwd = Convert.ToBase64String(hasher.ComputeHash(System.Text.Encoding.Unicode.GetBytes(input)));
                var reg = new Regex("[^a-zA-Z0-9 -]");
                // Non-alphanumeric Base64 characters are removed before truncating; a SHA-256
                // digest gives 44 Base64 characters, so fewer than returnCount may remain after
                // the removal.
                return reg.Replace(pwd, "").Substring(0, returnCount);
            }
        }
        private static string GetKey()
        {
            Type type = Type.GetType(TYPE_CLASS_NAME);
            if (type == null)
            {
                Error = "Cannot lookup private key embedded resource. Invalid class type.";
                return null;
            }
            string key = null;
            try
            {
                using (Stream stream = type.Assembly.GetManifestResourceStream(KEY_RESOURCE))
                {
                    var data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    key = Encoding.UTF8.GetString(data);
                }
                return key;
            }
            catch (Exception ex)
            {
                Error = ex.ToString();
                return null;
            }
        }

        public static string GenerateSystemPassword(string PlainString)
        {
            var key = GetKey();
            // A missing or empty key yields null, with Error describing the cause when GetKey
            // failed.
            if (String.IsNullOrEmpty(key))
                return null;

            // Upper-casing makes the result ignore the letter case of PlainString, so "abc" and
            // "ABC" give the same password.
            return HashString(string.Format("~~{0}|{1}!", PlainString.ToUpper(), key), DEFAULT_PWD_LENGTH);
        }
    }
}
