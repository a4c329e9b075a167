// Stand-in for the maker's rySafe library (AES, MD5Sha1), written from the project's calls: real
// AES-256-CBC and MD5 from the framework.
using System;
using System.Security.Cryptography;
using System.Text;

namespace rySafe
{
    public static class AES
    {
        /// <summary>
        /// Key and IV drawn from the password text.
        /// </summary>
        private static Aes Create(string password)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
            using (MD5 md5 = MD5.Create())
            {
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
            return aes;
        }

        /// <summary>
        /// Base64 of the encrypted UTF-8 text.
        /// </summary>
        public static string Encode(string text, string password)
        {
            using (Aes aes = Create(password))
            using (ICryptoTransform enc = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// The text that Encode encrypted; "" when it cannot be decrypted.
        /// </summary>
        public static string Decode(string base64, string password)
        {
            try
            {
                using (Aes aes = Create(password))
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    byte[] data = Convert.FromBase64String(base64);
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch
            {
                return "";
            }
        }
    }

    public static class MD5Sha1
    {
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GetMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }
    }
}
