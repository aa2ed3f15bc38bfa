/*
 * Session error and disconnect reasons numbered implicitly from zero, so inserting a member shifts
 * every later value. The RailExec members run from 15 to 20, after Generic at 14.
 */
namespace FreeRDP
{
    public enum RdpError : int
    {
        NoError,
        ClientDisconnect,
        ServerDisconnect,
        ServerInitiatedDisconnect,
        ServerInitiatedLogoff,
        DisconnectedByOtherConnection,
        IdleTimeout,
        LogonTimeout,
        OutOfMemory,
        ServerDeniedConnection,
        ServerInsufficentPrivileges,
        ServerFreshCredentialsRequired,
        ServerInitiatedDisconnectByUser,
        LogoffByUser,
        Generic,
        RailExec_HookNotLoaded,
        RailExec_DecodeFailed,
        RailExec_NotInAllowList,
        RailExec_FileNotFound,
        RailExec_Fail,
        RailExec_SessionLocked
    }
}
