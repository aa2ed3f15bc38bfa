using System;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectAuthorize.Common
{
    public static partial class Desktop
    {
        /// <summary>
        /// Name of the desktop the calling thread runs on.
        /// </summary>
        public static string GetCurrentDesktopName()
        {
            return GetDesktopName(GetCurrentThreadId());
        }

        /// <summary>
        /// Whether the named desktop is the user's own (default) desktop rather than a role desktop.
        /// </summary>
        public static bool IsDefaultDesktop(string desktopName)
        {
            return string.Equals(desktopName, DefaultDesktopName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// On a role desktop the desktop's tattoo (its name, roles and audit state) stays on
        /// screen; on the default desktop it shows for a while and fades.
        /// </summary>
        public static bool DesktopTattooShouldRemain()
        {
            return !IsDefaultDesktop(GetCurrentDesktopName());
        }

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
    }
}
