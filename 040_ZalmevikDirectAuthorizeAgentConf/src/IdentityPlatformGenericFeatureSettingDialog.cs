using System;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    /// <summary>
    /// Shows one identity platform feature's settings (its SettingUI: model, control and
    /// controller): OK is enabled as the model says and confirms through the controller, Cancel
    /// tells the controller too.
    /// </summary>
    class IdentityPlatformGenericFeatureSettingDialog : Form
    {
        private readonly Panel m_settingPanel = new Panel();
        private readonly Button m_okButton = new Button();
        private readonly Button m_cancelButton = new Button();
        private SettingUI m_settingUI;

        public IdentityPlatformGenericFeatureSettingDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 320);

            m_settingPanel.SetBounds(8, 8, 404, 270);
            m_settingPanel.AutoScroll = true;
            m_okButton.Text = "OK";
            m_okButton.SetBounds(256, 288, 75, 23);
            m_cancelButton.Text = "Cancel";
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.SetBounds(337, 288, 75, 23);
            Controls.AddRange(new Control[] { m_settingPanel, m_okButton, m_cancelButton });
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;

            m_okButton.Click += (sender, e) =>
            {
                m_settingUI.Controller.OnConfirm();
                DialogResult = DialogResult.OK;
            };
            m_cancelButton.Click += (sender, e) => m_settingUI.Controller.OnCancel();
        }

        public SettingUI SettingUI
        {
            get { return m_settingUI; }
            set
            {
                m_settingUI = value;
                Text = value.Model.SettingName;
                m_settingPanel.Controls.Clear();
                value.UserContorl.Dock = DockStyle.Fill;
                m_settingPanel.Controls.Add(value.UserContorl);
                value.Controller.OnUpdate += UpdateControls;
                UpdateControls();
            }
        }

        private void UpdateControls()
        {
            m_okButton.Enabled = m_settingUI.Model.OkEnabled;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (m_settingUI != null)
            {
                m_settingUI.Controller.OnUpdate -= UpdateControls;
                // The control belongs to the SettingUI and is shown again next time.
                m_settingPanel.Controls.Remove(m_settingUI.UserContorl);
            }
            base.OnFormClosed(e);
        }
    }
}
