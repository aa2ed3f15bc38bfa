using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Config.UserControls;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// The multi-factor authentication feature of a zoneless computer: whether it is on and for
    /// which users. Settings group policy sets are shown but not changed; OK saves the rest
    /// through the model.
    /// </summary>
    class IdentityPlatformFeatureSettingDialog : Form
    {
        private readonly ZonelessMFAConfigurationUserControl m_mfaControl = new ZonelessMFAConfigurationUserControl();
        private readonly Button m_okButton = new Button();
        private readonly Button m_cancelButton = new Button();

        public IdentityPlatformFeatureSettingDialog()
        {
            Text = IdentityPlatformModel.MFA_FEATURE_NAME;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 320);

            m_mfaControl.SetBounds(8, 8, 404, 270);
            m_okButton.Text = "OK";
            m_okButton.SetBounds(256, 288, 75, 23);
            m_cancelButton.Text = "Cancel";
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.SetBounds(337, 288, 75, 23);
            Controls.AddRange(new Control[] { m_mfaControl, m_okButton, m_cancelButton });
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;

            m_mfaControl.Changed += (sender, e) => m_okButton.Enabled = m_mfaControl.IsDataValid;
            m_okButton.Click += (sender, e) => Save();
        }

        internal IdentityPlatformModel Model { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_mfaControl.MfaOptionEnabled = !Model.GpMfaEnabled;
            m_mfaControl.Control.Enabled = !Model.GpMfaUsersConfigured;
        }

        private void Save()
        {
            Model.MfaUserEnabled = m_mfaControl.MfaOptionChecked;
            Model.UpdateMFAEnabled();
            if (m_mfaControl.MfaOptionChecked)
            {
                Model.MfaUsers = m_mfaControl.Control.MfaUsers.ToList();
                Model.UpdateMFAUserList();
            }
            Model.Refresh();
            DialogResult = DialogResult.OK;
        }
    }
}
