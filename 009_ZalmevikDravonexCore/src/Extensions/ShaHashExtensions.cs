using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalmevik.Dravonex.Core.Extensions
{
    public static class ShaHashExtensions
    {
        /// <summary>
        /// The SHA-256 of the string's UTF-8 bytes, in base64.
        /// </summary>
        public static string Sha256Hash64(this string value)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// The SHA-512 of the string's UTF-8 bytes, in base64.
        /// </summary>
        public static string Sha512Hash64(this string value)
        {
            using (var sha = SHA512.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }
    
        /// <summary>
        /// The string's UTF-8 bytes in base64 that can stand in a URL or header: '-' and '_' for
        /// '+' and '/', no '=' padding.
        /// </summary>
        public static string ToUriSafeBase64String(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    
        /// <summary>
        /// The bytes as hex pairs separated by spaces ("01 ab ff"); null is "null".
        /// </summary>
        public static string ToHexDump(this byte[] data)
        {
            return data == null ? "null" : BitConverter.ToString(data).Replace('-', ' ');
        }
    }
}
