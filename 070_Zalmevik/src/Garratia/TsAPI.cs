using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Terminal services sessions (wtsapi32): the sessions of this machine and the user token
    /// of one session.
    /// </summary>
    public static class TsAPI
    {
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WTS_SESSION_INFO
        {
            public int SessionId;
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        private const int WTSClientProductId = 12;
        private const ushort CitrixProductId = 1;

        [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WTSEnumerateSessions(IntPtr server, int reserved, int version, out IntPtr sessionInfo, out int count);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("wtsapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WTSQuerySessionInformation(IntPtr server, int sessionId, int infoClass, out IntPtr buffer, out int bytes);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Ids of every session on this machine.
        /// </summary>
        public static IList<int> ListSessions()
        {
            IntPtr buffer;
            int count;
            if (!WTSEnumerateSessions(WTS_CURRENT_SERVER_HANDLE, 0, 1, out buffer, out count))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            List<int> sessions = new List<int>();
            try
            {
                int size = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                for (int i = 0; i < count; i++)
                {
                    WTS_SESSION_INFO info = (WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(WTS_SESSION_INFO));
                    sessions.Add(info.SessionId);
                }
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
            return sessions;
        }

        /// <summary>
        /// The identity of the user logged on in the session (needs LocalSystem).
        /// </summary>
        public static WindowsIdentity GetWindowsIdentity(uint sessionId)
        {
            IntPtr token;
            if (!WTSQueryUserToken(sessionId, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                return new WindowsIdentity(token);
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// True when the session's client is a Citrix (XenApp) client.
        /// </summary>
        public static bool IsXenApp(int sessionId)
        {
            IntPtr buffer;
            int bytes;
            if (!WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, sessionId, WTSClientProductId, out buffer, out bytes))
            {
                return false;
            }
            try
            {
                return bytes >= 2 && (ushort)Marshal.ReadInt16(buffer) == CitrixProductId;
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }
    }
}
