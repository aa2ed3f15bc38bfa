/*
 * Loads the zone-less multi-factor login settings from AgentSettings into the dialog and checks
 * which of them machine policy in the registry sets. It locks those controls and, on OK, validates
 * the input and writes the settings back. The four policy flags are set once by CheckGPSettings
 * and then read by UpdateControls on every change. The chosen server's full Uri travels in
 * m_loginAuthServer.Tag, from load or Browse to the OK handler. After saving, OK runs cloud
 * auto-configuration before the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    public partial class ChangeMfaDialog : Form
    {
        /// <summary>
        /// Each flag is true when its policy value under the agent key is a non-empty string; that
        /// locks the matching control so the user-level value is not overwritten.
        /// </summary>
        private bool m_gpEnableConfigured;
        private bool m_gpUsersConfigured;
        private bool m_gpTenantConfigured;
        private bool m_gpProxyConfigured;

        public ChangeMfaDialog()
        {
            InitializeComponent();
            // Hooked here so that editing the user list updates the OK button at once.
            m_mfaUserList.Changed += m_mfaUserList_Changed;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_mfaEnabled.Checked = AgentSettings.ZonelessMfaEnabled;
            if (!String.IsNullOrEmpty(AgentSettings.ZonelessTenantUrl))
            {
                // The text box shows only the host, while the Tag keeps the whole Uri so that OK
                // can save its OriginalString; a malformed stored value makes the Uri constructor
                // throw during load.
                var uri = new Uri(AgentSettings.ZonelessTenantUrl);
                m_loginAuthServer.Text = uri.DnsSafeHost;
                m_loginAuthServer.Tag = uri;
            }
            m_loginProxy.Text = AgentSettings.ZonelessWebProxyUrl;
            // Runs last because UpdateControls reads the Checked state and Tag that were set just
            // above.
            CheckGPSettings();
        }

        private void CheckGPSettings()
        {
            m_gpEnableConfigured = !String.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY,
                                              RegistrySchema.Agent.ZONELESS_MFA_ENABLED, String.Empty));
            m_gpUsersConfigured = !String.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY,
                                              RegistrySchema.Agent.ZONELESS_MFA_USERS, String.Empty));
            m_gpTenantConfigured = !String.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY,
                                              RegistrySchema.Agent.ZONELESS_CLOUD_TENANT, String.Empty));
            m_gpProxyConfigured = !String.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY,
                                              RegistrySchema.Agent.ZONELESS_CLOUD_PROXY, String.Empty));
            UpdateControls();
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            #region check cloud tenant

            // Checked before anything is written, so a missing cloud connector leaves every
            // setting unchanged.
            if (m_mfaEnabled.Checked)
            {
                var connectors = CloudConfig.LoadConnectors(null);
                if (connectors == null || connectors.Count == 0)
                {
                    MessageBox.ShowError(Resources.ERROR_NO_CLOUD_TENANT);
                    // The OK button's own DialogResult would close the form; None keeps it open.
                    DialogResult = DialogResult.None;
                    return;
                }
            }
            
            #endregion

            // A disabled control means policy owns the value, so the user setting is skipped.
            if (m_mfaEnabled.Enabled)
            {
                // save for user
                AgentSettings.ZonelessMfaEnabled = m_mfaEnabled.Checked;
            }

            // authentication server
            Uri tenantUrl = null;
            // CurrentTenantUrl is written whenever a server Uri is held, independent of the
            // Enabled check that guards ZonelessTenantUrl.
            if (m_loginAuthServer.Tag != null)
            {
                tenantUrl = (Uri)m_loginAuthServer.Tag;
                if (m_loginAuthServer.Enabled)
                {
                    // save tenant url
                    AgentSettings.ZonelessTenantUrl = tenantUrl.OriginalString;
                }
                // for join cloud
                AgentSettings.CurrentTenantUrl = tenantUrl.OriginalString;
            }

            #region proxy server

            // An empty proxy text passes the test and is saved as empty; any other text must parse
            // as a Uri. If it doesn't, the dialog stays open, but values already written above
            // stay saved.
            if (m_loginProxy.Enabled)
            {
                var webProxyUrl = m_loginProxy.Text;
                // test
                try
                {
                    if (!String.IsNullOrEmpty(webProxyUrl))
                    {
                        var proxyUrl = new Uri(webProxyUrl);
                        Log.Verbose("Set https proxy: {0}", proxyUrl.OriginalString);
                    }
                }
                catch (Exception)
                {
                    MessageBox.ShowError(String.Format("Invalid web proxy url: '{0}'", webProxyUrl));
                    m_loginProxy.Focus();
                    DialogResult = DialogResult.None;
                    return;
                }
                // save for user
                AgentSettings.ZonelessWebProxyUrl = webProxyUrl;
            }

            #endregion

            #region users

            if (m_mfaUserList.Enabled)
            {
                // zone-less users
                AgentSettings.ZonelessMfaUsers = m_mfaUserList.MfaUsers;
                // A failure here is only reported; the handler goes on to auto-configuration and
                // may still close with OK.
                try
                {
                    // save effective users for cloud
                    IEnumerable<string> users;
                    // The out parameter returns the matching account names, which are stored
                    // separately for display.
                    AgentSettings.ZonelessMfaSids = CloudConfig.GetZonelessMfaSids(out users);
                    // user names
                    AgentSettings.ZonelessMfaUsersForDisplay = users;
                }
                catch (Exception error)
                {
                    MessageBox.ShowError("Failed to save account information.", error);
                }
            }

            #endregion

            if (m_mfaEnabled.Checked)
            {
                // If auto-configuration fails, MFA is switched off only when policy doesn't own
                // it, and the dialog stays open either way.
                if (!CloudConfig.AutoConfigWithPrompt(Path.GetDirectoryName(Application.ExecutablePath), tenantUrl))
                {
                    if (m_mfaEnabled.Enabled)
                    {
                        m_mfaEnabled.Checked = false;
                        AgentSettings.ZonelessMfaEnabled = false;
                    }
                    DialogResult = DialogResult.None;
                    return;
                }
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Closing comes from the button's Cancel DialogResult together with the form's
        /// CancelButton, so this handler needs no body.
        /// </summary>
        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            // just for show cancel button
        }

        private void m_browseServerButton_Click(object sender, EventArgs e)
        {
            var instanceDialog = new CloudInstanceDialog();
            if (instanceDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            // Same split as on load: the host for display, the full Uri in the Tag for saving.
            m_loginAuthServer.Text = instanceDialog.SelectedTenant.Url.DnsSafeHost;
            m_loginAuthServer.Tag = instanceDialog.SelectedTenant.Url;
            UpdateControls();
        }

        private void m_mfaEnabled_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void m_mfaUserList_Changed(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// With MFA checked, no policy set and no server chosen, OK is disabled until a server is
        /// picked and the list has users or all domain users. With MFA unchecked, OK is always
        /// enabled and the server, proxy and user controls are disabled.
        /// </summary>
        private void UpdateControls()
        {
            // zone-less login
            m_mfaEnabled.Enabled = !m_gpEnableConfigured;

            // authentication server
            m_serverLabel.Enabled = m_browseServerButton.Enabled = !m_gpTenantConfigured && m_mfaEnabled.Checked;

            // proxy server
            m_proxyLabel.Enabled = m_loginProxy.Enabled = !m_gpProxyConfigured && m_mfaEnabled.Checked;

            // users
            m_mfaUserList.Enabled = !m_gpUsersConfigured && m_mfaEnabled.Checked;

            // ok
            m_okButton.Enabled = !m_mfaEnabled.Checked || (m_loginAuthServer.Tag != null && (m_mfaUserList.AllDomainUsers || m_mfaUserList.MfaUsers.Count > 0));
        }
    }
}
