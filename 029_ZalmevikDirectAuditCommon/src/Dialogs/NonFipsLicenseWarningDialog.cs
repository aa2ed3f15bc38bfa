using System;
using System.Drawing;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// Warns that licence keys of version 1.X do not work while FIPS 140 mode is on, and lists
    /// them. Asked to, it offers to remove them from the installation (Yes removes them, No keeps
    /// them). The user may turn this warning off (CommonSettings.ShowNonFipsLicenseWarning).
    /// </summary>
    public class NonFipsLicenseWarningDialog : Form
    {
        private readonly Connection m_connection;
        private readonly string[] m_keys;
        private Label m_message;
        private ListBox m_keyList;
        private CheckBox m_doNotShow;
        private Button m_okButton;
        private Button m_noButton;

        public NonFipsLicenseWarningDialog(Connection connection, string[] nonFipsLicenseKeys, bool hasVersion1Key, bool askRemove)
        {
            m_connection = connection;
            m_keys = nonFipsLicenseKeys;
            InitializeComponent();
            m_keyList.Items.AddRange(nonFipsLicenseKeys);
            m_message.Text = GetMessage(nonFipsLicenseKeys.Length > 1, !hasVersion1Key, askRemove);
            // Without the question there is only the OK button.
            m_noButton.Visible = askRemove;
            m_okButton.Text = askRemove ? "&Yes" : Resources.LICENSE_OKAY_BUTTON;
            m_okButton.DialogResult = askRemove ? DialogResult.Yes : DialogResult.OK;
        }

        /// <summary>
        /// The text for one or several keys, for only 1.X keys or 2.0 keys beside them (mixed), with
        /// or without the question whether to remove them.
        /// </summary>
        private static string GetMessage(bool several, bool mixed, bool askRemove)
        {
            if (several)
            {
                return mixed ? (askRemove ? Resources.LICENSE_WARNING_NON_FIPS_KEYS_MIXED_ASK_REMOVE : Resources.LICENSE_WARNING_NON_FIPS_KEYS_MIXED)
                             : (askRemove ? Resources.LICENSE_WARNING_NON_FIPS_KEYS_ASK_REMOVE : Resources.LICENSE_WARNING_NON_FIPS_KEYS);
            }
            return mixed ? (askRemove ? Resources.LICENSE_WARNING_NON_FIPS_KEY_MIXED_ASK_REMOVE : Resources.LICENSE_WARNING_NON_FIPS_KEY_MIXED)
                         : (askRemove ? Resources.LICENSE_WARNING_NON_FIPS_KEY_ASK_REMOVE : Resources.LICENSE_WARNING_NON_FIPS_KEY);
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            if (m_doNotShow.Checked)
            {
                CommonSettings.ShowNonFipsLicenseWarning = false;
            }
            if (m_okButton.DialogResult == DialogResult.Yes && m_connection != null)
            {
                Logic.Api.DB.Installation install = m_connection.LoadInstall();
                foreach (string key in m_keys)
                {
                    Log.Verbose("Remove non-FIPS license key {0}", key);
                    install.RemoveLicenseKey(key);
                }
            }
        }

        private void m_noButton_Click(object sender, EventArgs e)
        {
            if (m_doNotShow.Checked)
            {
                CommonSettings.ShowNonFipsLicenseWarning = false;
            }
        }

        private void InitializeComponent()
        {
            this.m_message = new Label();
            this.m_keyList = new ListBox();
            this.m_doNotShow = new CheckBox();
            this.m_okButton = new Button();
            this.m_noButton = new Button();
            this.SuspendLayout();
            this.m_message.Location = new Point(12, 12);
            this.m_message.Name = "m_message";
            this.m_message.Size = new Size(360, 60);
            this.m_keyList.Location = new Point(12, 76);
            this.m_keyList.Name = "m_keyList";
            this.m_keyList.Size = new Size(360, 69);
            this.m_doNotShow.AutoSize = true;
            this.m_doNotShow.Location = new Point(12, 152);
            this.m_doNotShow.Name = "m_doNotShow";
            this.m_doNotShow.Text = "&Do not show this warning again";
            this.m_okButton.Location = new Point(216, 180);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new Size(75, 23);
            this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
            this.m_noButton.DialogResult = DialogResult.No;
            this.m_noButton.Location = new Point(297, 180);
            this.m_noButton.Name = "m_noButton";
            this.m_noButton.Size = new Size(75, 23);
            this.m_noButton.Text = "&No";
            this.m_noButton.Click += new EventHandler(this.m_noButton_Click);
            this.AcceptButton = this.m_okButton;
            this.ClientSize = new Size(384, 215);
            this.Controls.Add(this.m_message);
            this.Controls.Add(this.m_keyList);
            this.Controls.Add(this.m_doNotShow);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_noButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NonFipsLicenseWarningDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Zalmevik.Garratia.Windows.MessageBox.Caption;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
