using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Unknown also stands for no password URL configured.
    /// </summary>
    public enum ScepPasswordUrlAuthMode
    {
        /// <summary>
        /// Enrollment password URL is not specified.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Authenticate with windows credentials. If username and password
        /// are not specified, logged-on user would be used. Authentication
        /// data is not required in this mode and should be null.
        /// </summary>
        Windows = 1,

        /// <summary>
        /// Authenticate with basic credentials. Corresponding authentication
        /// data object is <see cref="ScepPasswordUrlAuthDataFields"/>
        /// </summary>
        Basic = 2,

        /// <summary>
        /// PROGRESS and NDES are configured to use SSL seq 2 which means
        /// that basic credentials are used for the first authentication and
        /// SSL client certificate for the second authentication. It is 
        /// suggested that AuthenticationModes.Basic+SslClientCert would be
        /// used instead of AuthenticationModes.ClientCert.
        ///
        /// This mode requires an SSL client certificate. Note currently
        /// adcli does not support client certificate and so scep client
        /// cannot use this mode anyway. If both AuthenticationModes.Basic
        /// and AuthenticationModes.ClientCert are used, SSL negotiations
        /// would fail. It seems to matter how SSL client certificate is
        /// registered in server to make adcli work. Workaround is that
        /// AuthenticationModes.Basic+AuthenticationModes.SslClientCert
        /// combination should be used if client cert is required.
        /// </summary>
        ClientCert = 3,
    }
}
