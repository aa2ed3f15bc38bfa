/*
 * Wraps a WinForms NotifyIcon and adds tooltip trimming, icon resizing and a native subclass of
 * the icon's hidden message window. The constructor reaches that window through a private field by
 * reflection and installs TrayWndProc with SetWindowSubclass. TrayWndProc re-creates the icon on a
 * DPI change, swallows close requests and removes itself when the window is destroyed. Left clicks
 * are republished as MouseLeftClicked, and right clicks open the context menu through a private
 * NotifyIcon method found by reflection.
 */
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.SysTray.Properties;
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.SysTray
{
    public class NotifyIconWrapper
    {
        #region Private DLL Calls

        /// <summary>
        /// Longest tooltip the setter passes to NotifyIcon.Text unchanged; longer text is cut and
        /// given a tail.
        /// </summary>
        private const int TOOLTIP_MAX_LENGTH = 63;

        // Window message - request to close the window
        private const uint WM_CLOSE = 0x10;
        // Window message - the window is being destroyed, used to remove the subclass
        private const uint WM_NCDESTROY = 0x82;
        // The effective DPI of the window has changed
        private const int WM_DPICHANGED = 0x2E0;

        // The subroutine version of the Comctl32.SetWindowSubclass function.
        private delegate IntPtr SubclassWndProc(IntPtr hWnd, uint uMsg, UIntPtr wParam, UIntPtr lParam, UIntPtr uIdSubclass, UIntPtr dwRefData);

        [DllImport("comctl32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetWindowSubclass(IntPtr hWnd, SubclassWndProc pfnSubclass, UIntPtr uIdSubclass, UIntPtr dwRefData);

        [DllImport("comctl32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool RemoveWindowSubclass(IntPtr hWnd, SubclassWndProc pfnSubclass, UIntPtr uIdSubclass);

        [DllImport("comctl32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr DefSubclassProc(IntPtr hWnd, uint uMsg, UIntPtr WPARAM, UIntPtr LPARAM);

        #endregion

        #region Public Events and Properties

        public bool Visible
        {
            get
            {
                return m_icon.Visible;
            }

            set
            {
                m_icon.Visible = value;
            }
        }

        public Icon Icon
        {
            get
            {
                return m_icon.Icon;
            }

            set
            {
                // release previous icon handle after setting new icon
                Icon previous = m_icon.Icon;
                // The icon is copied at the system small-icon size, so the wrapper owns every icon
                // it holds and the caller's instance is not disposed here.
                m_icon.Icon = new Icon(value, SystemInformation.SmallIconSize);
                // The previous icon is disposed only after the copy is made. This order matters
                // when TrayWndProc assigns Icon = Icon, because the source is the very icon being
                // replaced.
                if (previous != null)
                {
                    previous.Dispose();
                }
            }
        }

        public string Tooltip
        {
            get { return m_tooltipMessage; }
            // Text longer than 63 characters keeps its first (63 minus tail length) characters,
            // and TrimTexFormat joins them with the tail. For an 80-character text and a
            // 3-character tail, the first 60 characters are kept. The untrimmed text stays in
            // m_tooltipMessage for the getter.
            set { m_tooltipMessage = value; m_icon.Text = m_tooltipMessage.Length > TOOLTIP_MAX_LENGTH ? SafeFormat.Format(Resources.TrimTexFormat, m_tooltipMessage.Substring(0, TOOLTIP_MAX_LENGTH - Resources.TrimTail.Length), Resources.TrimTail) : m_tooltipMessage; }
        }

        public event EventHandler MouseLeftClicked = delegate { };

        #endregion

        #region Private members

        // The NotifyIcon.
        private readonly NotifyIcon m_icon;

        /// <summary>
        /// Kept in a field so the delegate handed to native code stays alive as long as the
        /// subclass, and so the same instance can be passed to RemoveWindowSubclass.
        /// </summary>
        private readonly SubclassWndProc m_subclassWndProc;
        private string m_tooltipMessage;

        #endregion

        #region Public APIs

        public NotifyIconWrapper(ContextMenuStrip menu)
        {
            m_icon = new NotifyIcon
            {
                Text = string.Empty,
                Visible = true,
                ContextMenuStrip = menu
            };

            // DPI scaling window messages
            Type type = typeof(NotifyIcon);
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // Reads NotifyIcon's non-public window field to reach the handle of the hidden window
            // that receives the icon's messages.
            var window = type.GetField("window", flags).GetValue(m_icon) as NativeWindow;

            // New subclass
            m_subclassWndProc = TrayWndProc;

            // Uses subclass id zero, the same id that TrayWndProc passes when removing the
            // subclass.
            SetWindowSubclass(window.Handle, m_subclassWndProc, UIntPtr.Zero, UIntPtr.Zero);

            m_icon.MouseClick += OnIconClicked;
        }

        #endregion Public APIs

        #region Private helper APIs

        private void OnIconClicked(object sender, MouseEventArgs evt)
        {
            // (a) Only catch Left/Right-click.
            if (evt.Button == MouseButtons.Left)
            {
                // The sender is the NotifyIcon and the event args are null, so handlers must not
                // read them.
                MouseLeftClicked(m_icon, null);
            }
            // (b) The context menu becomes visible after right-click. 
            else if (evt.Button == MouseButtons.Right)
            {
                Type type = typeof(NotifyIcon);
                // If the private method isn't found, a right click does nothing.
                MethodInfo mi = type.GetMethod(
                    "ShowContextMenu",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (mi != null)
                {
                    mi.Invoke(m_icon, null);
                }
            }
        }

        // Subclass procedure
        private IntPtr TrayWndProc(
            IntPtr hWnd,
            uint uMsg,
            UIntPtr wParam,
            UIntPtr lParam,
            UIntPtr uIdSubclass,
            UIntPtr dwRefData)
        {
            switch (uMsg)
            {
                // DPI change window message
                case WM_DPICHANGED:
                    // Assigning the property to itself runs the setter, which re-creates the icon
                    // at the current SystemInformation.SmallIconSize.
                    Icon = Icon; // to re-select the icon by the current DPI
                    break;
                // Ignore close requests
                case WM_CLOSE:
                    // Returning without calling DefSubclassProc keeps the hidden window from
                    // closing on WM_CLOSE.
                    return IntPtr.Zero;
                // Remove subclass
                case WM_NCDESTROY:
                    // The subclass is removed before default handling, which stops further calls
                    // into TrayWndProc once the window is gone.
                    RemoveWindowSubclass(hWnd, m_subclassWndProc, UIntPtr.Zero);
                    break;
                default:
                    break;
            }
            // Every message except WM_CLOSE continues to the next handler in the chain.
            return DefSubclassProc(hWnd, uMsg, wParam, lParam);
        }

        #endregion
    }
}
