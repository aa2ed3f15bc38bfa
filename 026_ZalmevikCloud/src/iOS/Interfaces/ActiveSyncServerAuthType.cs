/*
 * Authentication scheme for an Exchange server: Default is 0, Basic 1, Kerberos 2.
 */
namespace Zalmevik.Cloud.iOS.Interfaces
{
    public enum ActiveSyncServerAuthType
    {
        Default = 0,
        Basic,
        Kerberos
    }
}
