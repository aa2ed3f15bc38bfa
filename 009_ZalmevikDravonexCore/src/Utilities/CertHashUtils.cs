/*
 * Converts certificate hashes between raw bytes and hex thumbprint strings. BitConverter gives
 * uppercase pairs joined by dashes, which are stripped, so {0xAB, 0x01} becomes "AB01".
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class CertHashUtils
    {
        public static string GetThumbrintFromHash(byte[] certHash)
        {
            return BitConverter.ToString(certHash).Replace("-", string.Empty);
        }

        public static byte[] GetHashFromThumbprint(string certThumbprint)
        {
            int chars = certThumbprint.Length;
            var certHash = new byte[chars / 2];

            for (int i = 0; i < chars; i += 2)
            {
                // Each pair of characters is parsed as one base-16 byte.
                certHash[i / 2] = Convert.ToByte(certThumbprint.Substring(i, 2), 16);
            }
            return certHash;
        }
    }
}
