using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// Shows "Switching to desktop ..." while the switch is asked for; Show returns when it is
    /// done (errors come out of Show).
    /// </summary>
    public class SwitchDesktopDialog : Form
    {
        private readonly SwitchDesktopModel m_model;
        private readonly IWin32Window m_parent;

        public SwitchDesktopDialog(SwitchDesktopModel model, IWin32Window parent)
        {
            m_model = model;
            m_parent = parent;
            Text = "Zalmevik";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 50);
            Controls.Add(new Label { Text = "Switching to desktop " + model.DesktopName + "...", Location = new Point(12, 18), AutoSize = true });
        }

        public new void Show()
        {
            if (m_parent != null)
            {
                base.Show(m_parent);
            }
            else
            {
                base.Show();
            }
            Refresh();
            try
            {
                m_model.Switch();
            }
            finally
            {
                Hide();
            }
        }
    }
}
