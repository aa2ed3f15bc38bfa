using System;
using System.Windows;
using System.Windows.Interop;

namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    /// <summary>
    /// Gives a WPF window as the Windows Forms owner (IWin32Window) of a dialog, by its native handle.
    /// </summary>
    public class WpfWin32Window : System.Windows.Forms.IWin32Window
    {
        private readonly Window m_window;

        public WpfWin32Window(Window window)
        {
            m_window = window;
        }

        public IntPtr Handle
        {
            get { return new WindowInteropHelper(m_window).Handle; }
        }
    }
}
