/*
 * Loads the RAIL client channel into a FreeRDP instance and records remote program launch results.
 * Load passes the channel's entry point and SetupCallback to the native channel loader.
 * SetupCallback, when called with the channel context, stores it and installs managed handshake
 * and execute-result handlers. The execute-result handler logs the report and keeps the result,
 * which GetChannelError later maps to an RdpError.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FreeRDP
{
    //This is the class is the wrapper used for RDP client to communicate with rail channel
    public partial class RAIL
    {
        [System.Runtime.InteropServices.DllImport("rail-client", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern unsafe void rail_debug(RailClientContext* context, string message);

        [System.Runtime.InteropServices.DllImport("rail-client", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern unsafe int rail_VirtualChannelEntry(CHANNEL_ENTRY_POINTS* pEntryPoints);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public unsafe delegate int ChannelEntry(CHANNEL_ENTRY_POINTS* pEntryPoints);


        [System.Runtime.InteropServices.DllImport("libfreerdp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern unsafe int freerdp_channels_client_load(IntPtr channels, rdpSettings* settings, ChannelEntry entry,
            pcSetupCallback data);

        [System.Runtime.InteropServices.DllImport("libfreerdp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern unsafe wMessage* freerdp_event_new(ushort eventClass, ushort eventType, IntPtr callBack, void* userData);
        [System.Runtime.InteropServices.DllImport("libfreerdp", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern unsafe int freerdp_channels_send_event(void* channels, wMessage* channelEvent);

        /// <summary>
        /// Signature of SetupCallback as handed to freerdp_channels_client_load.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public unsafe delegate void pcSetupCallback(RailClientContext* context);

        private readonly unsafe freerdp* m_instance;

        private pcRailServerExecuteResult m_pServerExecuteResult;

        private pcRailServerHandshake m_pServerHandshake;
        private unsafe RailClientContext* m_railContext;

        /// <summary>
        /// Null until an execute result arrives; afterwards it holds the most recent one.
        /// </summary>
        private ExecuteResult? m_execResult = null;

        /// <summary>
        /// Null when there is no instance; otherwise the instance's settings pointer.
        /// </summary>
        private unsafe rdpSettings* Settings
        {
            get { return m_instance == null ? null : m_instance->settings; }
        }

        public unsafe RAIL(freerdp* instance)
        {
            m_instance = instance;
        }

        /// <summary>
        /// Passed by pointer to rail_VirtualChannelEntry, so its default sequential field order is
        /// what the native function reads.
        /// </summary>
        public struct CHANNEL_ENTRY_POINTS
        {
            public uint cbSize;
            public uint protocolVersion;
            public unsafe void* pVirtualChannelInit;
            public unsafe void* pVirtualChannelOpen;
            public unsafe void* pVirtualChannelClose;
            public unsafe void* pVirtualChannelWrite;
        }

        /// <summary>
        /// exeOrFile.length is halved to get the UTF-16 character count that PtrToStringUni
        /// expects, so a length of 20 reads 10 characters. The report is logged at error level
        /// whatever its code, and the code is kept for GetChannelError. The native caller receives
        /// 0.
        /// </summary>
        private unsafe int pcRailServerExecuteResult(RailClientContext* context,
            RAIL_EXEC_RESULT_ORDER* execResult)
        {
            var result = (ExecuteResult) execResult->execResult;
            var rawResult = execResult->rawResult;
            var exeOrFile = Marshal.PtrToStringUni(execResult->exeOrFile.@string, execResult->exeOrFile.length/2);
            Error(string.Format("Failed to execute program ({0}). Reason:{1} (Raw result: {2})", exeOrFile, result.ToString(), rawResult));
            m_execResult = result;
            return 0;
        }


        /// <summary>
        /// Saves the context, stores its own address in custom, and keeps both handler delegates in
        /// fields so they stay alive while the native context holds their function pointers.
        /// </summary>
        private unsafe void SetupCallback(RailClientContext* context)
        {
            Debug("Setting callback");
            m_railContext = context;
            context->custom = (IntPtr) context;
            m_pServerHandshake = pcRailServerHandshake;
            context->ServerHandshake = Marshal.GetFunctionPointerForDelegate(m_pServerHandshake);
            m_pServerExecuteResult = pcRailServerExecuteResult;
            context->ServerExecuteResult = Marshal.GetFunctionPointerForDelegate(m_pServerExecuteResult);
            Debug("Finish setting callback");
        }

        private void Error(string message)
        {
            RDP.freerdp_log("com.zalmevik.rail.sharp", RDP.LogLevel.ERROR, message);
        }
        private void Debug(string message)
        {
            RDP.freerdp_log("com.zalmevik.rail.sharp", RDP.LogLevel.DEBUG, message);
        }
        /// <summary>
        /// m_instance and its context must be non-null here, since both are dereferenced. Any
        /// nonzero return from the loader becomes an exception.
        /// </summary>
        public unsafe void Load()
        {
            Debug("Rail Load");
            var channelLoadSuccess = freerdp_channels_client_load((IntPtr)m_instance->context->channels, Settings, rail_VirtualChannelEntry,
                SetupCallback);


            if (channelLoadSuccess != 0)
            {
                throw new Exception("rail channel failed");
            }
        }

        /// <summary>
        /// Returns NoError when no execute result was received or it was Ok. Each other listed
        /// ExecuteResult maps to its RailExec_ error, and any unlisted value becomes Generic.
        /// </summary>
        public RdpError GetChannelError()
        {
            if (m_execResult != null)
            {
                switch (m_execResult.GetValueOrDefault())
                {
                    case ExecuteResult.Ok:
                        return RdpError.NoError;
                    case ExecuteResult.HookNotLoaded:
                        return RdpError.RailExec_HookNotLoaded;
                    case ExecuteResult.DecodeFailed:
                        return RdpError.RailExec_DecodeFailed;
                    case ExecuteResult.NotInAllowList:
                        return RdpError.RailExec_NotInAllowList;
                    case ExecuteResult.FileNotFound:
                        return RdpError.RailExec_FileNotFound;
                    case ExecuteResult.Fail:
                        return RdpError.RailExec_Fail;
                    case ExecuteResult.SessionLocked:
                        return RdpError.RailExec_SessionLocked;
                    default:
                        return RdpError.Generic;
                }
            }
            else
            {
                return RdpError.NoError;
            }
        }
    }
}
