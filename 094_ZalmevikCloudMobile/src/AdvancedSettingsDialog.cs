using System;
using System.Windows.Forms;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Setup's advanced settings: the registration service URL the connector registers with
    /// (saved on OK; empty goes back to the cloud's).
    /// </summary>
    class AdvancedSettingsDialog : BaseForm
    {
        readonly TextBox m_registrationUrl = new TextBox { Width = 320 };

        public AdvancedSettingsDialog()
        {
            Text = Resx.GetString(() => Resources.TITLE_GENERAL);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            m_registrationUrl.Text = Settings.RegistrationUrl ?? string.Empty;
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += OkClick;
            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = "Registration URL:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            layout.Controls.Add(m_registrationUrl, 1, 0);
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons, 0, 1);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        void OkClick(object sender, EventArgs e)
        {
            var url = m_registrationUrl.Text.Trim();
            Uri uri;
            if (url.Length > 0 && !(Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Scheme == Uri.UriSchemeHttps))
            {
                MessageBox.ShowError(Resx.GetString(() => Resources.ERROR_URI_INVALID));
                return;
            }

            Settings.RegistrationUrl = url.Length > 0 ? url : null;
            DialogResult = DialogResult.OK;
        }
    }
}
