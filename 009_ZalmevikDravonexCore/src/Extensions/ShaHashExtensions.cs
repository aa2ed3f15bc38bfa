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
    }
}
