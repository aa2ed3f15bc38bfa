/*
 * Numbered keys for proxy settings. They cover tenant and web proxy switches, IWA ports and the
 * HTTPS flag, logging and registry configuration, four endpoint timeouts, and RPC and LDAP
 * settings.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum CoreProxySettings
    {
        TenantEnabled = 0,
        WebProxyPort = 1,
        WebProxyEnabled = 2,
        WebProxyHostname = 3,
        IwaHttpPort = 4,
        IwaHttpsPort = 5,
        IwaUsesHttps = 6,
        IwaEnabled = 7,
        Log4NetConfig = 8,
        RegistryConfig = 9,
        EndpointTimeoutOpen = 10,
        EndpointTimeoutClose = 11,
        EndpointTimeoutRecv = 12,
        EndpointTimeoutSend = 13,
        RpcSettings = 14,
        LdapSettings = 15
    }
}
