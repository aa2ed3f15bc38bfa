using System;
using System.Drawing;
using System.Security;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Asks for the typed answer of a challenge (a code or a security answer). Closes with OK and
    /// the Answer, or Cancel.
    /// </summary>
    public class TextDialog : Form
    {
        private readonly TextBox m_textBox;

        public TextDialog(string message, string title)
        {
            Text = string.IsNullOrWhiteSpace(title) ? "Multi-factor authentication" : title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 140);
            var label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(336, 50) };
            m_textBox = new TextBox { Location = new Point(12, 68), Size = new Size(336, 20), UseSystemPasswordChar = true };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, 105) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 105) };
            Controls.AddRange(new Control[] { label, m_textBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The typed answer, trimmed
        /// </summary>
        public SecureString Answer
        {
            get
            {
                var answer = new SecureString();
                foreach (char c in m_textBox.Text.Trim())
                    answer.AppendChar(c);
                return answer;
            }
        }
    }
}
