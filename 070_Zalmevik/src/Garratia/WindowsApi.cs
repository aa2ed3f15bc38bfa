using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Small Win32 helpers
    /// </summary>
    public static class WindowsApi
    {
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_SEM_TIMEOUT = 121;

        /// <summary>
        /// Windows XP / Server 2003 (NT 5.1, 5.2)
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
        /// True when no server has created the named pipe (within the timeout); false when an
        /// instance exists, even if all instances are busy
        /// </summary>
        public static bool NamedPipeDoesNotExist(string pipeName, TimeSpan timeout)
        {
            if (WaitNamedPipe(@"\\.\pipe\" + pipeName, (uint)timeout.TotalMilliseconds))
                return false;
            int error = Marshal.GetLastWin32Error();
            if (error == ERROR_FILE_NOT_FOUND)
                return true;
            if (error == ERROR_SEM_TIMEOUT)
                return false;
            throw new Win32Exception(error);
        }

        /// <summary>
        /// Free and total space of the disk holding the directory; null when Windows cannot tell.
        /// </summary>
        public static DiskInfoStruct GetDiskFreeSpace(string directory)
        {
            DiskInfoStruct disk = new DiskInfoStruct();
            if (!GetDiskFreeSpaceEx(directory, out disk.FreeBytesAvailable, out disk.TotalNumberOfBytes, out disk.TotalNumberOfFreeBytes))
                return null;
            return disk;
        }

        /// <summary>
        /// The screen rectangle of the window.
        /// </summary>
        public static System.Drawing.Rectangle GetWindowRectangle(int hWnd)
        {
            RECT rect;
            if (!GetWindowRect(new IntPtr(hWnd), out rect))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return System.Drawing.Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        public class DiskInfoStruct
        {
            public ulong FreeBytesAvailable;
            public ulong TotalNumberOfBytes;
            public ulong TotalNumberOfFreeBytes;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WaitNamedPipe(string name, uint timeout);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);
    }
}
