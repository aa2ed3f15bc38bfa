using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Starts processes for a service: in a user's logon session (on a named desktop of that
    /// session's window station). Needs LocalSystem.
    /// </summary>
    public static class ProcessCreator2
    {
        public enum ProcessType
        {
            /// <summary>Under the service's own account, placed in the given session.</summary>
            CreateInSession,
        }

        public static void Start(ProcessType type, uint sessionId, string commandLine)
        {
            Start(type, sessionId, commandLine, null);
        }

        /// <summary>
        /// Starts the command line in the session; desktop null or empty is the default desktop.
        /// </summary>
        public static void Start(ProcessType type, uint sessionId, string commandLine, string desktop)
        {
            IntPtr processToken = IntPtr.Zero;
            IntPtr token = IntPtr.Zero;
            try
            {
                if (!OpenProcessToken(GetCurrentProcess(), TOKEN_ALL_ACCESS, out processToken) ||
                    !DuplicateTokenEx(processToken, TOKEN_ALL_ACCESS, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out token) ||
                    !SetTokenInformation(token, TokenSessionId, ref sessionId, sizeof(uint)))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                STARTUPINFO startupInfo = new STARTUPINFO();
                startupInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
                startupInfo.lpDesktop = @"winsta0\" + (string.IsNullOrEmpty(desktop) ? "default" : desktop);
                PROCESS_INFORMATION processInfo;
                if (!CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                                         CREATE_NO_WINDOW, IntPtr.Zero, null, ref startupInfo, out processInfo))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                Log.Verbose("Started '{0}' in session {1} (pid {2})", commandLine, sessionId, processInfo.dwProcessId);
                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
            }
            finally
            {
                if (token != IntPtr.Zero) CloseHandle(token);
                if (processToken != IntPtr.Zero) CloseHandle(processToken);
            }
        }

        private const uint TOKEN_ALL_ACCESS = 0xF01FF;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const int TokenSessionId = 12;
        private const uint CREATE_NO_WINDOW = 0x08000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetTokenInformation(IntPtr token, int infoClass, ref uint info, int length);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes,
            IntPtr threadAttributes, bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory,
            ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);
    }
}
