using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs
{
    /// <summary>
    /// Asks for the reason shown on the device when it is rebooted.
    /// </summary>
    class QuavilorSafeRebootDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        private Label m_reasonLabel;
        private TextBox m_reason;
        private Button m_okButton;
        private Button m_cancelButton;

        public QuavilorSafeRebootDialog()
        {
            InitializeComponent();
        }

        public string Reason
        {
            get { return m_reason.Text; }
        }

        private void InitializeComponent()
        {
            m_reasonLabel = new Label();
            m_reason = new TextBox();
            m_okButton = new Button();
            m_cancelButton = new Button();
            SuspendLayout();
            m_reasonLabel.Location = new Point(12, 12);
            m_reasonLabel.Size = new Size(356, 17);
            m_reasonLabel.Text = "Reason for the reboot:";
            m_reason.Location = new Point(12, 32);
            m_reason.Size = new Size(356, 20);
            m_okButton.DialogResult = DialogResult.OK;
            m_okButton.Location = new Point(212, 64);
            m_okButton.Size = new Size(75, 23);
            m_okButton.Text = "OK";
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.Location = new Point(293, 64);
            m_cancelButton.Size = new Size(75, 23);
            m_cancelButton.Text = "Cancel";
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            ClientSize = new Size(380, 99);
            Controls.AddRange(new Control[] { m_reasonLabel, m_reason, m_okButton, m_cancelButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Reboot";
            ResumeLayout(false);
        }
    }
}
