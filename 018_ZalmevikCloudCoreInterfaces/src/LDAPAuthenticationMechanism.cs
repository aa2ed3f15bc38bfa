using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Defines a list of authentication mechanism available to the LDAP Service.
    /// </summary>
    [Serializable]
    public enum LDAPAuthenticationMechanism
    {
        /// <summary>
        /// Defines that no authentication mechanism has been chosen.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// Defines that verification is to be done anonymously.
        /// </summary>
        Anonymous = 1,
        
        /// <summary>
        /// Defines simple authentication type
        /// </summary>
        SimpleClear = 2,

        /// <summary>
        /// Defines simple authentication with SSL
        /// </summary>
        SimpleSSL = 3,

        /// <summary>
        /// Defines simple authentication with TLS
        /// </summary>
        SimpleTLS = 4,

        /// <summary>
        /// Defines GSS-API without Establishing Security Layers
        /// </summary>
        GSS_API_CLEAR = 5,

        /// <summary>
        /// Defines GSS-API with Establishing Security Layers
        /// </summary>
        GSS_API_SASL = 6
    }
}
