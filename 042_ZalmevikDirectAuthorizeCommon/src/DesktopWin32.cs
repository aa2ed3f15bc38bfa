using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The desktops of this process's window station (user32): list, create, switch, and the
    /// name of the input desktop or of a thread's desktop.
    /// </summary>
    public static partial class Desktop
    {
        public const string DefaultDesktopName = "Default";

        private const uint DESKTOP_ALL_ACCESS = 0x01FF;
        private const uint GENERIC_ALL = 0x10000000;
        private const uint DESKTOP_SWITCHDESKTOP = 0x0100;
        private const uint DESKTOP_READOBJECTS = 0x0001;
        private const int UOI_NAME = 2;

        public static List<string> GetDesktops()
        {
            List<string> desktops = new List<string>();
            if (!EnumDesktops(GetProcessWindowStation(), (name, lParam) => { desktops.Add(name); return true; }, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return desktops;
        }

        public static SafeDesktopHandle CreateDesktopHandle(string desktopName)
        {
            IntPtr handle = CreateDesktop(desktopName, IntPtr.Zero, IntPtr.Zero, 0, GENERIC_ALL, IntPtr.Zero);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return new SafeDesktopHandle(handle);
        }

        public static void SwitchDesktop(string desktopName)
        {
            using (SafeDesktopHandle desktop = OpenDesktopHandle(desktopName, DESKTOP_SWITCHDESKTOP))
            {
                if (!SwitchDesktop(desktop))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        }

        public static string GetActiveDesktopName()
        {
            IntPtr handle = OpenInputDesktop(0, false, DESKTOP_READOBJECTS);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            using (SafeDesktopHandle desktop = new SafeDesktopHandle(handle))
            {
                return GetObjectName(handle);
            }
        }

        /// <summary>
        /// Name of the desktop the thread is attached to (the handle GetThreadDesktop gives needs
        /// no closing).
        /// </summary>
        public static string GetDesktopName(uint threadId)
        {
            IntPtr handle = GetThreadDesktop(threadId);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return GetObjectName(handle);
        }

        internal static SafeDesktopHandle OpenDesktopHandle(string desktopName, uint access)
        {
            IntPtr handle = OpenDesktop(desktopName, 0, false, access);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return new SafeDesktopHandle(handle);
        }

        private static string GetObjectName(IntPtr handle)
        {
            uint needed;
            GetUserObjectInformation(handle, UOI_NAME, null, 0, out needed);
            byte[] buffer = new byte[needed];
            if (!GetUserObjectInformation(handle, UOI_NAME, buffer, needed, out needed))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return Encoding.Unicode.GetString(buffer).TrimEnd('\0');
        }

        private delegate bool EnumDesktopsDelegate(string desktop, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool EnumDesktops(IntPtr hwinsta, EnumDesktopsDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetProcessWindowStation();

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateDesktop(string lpszDesktop, IntPtr lpszDevice, IntPtr pDevmode, uint dwFlags, uint dwDesiredAccess, IntPtr lpsa);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenDesktop(string lpszDesktop, uint dwFlags, bool fInherit, uint dwDesiredAccess);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr OpenInputDesktop(uint dwFlags, bool fInherit, uint dwDesiredAccess);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SwitchDesktop(SafeDesktopHandle hDesktop);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetThreadDesktop(uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetUserObjectInformation(IntPtr hObj, int nIndex, [Out] byte[] pvInfo, uint nLength, out uint lpnLengthNeeded);
    }

    /// <summary>
    /// A thread attached to a named desktop (SetThreadDesktop) before it runs its work; window
    /// and desktop calls made by the work act on that desktop.
    /// </summary>
    public class DesktopThread
    {
        private const uint DESKTOP_ACCESS = 0x01FF;
        private readonly string m_desktopName;
        private readonly Action<object> m_work;

        public DesktopThread(string desktopName, Action<object> work)
        {
            m_desktopName = desktopName;
            m_work = work;
        }

        public void Start(object data)
        {
            new System.Threading.Thread(Run) { IsBackground = true }.Start(data);
        }

        /// <summary>
        /// Runs the work on the desktop and returns when it has finished; an exception it throws
        /// is thrown here.
        /// </summary>
        public void StartAndWait(object data)
        {
            Exception error = null;
            System.Threading.Thread thread = new System.Threading.Thread(obj =>
            {
                try
                {
                    Run(obj);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start(data);
            thread.Join();
            if (error != null)
            {
                throw error;
            }
        }

        private void Run(object data)
        {
            using (SafeDesktopHandle desktop = Desktop.OpenDesktopHandle(m_desktopName, DESKTOP_ACCESS))
            {
                if (!SetThreadDesktop(desktop))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                m_work(data);
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetThreadDesktop(SafeDesktopHandle hDesktop);
    }
}
