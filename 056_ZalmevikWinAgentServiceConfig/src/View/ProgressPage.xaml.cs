/*
 * Progress dialog bound to a Progress model that may forbid closing. While AllowCancel is false,
 * it greys out the system-menu Close item through user32 and vetoes any close that was not caused
 * by setting DialogResult. The model ends the dialog through CloseAction. The callback is cleared
 * on Closed, so the model no longer holds a delegate into the closed window.
 */
using Zalmevik.Garratia;
using Zalmevik.WinAgent.ServiceConfig.Util;
using Zalmevik.WinAgent.ServiceConfig.ViewModel;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;

namespace Zalmevik.WinAgent.ServiceConfig.View
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage : Window
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool revert);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int EnableMenuItem(IntPtr hWnd, int IDEnableItem, int enable);

        private const int SC_CLOSE = 0xF060;
        private const int MF_ENABLED = 0x00000000;
        private const int MF_GRAY = 0x00000001;

        /// <summary>
        /// Wraps this WPF window to supply the native handle that GetSystemMenu needs.
        /// </summary>
        private WpfWin32Window m_itself;

        public ProgressPage(Progress p)
        {

            InitializeComponent();
            m_itself = new WpfWin32Window(this);
            DataContext = p;
            p.CloseAction = CloseAction;
            p.PropertyChanged += ModelPropertyChanged;
            // The Close item is first set on Loaded, when the window has a native handle and a
            // system menu.
            Loaded += WindowLoaded;

            Closed += (sender, evt) => 
            {
                p.CloseAction = null;
            };

            this.HandleSessionDisconnect();
        }

        private void CloseAction(bool result)
        {
            try
            {
                DialogResult = result;
            }
            catch
            {
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Closing from the title bar or with Alt+F4 leaves DialogResult unset, so it is
            // cancelled while AllowCancel is false; CloseAction sets DialogResult first, so that
            // path always closes.
            if (((Progress)DataContext).AllowCancel == false && DialogResult.HasValue == false)
            {
                e.Cancel = true;
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            SetCloseButton(((Progress)DataContext).AllowCancel);
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only AllowCancel changes re-sync the Close item; other property notifications are
            // ignored.
            if (e.PropertyName.Equals("AllowCancel"))
            {
                SetCloseButton(((Progress)DataContext).AllowCancel);
            }
        }

        private void SetCloseButton(bool enable)
        {
            IntPtr hMenu = GetSystemMenu(m_itself.Handle, false);
            if (hMenu == IntPtr.Zero)
            {
                Log.Error("Cannot get menu handle for progress dialog");
            }
            else
            {
                // SC_CLOSE is treated as a command id (MF_BYCOMMAND is zero); MF_GRAY greys the
                // item and MF_ENABLED restores it.
                EnableMenuItem(hMenu, SC_CLOSE, enable ? MF_ENABLED : MF_GRAY);
            }
        }
    }
}
