using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.SysTray.Properties;

namespace Zalmevik.DirectAuthorize.SysTray
{
    /// <summary>
    /// The desktop could not be closed (programs still run on it): try again, optionally closing
    /// those programs (IsForceClose), or give up.
    /// </summary>
    public class CloseDesktopDialog : Form
    {
        private readonly CheckBox m_forceClose = new CheckBox();

        public CloseDesktopDialog()
        {
            Text = "Close Desktop";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 120);

            var message = new Label { Text = Resources.ConfirmForceCloseDesktop, Location = new Point(12, 12), Size = new Size(336, 40) };
            m_forceClose.Text = "Close the programs that run on the desktop";
            m_forceClose.SetBounds(12, 56, 336, 20);
            var ok = new Button { Text = "Retry", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.SetBounds(192, 86, 75, 23);
            cancel.SetBounds(273, 86, 75, 23);
            Controls.AddRange(new Control[] { message, m_forceClose, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool IsForceClose
        {
            get { return m_forceClose.Checked; }
        }
    }
}
