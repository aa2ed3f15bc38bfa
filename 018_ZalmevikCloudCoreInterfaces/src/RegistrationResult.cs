using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// A structure to communicate resulting state of proxy registration
    /// </summary>
    [Serializable]
    public class RegistrationResult
    {
        /// <summary>
        /// Result code of the registration action in the cloud.
        /// </summary>
        public ResultCode Code { get; set; }

        /// <summary>
        /// Base64-encoded proxy site 'client' certificate, if any.
        /// This certificate is used to identifies the proxy with the cloud for proxy-initiated registration calls.
        /// </summary>
        public string ProxyCertificateBase64 { get; set; }

        /// <summary>
        /// X509 certificate that is base64-decoded from the ProxyCertificateBase64 property, or null if not present
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 ProxyCertificate
        {
            // Each read decodes the base64 text again and builds a new certificate object, so
            // callers that need it more than once should keep the result instead of reading the
            // property repeatedly.
            get
            {
                // Null or empty text yields null rather than an exception; text that is not valid
                // base64 makes Convert.FromBase64String throw a FormatException.
                if (!string.IsNullOrEmpty(ProxyCertificateBase64))
                    return new System.Security.Cryptography.X509Certificates.X509Certificate2(
                        System.Convert.FromBase64String(ProxyCertificateBase64),
                        string.Empty,
                        System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.MachineKeySet
                        | System.Security.Cryptography.X509Certificates.X509KeyStorageFlags.PersistKeySet);
                else
                    return null;
            }
        }

        /// <summary>
        /// Proxy identifier issued by the cloud on registration; it may be empty when Code is not
        /// Success.
        /// </summary>
        public string ProxyId { get; set; }

        /// <summary>
        /// Globally unique identifier representing the proxy service within this agent installation.
        /// For agents that serve multiple directory domains, this guid represents the resulting service that was installed to perform that function.
        /// </summary>
        public string ProxyGuid { get; set; }

        /// <summary>
        /// alias of the tenant we are inquiring about
        /// </summary>
        public string TenantAlias { get; set; }

        /// <summary>
        /// Parameterless constructor so serializers can create the object; Code then stays at
        /// UnknownError (0).
        /// </summary>
        public RegistrationResult()
        { }

        /// <summary>
        /// Shorthand for failure results where only the code matters and the other fields are left
        /// null.
        /// </summary>
        public RegistrationResult(ResultCode code)
        {
            Code = code;
        }

        /// <summary>
        /// Possible result codes to a proxy registration request
        /// </summary>
        public enum ResultCode
        {
            /// <summary>
            /// Unspecified or unknown
            /// </summary>
            UnknownError = 0,
            /// <summary>
            /// Registration is successful
            /// </summary>
            Success = 1,
            /// <summary>
            /// Request to authenticate the registration request failed (invalid or revoked certificate/private key)
            /// </summary>
            AuthRequestError = 2,
            /// <summary>
            /// Registration request is not allowed
            /// </summary>
            AccessDenied = 3,
            /// <summary>
            /// SystemId is in unregistered forest resolved by a registered agent in other forest
            /// </summary>
            SystemIdInOtherForest = 4,
            /// <summary>
            /// SystemId is not found in registered pod's directory
            /// </summary>
            SystemIdNotFound = 5,
            /// <summary>
            /// No authentication provided when registering proxy in unregistered forest
            /// </summary>
            UnAuthorized = 6,
            /// <summary>
            /// Invalid request, such as passing in incomplete information.
            /// </summary>
            InvalidReuqest = 7,
            /// <summary>
            /// When unregistered forest is registered, fetching pod info fail. Agent agent will delete the registered forest.
            /// </summary>
            PodFetchError = 8,
        }
    }

    /// <summary>
    /// A structure to communicate resulting state of proxy authentication
    /// </summary>
    [Serializable]
    public class AuthenticationResult
    {
        /// <summary>
        /// Result code of the authentication action in the cloud
        /// </summary>
        public ResultCode Code { get; set; }

        /// <summary>
        /// Lsit of proxy IDs associated with authentication attempt that may be used to acquire a proxy configuration
        /// </summary>
        public System.Collections.Generic.List<string> ProxyIds { get; set; }

        /// <summary>
        /// Possible result codes to a proxy registration request
        /// </summary>
        public enum ResultCode
        {
            /// <summary>
            /// Unspecified or unknown
            /// </summary>
            UnknownError = 0,
            /// <summary>
            /// Authentication is successful
            /// </summary>
            Success = 1,
            /// <summary>
            /// Request to authenticate the request failed (invalid or revoked certificate/private key)
            /// </summary>
            RequestError = 2,
            /// <summary>
            /// Authentication request is not allowed
            /// </summary>
            AccessDenied = 3,
        }
    }

    /// <summary>
    /// An exception to represent a failure during a customer validation action
    /// </summary>
    /// <remarks>
    /// Used to return error information back to the portal UI during the process of registering a new
    /// user directory associated with a customer tenant.
    /// </remarks>
    public class CustomerValidationErrorException : Exception
    {
        /// <summary>
        /// Additional error information
        /// </summary>
        public Exception Error { get; set; }
    }

    /// <summary>
    /// An exception type to represent failure during customer authentication when establishing a connector communication channel
    /// </summary>
    public class CustomerAuthenticationFailureException : Exception
    {

    }

    /// <summary>
    /// Exception used to handle the special case of the SystemId being in a registered forest, except currently serviced by a different agent instance.
    /// </summary>
    public class SystemIdInOtherForestException : Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="message">string message can be used to store the proxy name to reveal</param>
        public SystemIdInOtherForestException(string message) : base(message) { }
    }

    /// <summary>
    /// Exception for the case where the SystemId could not be found in the registered forest.
    /// </summary>
    public class SystemIdNotFoundException : Exception
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="message">string message can be used to store the name of the forest that expected to contain the SystemId</param>
        public SystemIdNotFoundException(string message) : base(message) { }
    }
}
