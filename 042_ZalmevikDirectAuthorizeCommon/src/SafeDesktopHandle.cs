using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// A desktop handle (HDESK), closed with CloseDesktop.
    /// </summary>
    public class SafeDesktopHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeDesktopHandle()
            : base(true)
        {
        }

        public SafeDesktopHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle()
        {
            return CloseDesktop(handle);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseDesktop(IntPtr hDesktop);
    }
}
