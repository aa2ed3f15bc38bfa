using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// Warns that the audited machines use 90 to 100 percent of the licensed seats. The user may
    /// turn this warning off (CommonSettings.ShowLicenseUsageWarning); it comes back once usage
    /// falls under 90 percent again.
    /// </summary>
    public class LicenseWarningDialog : Form
    {
        protected Label m_message;
        protected CheckBox m_doNotShow;
        protected Button m_okButton;

        public LicenseWarningDialog(bool hasValidLicenseMarker, string licensingServerFQDN)
        {
            InitializeComponent();
            // The marker-present text names the licensing server, so an empty FQDN falls back to
            // the generic text.
            m_message.Text = hasValidLicenseMarker && !string.IsNullOrEmpty(licensingServerFQDN)
                ? string.Format(CultureInfo.CurrentCulture, Resources.WARN_USAGE_BETWEEN_90_AND_100_LICENSE_MARKER_PRESENT, licensingServerFQDN)
                : Resources.WARN_USAGE_BETWEEN_90_AND_100_LICENSE_MARKER_NOT_PRESENT;
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            if (m_doNotShow.Checked)
            {
                CommonSettings.ShowLicenseUsageWarning = false;
            }
        }

        private void InitializeComponent()
        {
            this.m_message = new Label();
            this.m_doNotShow = new CheckBox();
            this.m_okButton = new Button();
            this.SuspendLayout();
            this.m_message.Location = new Point(12, 12);
            this.m_message.Name = "m_message";
            this.m_message.Size = new Size(360, 80);
            this.m_doNotShow.AutoSize = true;
            this.m_doNotShow.Location = new Point(12, 100);
            this.m_doNotShow.Name = "m_doNotShow";
            this.m_doNotShow.Text = "&Do not show this warning again";
            this.m_okButton.DialogResult = DialogResult.OK;
            this.m_okButton.Location = new Point(297, 128);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new Size(75, 23);
            this.m_okButton.Text = Resources.LICENSE_OKAY_BUTTON;
            this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
            this.AcceptButton = this.m_okButton;
            this.ClientSize = new Size(384, 163);
            this.Controls.Add(this.m_message);
            this.Controls.Add(this.m_doNotShow);
            this.Controls.Add(this.m_okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseWarningDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Zalmevik.Garratia.Windows.MessageBox.Caption;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
