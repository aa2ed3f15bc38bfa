namespace Zalmevik.Dravonex.Core.WindowsApi
{
    using System;

    /// <summary>
    /// ClientCertCheckMode flags.
    /// Created to support WinHttpSetOption
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa384114(v=vs.85).aspx
    /// </summary>
    [Flags]
    public enum ClientCertCheckMode : uint
    {        
        /// <summary>
        /// Use default behavior to check revocation status of client certificate
        /// If set, checks the revocation list before responding to a server request for a client certificate.
        /// If this option is not set, the WinHTTP retrieves the certificate revocation list from the cache
        /// if the certificate revocation freshness time has not expired.
        /// Certificate revocation freshness time is specified in
        /// WINHTTP_OPTION_CLIENT_CERT_REVOCATION_FRESHNESS_TIME documented at the following page
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa384114(v=vs.85).aspx
        /// </summary>
        EnableRevocationCheck = 0x00000000,

        /// <summary>
        /// Disable certificate revocation status checking in WinHttp
        /// If the client certificate, or any of its chain of trust, is revoked, WinHTTP does not respond with the client certificate.
        /// Consequently, revoked certificates are not sent to a server.
        /// by default, check certificate revocation status.
        /// </summary>
        DisableCertRevocationCheck = 0x00000001,

        /// <summary>
        /// Always use cached CRL if possible (always download if missing in cache).
        /// This option is identical to WINHTTP_ENABLE_CACHED_CRL.
        /// </summary>
        /// <remarks>
        /// If this option is set, the WinHTTP revocation checking always uses the cached CRL instead of determining the revocation freshness.
        /// This means the cached copy of CRL is only used if it’s found in the cache; the code does not check whether it’s fresh or not. 
        /// This option possibly will affect performance if revocation checking matters, since the process always attempts to retrieve CRL from the cache first.
        /// </remarks>
        AlwaysUseCachedCrl = 0x00000002,

        /// <summary>
        /// Use freshness time to check and override default
        /// </summary>
        EnableRevocationFreshnessTimeSetting = 0x00000004,

        /// <summary>
        /// check client server: This value is always included in WINHTTP_OPTION_ENABLE_CLIENT_CERT_USAGE_CHECK 
        /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa384114(v=vs.85).aspx
        /// </summary>
        DisableClientCertUsageCheck = 0x00010000
    }
}
