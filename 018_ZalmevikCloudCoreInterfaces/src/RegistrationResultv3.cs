/*
 * Serializable registration reply holding a result code, pod and tenant identity, admin
 * credentials, and a proxy guid with its certificate as Base64 text. ProxyCertificate decodes that
 * text on every read, so the string is the only stored certificate state.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class RegistrationResultv3
    {
        public enum ResultCode
        {
            /// <summary>
            /// Zero is UnknownError, so a reply whose Code is never set does not read as Success.
            /// </summary>
            UnknownError = 0,
            Success = 1,
            UnAuthorized = 2
        }

        public ResultCode Code
        {
            set;
            get;
        }

        public string PodFqdn
        {
            get;
            set;
        }

        public string TenantId
        {
            get;
            set;
        }

        public string Alias
        {
            get;
            set;
        }

        public string AdminUser
        {
            get;
            set;
        }

        public string AdminPass
        {
            get;
            set;
        }

        /// <summary>
        /// Registration certificate
        /// </summary>
        public string ProxyCertificateBase64
        {
            get;
            set;
        }

        /// <summary>
        /// The generated unique ID
        /// </summary>
        public string ProxyGuid
        {
            get;
            set;
        }

        /// <summary>
        /// The Zalmevik X509Certificate
        /// </summary>
        public X509Certificate2 ProxyCertificate
        {
            get
            {
                // Null or empty Base64 text returns null instead of throwing.
                if (!string.IsNullOrEmpty(this.ProxyCertificateBase64))
                {
                    // Each read builds a new certificate from the decoded bytes with an empty
                    // password, in the machine key set with PersistKeySet. Malformed Base64 makes
                    // Convert.FromBase64String throw FormatException.
                    return new X509Certificate2(Convert.FromBase64String(this.ProxyCertificateBase64), string.Empty, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                }

                return null;
            }
        }
    }
}
