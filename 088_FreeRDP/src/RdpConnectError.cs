/*
 * Connection failure reasons numbered implicitly from zero, starting with NoError.
 */
namespace FreeRDP
{
    public enum RdpConnectError
    {
        NoError,
        InitiateConnection,
        ServerInsufficentPrivileges,
        PasswordChange,
        InvalidCredential,
        Generic
    }
}
