using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// A UI thread attached to a named desktop (user32 SetThreadDesktop) before it runs its work,
    /// so windows it opens appear on that desktop.
    /// </summary>
    public class DesktopThread
    {
        private const uint DESKTOP_ALL_ACCESS = 0x01FF;

        private readonly string m_desktopName;
        private readonly ParameterizedThreadStart m_start;

        public DesktopThread(string desktopName, ParameterizedThreadStart start)
        {
            m_desktopName = desktopName;
            m_start = start;
        }

        public void Start(object data)
        {
            var thread = new Thread(Run) { IsBackground = false, Name = "Desktop " + m_desktopName };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(data);
        }

        private void Run(object data)
        {
            IntPtr desktop = OpenDesktop(m_desktopName, 0, false, DESKTOP_ALL_ACCESS);
            if (desktop == IntPtr.Zero)
            {
                Log.Error("Cannot open desktop {0}: {1}", m_desktopName, new Win32Exception(Marshal.GetLastWin32Error()).Message);
                return;
            }
            try
            {
                if (!SetThreadDesktop(desktop))
                {
                    Log.Error("Cannot attach to desktop {0}: {1}", m_desktopName, new Win32Exception(Marshal.GetLastWin32Error()).Message);
                    return;
                }
                m_start(data);
            }
            catch (Exception ex)
            {
                Log.Error("Desktop thread on {0} failed: {1}", m_desktopName, ex);
            }
            finally
            {
                CloseDesktop(desktop);
            }
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenDesktop(string lpszDesktop, uint dwFlags, bool fInherit, uint dwDesiredAccess);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetThreadDesktop(IntPtr hDesktop);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseDesktop(IntPtr hDesktop);
    }
}
