/*
 * Confirmation page with replaceable description text. Its Next button can show the Windows
 * elevation shield, which is sent as a user32 button message.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace InstallerBootstrapperUI.View.Pages
{
    public partial class ReadyPage : BannerPanelUI
    {
        /// <summary>
        /// Win32 BCM_SETSHIELD message; an lParam of 1 shows the shield and 0 hides it.
        /// </summary>
        private const int BCM_SETSHIELD = 5644; //Elevation Required Icon for Button
        private bool m_showShieldIcon = false;

        public ReadyPage()
        {
            InitializeComponent();
        }

        public string DetailDescription
        {
            get { return m_desc.Text; }
            set { m_desc.Text = value; }
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(System.IntPtr hWnd, uint msg, int wParam, int lParam);

        private static void SetShieldToButton(Button btn, bool showShield)
        {
            // Buttons draw the shield only with the system flat style.
            btn.FlatStyle = FlatStyle.System;
            int useShield = (showShield) ? 1 : 0;
            SendMessage(btn.Handle, BCM_SETSHIELD, 0, useShield);
        }

        public bool ShowShieldIcon
        {
            get
            {
                return m_showShieldIcon;
            }
            set
            {
                // A message is sent only on a change, so setting false first sends nothing.
                if (m_showShieldIcon != value)
                {
                    m_showShieldIcon = value;
                    SetShieldToButton(m_btnNext, value);
                }
            }
        }
    }
}
