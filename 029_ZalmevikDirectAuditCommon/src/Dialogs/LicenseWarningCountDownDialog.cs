using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// Warns that the audited machines use more than 110 percent of the licensed seats. It cannot
    /// be turned off, and it can't be closed before its count-down has run out: until then its
    /// button waits and the window refuses to close.
    /// </summary>
    public class LicenseWarningCountDownDialog : Form
    {
        /// <summary>
        /// Seconds the user waits before the warning can be dismissed.
        /// </summary>
        public const int CountDownSeconds = 10;

        private Label m_message;
        private Button m_okButton;
        private Timer m_timer;
        private int m_secondsLeft = CountDownSeconds;

        public LicenseWarningCountDownDialog(bool hasValidLicenseMarker, string licensingServerFQDN)
        {
            InitializeComponent();
            m_message.Text = hasValidLicenseMarker && !string.IsNullOrEmpty(licensingServerFQDN)
                ? string.Format(CultureInfo.CurrentCulture, Resources.WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_PRESENT, licensingServerFQDN)
                : Resources.WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_NOT_PRESENT;
        }

        private void LicenseWarningCountDownDialog_Load(object sender, EventArgs e)
        {
            UpdateButton();
            m_timer.Start();
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            m_secondsLeft--;
            UpdateButton();
            if (m_secondsLeft <= 0)
            {
                m_timer.Stop();
            }
        }

        private void UpdateButton()
        {
            m_okButton.Enabled = m_secondsLeft <= 0;
            m_okButton.Text = m_secondsLeft <= 0
                ? Resources.LICENSE_OKAY_BUTTON
                : string.Format(CultureInfo.CurrentCulture, "{0} ({1})", Resources.LICENSE_WAITING_BUTTON, m_secondsLeft);
        }

        private void LicenseWarningCountDownDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing through the title bar is refused as well until the count-down has run out.
            e.Cancel = m_secondsLeft > 0;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_message = new Label();
            this.m_okButton = new Button();
            this.m_timer = new Timer();
            this.SuspendLayout();
            this.m_message.Location = new Point(12, 12);
            this.m_message.Name = "m_message";
            this.m_message.Size = new Size(360, 100);
            this.m_okButton.DialogResult = DialogResult.OK;
            this.m_okButton.Location = new Point(252, 120);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new Size(120, 23);
            this.m_timer.Interval = 1000;
            this.m_timer.Tick += new EventHandler(this.m_timer_Tick);
            this.AcceptButton = this.m_okButton;
            this.ClientSize = new Size(384, 155);
            this.ControlBox = false;
            this.Controls.Add(this.m_message);
            this.Controls.Add(this.m_okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseWarningCountDownDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Zalmevik.Garratia.Windows.MessageBox.Caption;
            this.Load += new EventHandler(this.LicenseWarningCountDownDialog_Load);
            this.FormClosing += new FormClosingEventHandler(this.LicenseWarningCountDownDialog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
