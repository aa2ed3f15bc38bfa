using System;
using System.Runtime.InteropServices;

namespace FreeRDP
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int pcRailServerExecuteResult(RailClientContext* context, RAIL_EXEC_RESULT_ORDER* execResult);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate int pcRailServerHandshake(RailClientContext* context, RAIL_HANDSHAKE_ORDER* handshake);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate int pcRailClientHandshake(RailClientContext* context, RAIL_HANDSHAKE_ORDER* handshake);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate int pcRailClientInformation(RailClientContext* context, RAIL_CLIENT_STATUS_ORDER* clientStatus);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate int pcRailClientExecute(RailClientContext* context, RAIL_EXEC_ORDER* exec);

    /// <summary>
    /// The server's answer to a RemoteApp execute request (MS-RDPERP TS_RAIL_ORDER_EXEC_RESULT).
    /// </summary>
    public enum ExecuteResult : ushort
    {
        Ok = 0,
        HookNotLoaded = 1,
        DecodeFailed = 2,
        NotInAllowList = 3,
        FileNotFound = 5,
        Fail = 6,
        SessionLocked = 7
    }

    public partial class RAIL
    {
        private const uint RailHandshakeBuildNumber = 0x00001DB0;
        private const uint TS_RAIL_CLIENTSTATUS_ALLOWLOCALMOVESIZE = 0x00000001;
        private const ushort RAIL_EXEC_FLAG_EXPAND_ARGUMENTS = 0x0008;

        /// <summary>
        /// The server opened the channel: the client answers with its own handshake and status and
        /// asks the server to start the remote application named in the settings.
        /// </summary>
        private unsafe int pcRailServerHandshake(RailClientContext* context, RAIL_HANDSHAKE_ORDER* handshake)
        {
            Debug(string.Format("Server handshake, build {0}", handshake->buildNumber));

            var clientHandshake = new RAIL_HANDSHAKE_ORDER { buildNumber = RailHandshakeBuildNumber };
            var rv = Marshal.GetDelegateForFunctionPointer<pcRailClientHandshake>(context->ClientHandshake)(context, &clientHandshake);
            if (rv != 0)
                return rv;

            var clientStatus = new RAIL_CLIENT_STATUS_ORDER { flags = TS_RAIL_CLIENTSTATUS_ALLOWLOCALMOVESIZE };
            rv = Marshal.GetDelegateForFunctionPointer<pcRailClientInformation>(context->ClientInformation)(context, &clientStatus);
            if (rv != 0)
                return rv;

            var exec = new RAIL_EXEC_ORDER
            {
                flags = RAIL_EXEC_FLAG_EXPAND_ARGUMENTS,
                RemoteApplicationProgram = Settings->RemoteApplicationProgram,
                RemoteApplicationWorkingDir = Settings->ShellWorkingDirectory,
                RemoteApplicationArguments = Settings->RemoteApplicationCmdLine
            };
            return Marshal.GetDelegateForFunctionPointer<pcRailClientExecute>(context->ClientExecute)(context, &exec);
        }
    }
}
