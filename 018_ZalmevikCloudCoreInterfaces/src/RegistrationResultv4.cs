/*
 * Serializable registration reply with a result code, pod and tenant identity, the customer user's
 * name and uuid, and a proxy guid with its certificate as Base64 text. Unlike
 * RegistrationResultv3, it holds no admin credentials and adds a VersionMismatch code.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class RegistrationResultv4
    {
        public enum ResultCode
        {
            /// <summary>
            /// Zero is UnknownError, so an unset Code never reads as Success.
            /// </summary>
            UnknownError = 0,
            Success = 1,
            UnAuthorized = 2,
            VersionMismatch = 3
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

        public string CustomerUserName
        {
            get;
            set;
        }

        public string CustomerUserUuid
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
                // Null or empty text returns null; otherwise the text is decoded again on every
                // read.
                if (!string.IsNullOrEmpty(this.ProxyCertificateBase64))
                {
                    // Returns a fresh certificate on each call, loaded with an empty password into
                    // the machine key set with persisted keys. Invalid Base64 throws
                    // FormatException from Convert.FromBase64String.
                    return new X509Certificate2(Convert.FromBase64String(this.ProxyCertificateBase64), string.Empty, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                }

                return null;
            }
        }
    }
}
