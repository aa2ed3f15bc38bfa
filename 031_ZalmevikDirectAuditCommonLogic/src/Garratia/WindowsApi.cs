// Zalmevik.Garratia (070) helpers that 031 and 030 call and 070 does not hold yet.
using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Core
{
    /// <summary>
    /// Windows version and named pipe checks.
    /// </summary>
    public static class WindowsApi
    {
        /// <summary>
        /// Windows XP / Server 2003 (NT 5.1, 5.2).
        /// </summary>
        public static bool isWindowsXP
        {
            get
            {
                Version v = Environment.OSVersion.Version;
                return Environment.OSVersion.Platform == PlatformID.Win32NT && v.Major == 5 && v.Minor >= 1;
            }
        }

        /// <summary>
        /// True when no pipe of that name exists (a busy pipe counts as existing); checked at once,
        /// the timeout bounds the wait for a busy instance.
        /// </summary>
        public static bool NamedPipeDoesNotExist(string pipeName, TimeSpan timeout)
        {
            string path = @"\\.\pipe\" + pipeName;
            if (WaitNamedPipe(path, (int)Math.Min(timeout.TotalMilliseconds, int.MaxValue)))
            {
                return false;
            }
            // ERROR_SEM_TIMEOUT: the pipe exists but all instances stayed busy.
            return Marshal.GetLastWin32Error() != 121;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WaitNamedPipe(string name, int timeout);
    }
}
