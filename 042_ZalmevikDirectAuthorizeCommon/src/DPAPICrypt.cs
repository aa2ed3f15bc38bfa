using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// DPAPI protection of secrets that travel between the tools and the services as base64 text
    /// (proxy passwords, the RADIUS shared secret).
    /// </summary>
    public static class DPAPICrypt
    {
        /// <summary>
        /// Whose key protects the data: the machine's (any account on this computer can decrypt) or
        /// the calling user's.
        /// </summary>
        public enum KeyType
        {
            Users,
            LocalMachine
        }

        /// <summary>
        /// The entropy every caller protects and unprotects with.
        /// </summary>
        public static readonly string Entropy = "DirectAuthorize";

        /// <summary>
        /// Encrypts the secret; the description is kept with the data by DPAPI on Windows and is not
        /// needed to decrypt it. Returns base64 text.
        /// </summary>
        public static string Encrypt(KeyType keyType, SecureString secret, string entropy, string description)
        {
            if (secret == null)
                throw new ArgumentNullException("secret");
            byte[] clear = Encoding.Unicode.GetBytes(secret.ConvertToString());
            try
            {
                return Convert.ToBase64String(ProtectedData.Protect(clear, Encoding.Unicode.GetBytes(entropy ?? string.Empty),
                    keyType == KeyType.LocalMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser));
            }
            finally
            {
                Array.Clear(clear, 0, clear.Length);
            }
        }

        /// <summary>
        /// Decrypts base64 text made by Encrypt with either key; null and the reason in error when it
        /// cannot.
        /// </summary>
        public static SecureString Decrypt(string encrypted, string entropy, out string error)
        {
            error = null;
            byte[] clear = null;
            try
            {
                byte[] data = Convert.FromBase64String(encrypted);
                byte[] optionalEntropy = Encoding.Unicode.GetBytes(entropy ?? string.Empty);
                try
                {
                    clear = ProtectedData.Unprotect(data, optionalEntropy, DataProtectionScope.CurrentUser);
                }
                catch (CryptographicException)
                {
                    clear = ProtectedData.Unprotect(data, optionalEntropy, DataProtectionScope.LocalMachine);
                }
                var secure = new SecureString();
                secure.ReadFromUnicode(clear);
                return secure;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
            finally
            {
                if (clear != null)
                    Array.Clear(clear, 0, clear.Length);
            }
        }
    }
}
