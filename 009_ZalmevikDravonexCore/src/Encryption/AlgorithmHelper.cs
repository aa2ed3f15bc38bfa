/*
 * Factory for the platform crypto-service-provider algorithms used by the encryption code, plus a
 * check of the system FIPS policy. Each Get method returns a new instance that the caller owns and
 * should dispose.
 */
using System.Security.Cryptography;
using Zalmevik.Dravonex.Core.Utilities;

namespace Zalmevik.Dravonex.Core.Encryption
{
    public static class AlgorithmHelper
    {
        private const string REGPATH_FIPS = "SYSTEM\\CurrentControlSet\\Control\\Lsa\\FipsAlgorithmPolicy";
        private const string REGKEY_FIPSENABLED = "Enabled";

        public static SymmetricAlgorithm GetSymmetric()
        {
            return new AesCryptoServiceProvider();
        }

        public static HashAlgorithm GetSha1()
        {
            return new SHA1CryptoServiceProvider();
        }

        public static HashAlgorithm GetSha256()
        {
            return new SHA256CryptoServiceProvider();
        }

        public static HashAlgorithm GetSha512()
        {
            return new SHA512CryptoServiceProvider();
        }

        public static bool FipsEnabled
        {
            get
            {
                // True only when the Enabled DWORD exists under the Lsa FipsAlgorithmPolicy path
                // and equals 1; a missing value counts as disabled.
                int? enabled = RegUtils.GetDwordRegKey(REGPATH_FIPS, REGKEY_FIPSENABLED, false);
                return enabled.HasValue && enabled.Value == 1;
            }
        }

        public static HashAlgorithm GetMD5()
        {
            return new MD5CryptoServiceProvider();
        }
    }
}
