using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Modal message of an MFA step (an error) with an OK button.
    /// </summary>
    public class MessageDialog : Form
    {
        public MessageDialog(string message, string title)
        {
            Text = string.IsNullOrWhiteSpace(title) ? "Multi-factor authentication" : title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 130);
            var label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(336, 70) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 95) };
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = CancelButton = ok;
        }
    }
}
