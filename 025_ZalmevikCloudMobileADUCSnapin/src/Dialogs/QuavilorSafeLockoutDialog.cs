using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs
{
    /// <summary>
    /// Asks for the lockout password, the message shown on the locked device and the phone
    /// numbers it may still call (one per line).
    /// </summary>
    class QuavilorSafeLockoutDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        private Label m_passwordLabel;
        private TextBox m_password;
        private Label m_messageLabel;
        private TextBox m_message;
        private Label m_phonesLabel;
        private TextBox m_phones;
        private Button m_okButton;
        private Button m_cancelButton;

        public QuavilorSafeLockoutDialog()
        {
            InitializeComponent();
        }

        public string Password
        {
            get { return m_password.Text; }
        }

        public string Message
        {
            get { return m_message.Text; }
        }

        public List<string> Phones
        {
            get { return m_phones.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToList(); }
        }

        private void InitializeComponent()
        {
            m_passwordLabel = new Label();
            m_password = new TextBox();
            m_messageLabel = new Label();
            m_message = new TextBox();
            m_phonesLabel = new Label();
            m_phones = new TextBox();
            m_okButton = new Button();
            m_cancelButton = new Button();
            SuspendLayout();
            m_passwordLabel.Location = new Point(12, 12);
            m_passwordLabel.Size = new Size(356, 17);
            m_passwordLabel.Text = "Password:";
            m_password.Location = new Point(12, 32);
            m_password.Size = new Size(356, 20);
            m_password.UseSystemPasswordChar = true;
            m_messageLabel.Location = new Point(12, 60);
            m_messageLabel.Size = new Size(356, 17);
            m_messageLabel.Text = "Message:";
            m_message.Location = new Point(12, 80);
            m_message.Size = new Size(356, 20);
            m_phonesLabel.Location = new Point(12, 108);
            m_phonesLabel.Size = new Size(356, 17);
            m_phonesLabel.Text = "Phone numbers (one per line):";
            m_phones.Location = new Point(12, 128);
            m_phones.Multiline = true;
            m_phones.Size = new Size(356, 60);
            m_okButton.DialogResult = DialogResult.OK;
            m_okButton.Location = new Point(212, 200);
            m_okButton.Size = new Size(75, 23);
            m_okButton.Text = "OK";
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.Location = new Point(293, 200);
            m_cancelButton.Size = new Size(75, 23);
            m_cancelButton.Text = "Cancel";
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            ClientSize = new Size(380, 235);
            Controls.AddRange(new Control[] { m_passwordLabel, m_password, m_messageLabel, m_message, m_phonesLabel, m_phones, m_okButton, m_cancelButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Lockout";
            ResumeLayout(false);
        }
    }
}
