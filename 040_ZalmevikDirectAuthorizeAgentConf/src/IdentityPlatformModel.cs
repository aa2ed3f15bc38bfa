/*
 * Builds the data behind an agent configuration screen that lists identity features and their
 * status text, and that can move the agent to a new cloud tenant. The constructor registers the
 * per-feature setting UIs and fills the Features map, and OnRetrieveData reloads settings and
 * group policy values before it rebuilds that map. A tenant change runs as a chain of two
 * background workers: validation first, then enrollment, with IsBusy true from the start until the
 * chain stops. Workers copy the tenant into shared fields, and each DoWork ignores any worker that
 * is not the current one.
 */
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource;
using static Zalmevik.DirectAuthorize.Common.RegistrySchema;
using static Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    internal class IdentityPlatformModel : Model
    {
        /// <summary>
        /// Used both as the key of the MFA entry in Features and as the switch label in HasDetail
        /// and ShowDetailDialog, so the text must match in all three places.
        /// </summary>
        public const string MFA_FEATURE_NAME = "Multi-factor authentication";

        /// <summary>
        /// Maps a feature's display name to the status text shown for it; UpdateMFAStatus and
        /// UpdateFeatures fill it, and ShowDetailDialog rewrites one entry after its dialog closes.
        /// </summary>
        public Dictionary<string, string> Features { get { return m_Features; } }
        private Dictionary<string, string> m_Features = new Dictionary<string, string>();

        /// <summary>
        /// Setting UIs keyed by their model's SettingName, which is also their key in Features, so
        /// one name finds both the status and the detail dialog.
        /// </summary>
        private Dictionary<string, SettingUI> m_FeatureSettingUI = new Dictionary<string, SettingUI>();

        public IdentityPlatformModel()
        {
            // Set first, before any setting UI is built or any data is read.
            LogModel.IsDiagnosticsTool = true;

            // The RADIUS settings UI is registered here; its status only reaches Features when the
            // machine is joined.
            RadiusSettingsUI ui = new RadiusSettingsUI();
            m_FeatureSettingUI.Add(ui.Model.SettingName, ui);

            UpdateFeatures();
            RetrieveData();
        }

        private const string TextTenantNotConfigured = "Not configured";
        private const string TextPerZoneConfiguration = " (per zone configuration)";

        /// <summary>
        /// Joined mode wins over every other input; otherwise policy and the user flag give four
        /// outcomes, e.g. policy set and MfaUserEnabled false gives "Disabled per group policy",
        /// and neither set with the flag true gives plain "Enabled".
        /// </summary>
        private void UpdateMFAStatus()
        {
            // The key is added empty first so the assignments below never need to know whether it
            // already exists.
            if (!m_Features.ContainsKey(MFA_FEATURE_NAME))
            {
                m_Features.Add(MFA_FEATURE_NAME, "");
            }

            // DJ Mode
            if (IsJoined)
            {
                m_Features[MFA_FEATURE_NAME] = "Enabled per zone settings";
                return;
            }

            // non-DJ Mode
            if (GpMfaEnabled)
            {
                if (MfaUserEnabled)
                {
                    m_Features[MFA_FEATURE_NAME] = "Enabled per group policy";
                }
                else
                {
                    m_Features[MFA_FEATURE_NAME] = "Disabled per group policy";
                }
            }
            else
            {
                if (MfaUserEnabled)
                {
                    m_Features[MFA_FEATURE_NAME] = "Enabled";
                }
                else
                {
                    m_Features[MFA_FEATURE_NAME] = "Disabled";
                }
            }
        }

        /// <summary>
        /// Only the MFA status is recomputed every time; setting-UI entries are added when missing
        /// but never overwritten, which is why ShowDetailDialog writes the fresh status itself
        /// before calling this.
        /// </summary>
        private void UpdateFeatures()
        {
            UpdateMFAStatus();

            if (IsJoined)
            {
                foreach (var item in m_FeatureSettingUI)
                {
                    if (!m_Features.ContainsKey(item.Value.Model.SettingName))
                    {
                        m_Features.Add(item.Value.Model.SettingName, item.Value.Model.Status);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog is modal, so the data is reloaded only after it closes, picking up any proxy
        /// change it saved.
        /// </summary>
        public void ChangeLoginSettings()
        {
            ChangeProxyServerDialog dlg = new ChangeProxyServerDialog();
            dlg.ShowDialog();
            RetrieveData();
        }


        /// <summary>
        /// Reloads the user flag and policy presence flags, then derives tenant and proxy display
        /// values and rebuilds the feature map last so it sees the new flags.
        /// </summary>
        protected override void OnRetrieveData()
        {
            base.OnRetrieveData();
            MfaUserEnabled = AgentSettings.ZonelessMfaEnabled;
            // Only the presence of a non-empty policy string counts; its value is not read here.
            GpMfaEnabled = !string.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(AGENT_KEY, ZONELESS_MFA_ENABLED, String.Empty));
            GpMfaUsersConfigured = !string.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(AGENT_KEY, ZONELESS_MFA_USERS, String.Empty));
            // True when policy sets either the tenant URL or the tenant id, or when a tenant
            // override URL exists, e.g. an id under policy alone is enough.
            GpTenantConfigured =
                // cloud tenant url or id configured?
                (!string.IsNullOrEmpty
                      (RegistryReader.GetPolicyMachineString(AGENT_KEY, ZONELESS_CLOUD_TENANT, String.Empty)) ||
                 !string.IsNullOrEmpty
                      (RegistryReader.GetPolicyMachineString(AGENT_KEY, ZONELESS_CLOUD_TENANT_ID, String.Empty))) ||
                // tenant url override is configured?
                !string.IsNullOrEmpty(AgentSettings.ConfiguredTenantOverrideUrl);

            CloudTenantUri = ConvertToUri(AgentSettings.ConfiguredTenantUrl);

            ProxyServerStatus = AgentSettings.WebProxyUrl;
            // Checks the backing field, not the getter, because the getter never returns empty;
            // the override URL is used only when the plain proxy URL is null or empty.
            if (String.IsNullOrEmpty(m_proxyServer))
            {
                ProxyServerStatus = AgentSettings.WebProxyUrlOveride;
            }

            UpdateFeatures();
        }

        /// <summary>
        /// Returns null for a null or empty string, and also for a string Uri rejects, e.g. text
        /// with no scheme, after logging the exception, so callers treat "unset" and "unparsable"
        /// the same way.
        /// </summary>
        private static Uri ConvertToUri(string tenantUrl)
        {
            if (String.IsNullOrEmpty(tenantUrl))
                return null;

            Uri tenantUri = null;
            try
            {
                tenantUri = new Uri(tenantUrl);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot resolve hostname {0} : {1}", tenantUrl, ex);
            }

            return tenantUri;
        }

        private IList<string> m_mfaUsers;
        /// <summary>
        /// Passes both its own name and "ShowMfaDetails" to ChangeProperty, so the second name is
        /// raised for the view whenever the list changes.
        /// </summary>
        public IList<string> MfaUsers
        {
            get { return m_mfaUsers; }
            set { ChangeProperty(ref m_mfaUsers, value, "MfaUsers", "ShowMfaDetails"); }
        }

        private bool m_mfaUserEnabled;
        public bool MfaUserEnabled
        {
            get { return m_mfaUserEnabled; }
            set
            {
                ChangeProperty(ref m_mfaUserEnabled, value, "MfaUsersEnabled");
            }
        }

        private bool m_IsBusy = false;
        public bool IsBusy
        {
            get { return m_IsBusy; }
            set { ChangeProperty(ref m_IsBusy, value, nameof(IsBusy)); }
        }

        /// <summary>
        /// Computed on every read with no backing field. With a computer SCP only the URI host plus
        /// " (per zone configuration)" is shown; without one the tenant id is preferred over the
        /// host. If nothing applies the text is "Not configured".
        /// </summary>
        public string CloudTenantInfo
        {
            get
            {
                string tenantInfo = null;
                if (AgentSettings.ComputerScp != null)
                {
                    if (m_cloudTenantUri != null)
                    {
                        tenantInfo = $"{m_cloudTenantUri.DnsSafeHost}{TextPerZoneConfiguration}";
                    }
                }
                else
                {
                    if (!String.IsNullOrEmpty(AgentSettings.ZonelessTenantId))
                    {
                        tenantInfo = AgentSettings.ZonelessTenantId;
                    }
                    else if (m_cloudTenantUri != null)
                    {
                        tenantInfo = m_cloudTenantUri.DnsSafeHost;
                    }
                }

                return tenantInfo ?? TextTenantNotConfigured;
            }
        }

        private Uri m_cloudTenantUri;
        public Uri CloudTenantUri
        {
            get { return m_cloudTenantUri; }
            // Uri overloads the equality operator, so an equal URI from a reload does not call
            // ChangeProperty; the name passed is CloudTenantInfo, the derived text the view shows.
            set
            {
                if (m_cloudTenantUri != value)
                {
                    ChangeProperty(ref m_cloudTenantUri, value, "CloudTenantInfo");
                }
            }
        }

        private bool gpTenantConfigured = false;
        public bool GpTenantConfigured
        {
            get { return gpTenantConfigured; }
            set
            {
                ChangeProperty(ref gpTenantConfigured, value, nameof(GpTenantConfigured));
            }
        }

        private bool m_gpMfaEnabled = false;
        public bool GpMfaEnabled
        {
            get { return m_gpMfaEnabled; }
            set { ChangeProperty(ref m_gpMfaEnabled, value, nameof(GpMfaEnabled)); }
        }

        private bool m_gpMfaUser = false;
        public bool GpMfaUsersConfigured
        {
            get { return m_gpMfaUser; }
            set { ChangeProperty(ref m_gpMfaUser, value, nameof(GpMfaUsersConfigured)); }
        }

        /// <summary>
        /// While policy sets MFA, the local setting is left unchanged.
        /// </summary>
        public void UpdateMFAEnabled()
        {
            if (GpMfaEnabled) return;
            AgentSettings.ZonelessMfaEnabled = MfaUserEnabled;
        }

        /// <summary>
        /// Returns without saving while policy sets the user list.
        /// </summary>
        public void UpdateMFAUserList()
        {
            if (GpMfaUsersConfigured) return;
            // Save it anyway
            AgentSettings.ZonelessMfaUsers = MfaUsers;
            try
            {
                // A failure here is shown to the user; the user list saved on the line above is
                // kept.
                CloudConfig.UpdateZonelessMfaSids();
            }
            catch (Exception ex)
            {
                Cfw.Windows.MessageBox.ShowError("Failed to save account information.", ex);
            }
        }

        public void Refresh()
        {
            UpdateMFAStatus();
        }

        private string m_proxyServer = null;
        public string ProxyServerStatus
        {
            get
            {
                // Null and empty both read as "N/A".
                if (String.IsNullOrEmpty(m_proxyServer)) return "N/A"; else return m_proxyServer;
            }
            set { ChangeProperty(ref m_proxyServer, value, nameof(ProxyServerStatus)); }
        }

        public string GPProxyServer
        {
            get { return AgentSettings.WebProxyUrlFromGP; }
        }

        private BackgroundWorker m_validateWorker = null;
        private BackgroundWorker m_enrolleWorker = null;
        /// <summary>
        /// Calls CancelAsync on any worker that exists, busy or not; both workers are created with
        /// WorkerSupportsCancellation set, so the call does not throw.
        /// </summary>
        public void CancelAsync()
        {
            if (m_validateWorker != null) m_validateWorker.CancelAsync();
            if (m_enrolleWorker != null) m_enrolleWorker.CancelAsync();
        }

        private bool m_IgnoreHttpsError = false;
        public bool IgnoreHttpsError
        {
            get { return m_IgnoreHttpsError; }
            set { ChangeProperty(ref m_IgnoreHttpsError, value, nameof(IgnoreHttpsError)); }
        }

        private Uri m_newTenant = null;
        private string m_newTenantId = null;
        /// <summary>
        /// Runs on a worker thread. A worker that is no longer the current one returns without
        /// touching settings.
        /// </summary>
        private void EnrollWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != m_enrolleWorker) return;

            // change from GP to local, once the new tenant has passed validation.
            if (AgentSettings.ComputerScp == null)
            {
                AgentSettings.ZonelessTenantUrl = m_newTenant.OriginalString;

                AgentSettings.ZonelessTenantId = m_newTenantId;
            }

            CancellationToken token = new CancellationToken(worker);

            // try enroll
            e.Result = ConfigClient.Enroll(m_newTenant, IgnoreHttpsError);
        }

        /// <summary>
        /// Ends the chain: IsBusy goes false in every case, and the worker is disposed in the
        /// finally block even if showing the error throws.
        /// </summary>
        private void EnrollWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                IsBusy = false;

                if (!e.Cancelled)
                {
                    if (e.Error != null && e.Error is OperationCanceledException)
                    {
                        // ignore it
                    }
                    else if (e.Error != null || !((Boolean)e.Result))
                    {
                        Log.Error("Failed to do auto cloud config {0}", e.Error);
                        MessageBox.ShowError(Resources.ERROR_MFA_CONFIG_FAIL);
                    }
                }
            }
            finally
            {
                if (m_enrolleWorker != null)
                {
                    m_enrolleWorker.Dispose();
                }
            }
        }

        /// <summary>
        /// Reports failure by throwing, so ValidateWorkerCompleted can tell the case from the type
        /// of e.Error. The cancel check comes after the blocking connector lookup, so a cancel
        /// asked for during the lookup is seen only here.
        /// </summary>
        private void ValidateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != m_validateWorker) return;

            // check register status
            bool isRegistrationBlocked;
            var connectorType = MfaHelper.GetConnectorType(true);
            var connector = ConfigClient.GetValidConnector(m_newTenant.OriginalString, null, connectorType, out isRegistrationBlocked);

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // A blocked registration is checked before a null connector, so it gets the TLS
            // warning path instead of the generic failure.
            if (isRegistrationBlocked)
            {
                throw new UntrustedTlsException(m_newTenant.DnsSafeHost);
            }

            if (connector == null)
            {
                throw new ZalmevikException("Cannot find a valid connector");
            }
        }

        /// <summary>
        /// IsBusy is left true only on the two paths that start enrollment; every other path clears
        /// it here.
        /// </summary>
        private void ValidateWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!e.Cancelled)
                {
                    if (e.Error != null)
                    {
                        if (e.Error is UntrustedTlsException)
                        {
                            // need display a warning messagebox and create a worker to enroll as a newtenant forcing ignore the certificate error
                            if (MessageBox.ShowWarningQuestion(string.Format(Resources.WARN_HTTPS_CERT_ERROR, e.Error.Message), System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                            {
                                // Set before the enroll worker starts, so EnrollWorker_DoWork
                                // passes true to ConfigClient.Enroll.
                                IgnoreHttpsError = true;
                                m_enrolleWorker = new BackgroundWorker();
                                m_enrolleWorker.WorkerSupportsCancellation = true;
                                m_enrolleWorker.DoWork += EnrollWorker_DoWork;
                                m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
                                m_enrolleWorker.RunWorkerAsync();
                            }
                            else
                            {
                                IsBusy = false;
                                MessageBox.ShowError(Resources.ERROR_MFA_CONFIG_FAIL);
                            }
                        }
                        else if (!(e.Error is OperationCanceledException))
                        {
                            IsBusy = false;
                            Log.Error("Failed to do auto cloud config {0}", e.Error);
                            MessageBox.ShowError(Resources.ERROR_MFA_CONFIG_FAIL);
                        }
                        else
                        {
                            IsBusy = false;
                        }
                    }
                    else
                    {
                        // Validation passed, so enrollment starts with IgnoreHttpsError at its
                        // current value.
                        m_enrolleWorker = new BackgroundWorker();
                        m_enrolleWorker.WorkerSupportsCancellation = true;
                        m_enrolleWorker.DoWork += EnrollWorker_DoWork;
                        m_enrolleWorker.RunWorkerCompleted += EnrollWorkerCompleted;
                        m_enrolleWorker.RunWorkerAsync();
                    }
                }
                else
                {
                    IsBusy = false;
                }
            }
            finally
            {
                if (m_validateWorker != null)
                {
                    m_validateWorker.Dispose();
                }
            }
        }

        /// <summary>
        /// Cancels only workers that are still running, unlike CancelAsync, which calls every
        /// worker that exists.
        /// </summary>
        private void Cancel()
        {
            if (m_validateWorker != null && m_validateWorker.IsBusy)
            {
                m_validateWorker.CancelAsync();
            }

            if (m_enrolleWorker != null && m_enrolleWorker.IsBusy)
            {
                m_enrolleWorker.CancelAsync();
            }
        }

        public void ChangeTenant(TenantInfo newTenant)
        {
            try
            {
                // A copy of the URL and id is kept for the workers, so later changes to newTenant
                // do not affect them. A null or malformed URL lands in the catch below, and no
                // worker is started.
                m_newTenant = new Uri(newTenant.Url.OriginalString);
                m_newTenantId = newTenant.Id;

                // A new worker replaces the field, so the sender check in ValidateWorker_DoWork
                // makes any older worker do nothing.
                m_validateWorker = new BackgroundWorker();
                m_validateWorker.WorkerSupportsCancellation = true;
                m_validateWorker.DoWork += ValidateWorker_DoWork;
                m_validateWorker.RunWorkerCompleted += ValidateWorkerCompleted;

                m_validateWorker.RunWorkerAsync();
                // Set after the worker starts; if setup throws earlier, the catch runs and IsBusy
                // stays unchanged.
                IsBusy = true;
            }
            catch (Exception)
            {
                MessageBox.ShowError(Resources.ERROR_MFA_CONFIG_FAIL);
            }
        }

        /// <summary>
        /// MFA has details only while the agent runs in non-joined mode, matching the one case
        /// where UpdateMFAStatus text depends on local choices; other features need a registered
        /// setting UI with a UserContorl, and unknown names give false.
        /// </summary>
        public bool HasDetail(string featureName)
        {
            bool ret = false;

            switch (featureName)
            {
                case MFA_FEATURE_NAME:
                    ret = IsAgentRunning && !IsJoined;
                    break;
                default:
                    if (m_FeatureSettingUI.ContainsKey(featureName))
                    {
                        ret = m_FeatureSettingUI[featureName].UserContorl != null;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Names with no MFA match and no registered setting UI do nothing. The MFA dialog edits
        /// this model directly, so its Features entry is not refreshed here.
        /// </summary>
        public void ShowDetailDialog(string featureName)
        {
            switch (featureName)
            {
                case MFA_FEATURE_NAME:
                    IdentityPlatformFeatureSettingDialog dlg1 = new IdentityPlatformFeatureSettingDialog();
                    dlg1.Model = this;
                    dlg1.ShowDialog();
                    break;
                default:
                    if (m_FeatureSettingUI.ContainsKey(featureName))
                    {
                        var settingUI = m_FeatureSettingUI[featureName];
                        IdentityPlatformGenericFeatureSettingDialog dlg = new IdentityPlatformGenericFeatureSettingDialog();
                        dlg.SettingUI = settingUI;
                        dlg.ShowDialog();

                        // update status
                        m_Features[featureName] = settingUI.Model.Status;
                        UpdateFeatures();
                    }
                    break;
            }
        }
    }
}
