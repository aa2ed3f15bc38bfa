using System.DirectoryServices.Protocols;

namespace Zalmevik.PV.Windows
{
    /// <summary>
    /// LDAP result codes as raw integers for comparing with error codes reported by the directory.
    /// </summary>
    class LDAPErrorCode
    {
        /// <summary>
        /// Auth failed due to bad credentials.
        /// </summary>
        public const int LDAP_INVALID_CREDENTIALS = 49;

        /// <summary>
        /// Occurs in the event of a network outage or connection timeout.
        /// </summary>
        public const int LDAP_SERVER_DOWN = 81;
    }
}
