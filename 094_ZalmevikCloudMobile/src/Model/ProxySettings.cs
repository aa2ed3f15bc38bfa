using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zalmevik.Cloud.iOS.Proxy;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;
using Settings = Zalmevik.Cloud.Core.ProxyLib.Settings;

namespace Zalmevik.Cloud.Mobile.Model
{
    /// <summary>
    /// The connector's settings as the settings pages edit them: read from the connector's
    /// registry key (its own and the mobile plug-in's), held here until Commit writes back what
    /// changed. The intervals and auto-update values are the ones the cloud also syncs
    /// (cloud settings); the rest are local (registry settings).
    /// </summary>
    class ProxySettings : ViewModel
    {
        // Interval bounds, in minutes (the registry holds seconds).
        const int MAX_INTERVAL_MINUTES = 24 * 60;

        bool m_isProxyInstalled;
        bool m_isRegistered;
        string m_proxyId;
        string m_tenantAlias;
        int m_settingsUpdateInterval;
        int m_checkUserInterval;
        bool m_isAutoUpdateEnabled;
        byte[] m_autoUpdateSchedule;
        bool m_allowLogPollsToCloud;
        bool m_useManualWebProxy;
        string m_webProxyAddress;
        int m_webProxyPort;
        string m_webProxyUsername;
        string m_webProxyPassword;
        bool m_enableExistingComputerEnroll;
        int m_policyUpdateInterval;
        string m_certificateAuthority;
        bool m_hasCloudSettingsChanged;
        bool m_hasRegistrySettingsChanged;
        bool m_webProxyChanged;
        readonly ObservableCollection<EnrollmentGroup> m_enrollmentGroups = new ObservableCollection<EnrollmentGroup>();

        public ProxySettings()
        {
            m_enrollmentGroups.CollectionChanged += (sender, e) => HasRegistrySettingsChanged = true;
        }

        public bool IsProxyInstalled { get { return m_isProxyInstalled; } private set { ChangeProperty(ref m_isProxyInstalled, value, "IsProxyInstalled"); } }

        public bool IsRegistered { get { return m_isRegistered; } private set { ChangeProperty(ref m_isRegistered, value, "IsRegistered"); } }

        public string ProxyId { get { return m_proxyId; } private set { ChangeProperty(ref m_proxyId, value, "ProxyId"); } }

        public string TenantAlias { get { return m_tenantAlias; } private set { ChangeProperty(ref m_tenantAlias, value, "TenantAlias"); } }

        public int SettingsUpdateInterval { get { return m_settingsUpdateInterval; } set { SetCloud(ref m_settingsUpdateInterval, value, "SettingsUpdateInterval"); } }

        public int CheckUserInterval { get { return m_checkUserInterval; } set { SetCloud(ref m_checkUserInterval, value, "CheckUserInterval"); } }

        public bool IsAutoUpdateEnabled { get { return m_isAutoUpdateEnabled; } set { SetCloud(ref m_isAutoUpdateEnabled, value, "IsAutoUpdateEnabled"); } }

        public byte[] AutoUpdateSchedule { get { return m_autoUpdateSchedule; } set { SetCloud(ref m_autoUpdateSchedule, value, "AutoUpdateSchedule"); } }

        public bool AllowLogPollsToCloud { get { return m_allowLogPollsToCloud; } set { SetRegistry(ref m_allowLogPollsToCloud, value, "AllowLogPollsToCloud"); } }

        public bool UseManualWebProxy { get { return m_useManualWebProxy; } set { SetWebProxy(ref m_useManualWebProxy, value, "UseManualWebProxy"); } }

        public string WebProxyAddress { get { return m_webProxyAddress; } set { SetWebProxy(ref m_webProxyAddress, value, "WebProxyAddress"); } }

        public int WebProxyPort { get { return m_webProxyPort; } set { SetWebProxy(ref m_webProxyPort, value, "WebProxyPort"); } }

        public string WebProxyUsername { get { return m_webProxyUsername; } set { SetWebProxy(ref m_webProxyUsername, value, "WebProxyUsername"); } }

        public string WebProxyPassword { get { return m_webProxyPassword; } set { SetWebProxy(ref m_webProxyPassword, value, "WebProxyPassword"); } }

        public bool EnableExistingComputerEnroll
        {
            get { return m_enableExistingComputerEnroll; }
            set
            {
                if (value && !m_enableExistingComputerEnroll
                    && !OnConfirm(ConfirmPromptEventArgs.ConfirmType.Warning, Resx.GetString(() => Properties.Resources.CONFIRM_PROXY_ENABLE_EXISTING_COMPUTER_ENROLL)))
                {
                    // Refused: the check box goes back to the stored value.
                    OnPropertyChanged("EnableExistingComputerEnroll");
                    return;
                }
                SetRegistry(ref m_enableExistingComputerEnroll, value, "EnableExistingComputerEnroll");
            }
        }

        public int PolicyUpdateInterval { get { return m_policyUpdateInterval; } set { SetRegistry(ref m_policyUpdateInterval, value, "PolicyUpdateInterval"); } }

        public string CertificateAuthority { get { return m_certificateAuthority; } set { SetRegistry(ref m_certificateAuthority, value, "CertificateAuthority"); } }

        public ObservableCollection<EnrollmentGroup> EnrollmentGroups { get { return m_enrollmentGroups; } }

        public bool HasCloudSettingsChanged { get { return m_hasCloudSettingsChanged; } private set { ChangeProperty(ref m_hasCloudSettingsChanged, value, "HasCloudSettingsChanged"); } }

        public bool HasRegistrySettingsChanged { get { return m_hasRegistrySettingsChanged; } private set { ChangeProperty(ref m_hasRegistrySettingsChanged, value, "HasRegistrySettingsChanged"); } }

        /// <summary>
        /// Reads every setting again and drops what was not committed; with showError a failure
        /// to read is shown.
        /// </summary>
        public void RetrieveData(bool showError)
        {
            try
            {
                IsProxyInstalled = ServiceController.GetServices().Any(s => s.ServiceName == "adproxy");
                ProxyId = Settings.ProxyId;
                IsRegistered = !string.IsNullOrEmpty(ProxyId);
                TenantAlias = Settings.InitialTenantAlias;

                ChangeProperty(ref m_settingsUpdateInterval, Settings.SettingsUpdateInterval / 60, "SettingsUpdateInterval");
                ChangeProperty(ref m_checkUserInterval, Settings.UserChangeCheckInterval / 60, "CheckUserInterval");
                ChangeProperty(ref m_isAutoUpdateEnabled, Settings.AutoUpdateEnabled, "IsAutoUpdateEnabled");
                ChangeProperty(ref m_autoUpdateSchedule, Settings.AutoUpdateSchedule, "AutoUpdateSchedule");
                ChangeProperty(ref m_allowLogPollsToCloud, Settings.AllowLogPullsToCloud, "AllowLogPollsToCloud");
                ChangeProperty(ref m_enableExistingComputerEnroll, iOSSettings.EnableExistingComputerEnroll, "EnableExistingComputerEnroll");
                ChangeProperty(ref m_policyUpdateInterval, iOSSettings.GpUpdateInterval / 60, "PolicyUpdateInterval");
                ChangeProperty(ref m_certificateAuthority, iOSSettings.CertificateAuthority, "CertificateAuthority");
                RetrieveWebProxySettings();

                m_enrollmentGroups.Clear();
                foreach (var entry in iOSSettings.EnrollGroupMap ?? new string[0])
                {
                    // One group a line: SID|container|name.
                    var parts = entry.Split('|');
                    if (parts.Length >= 2)
                    {
                        m_enrollmentGroups.Add(new EnrollmentGroup { GroupSid = parts[0], Container = parts[1], GroupName = parts.Length > 2 ? parts[2] : null });
                    }
                }

                HasCloudSettingsChanged = false;
                HasRegistrySettingsChanged = false;
                m_webProxyChanged = false;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to read the connector settings: {0}", ex);
                if (showError)
                {
                    OnErrorMessage(ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads the web proxy the connector uses again.
        /// </summary>
        public void RetrieveWebProxySettings()
        {
            ChangeProperty(ref m_useManualWebProxy, Settings.UseManualWebProxy, "UseManualWebProxy");
            ChangeProperty(ref m_webProxyAddress, Settings.WebProxyHost, "WebProxyAddress");
            ChangeProperty(ref m_webProxyPort, Settings.WebProxyPort, "WebProxyPort");
            ChangeProperty(ref m_webProxyUsername, Settings.WebProxyUsername, "WebProxyUsername");
            ChangeProperty(ref m_webProxyPassword, Settings.WebProxyPassword, "WebProxyPassword");
        }

        public bool Validate()
        {
            if (SettingsUpdateInterval < 1)
            {
                OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_SETTINGS_UPDATE_INTERVAL_LESS_THAN_ONE));
                return false;
            }
            if (SettingsUpdateInterval > MAX_INTERVAL_MINUTES)
            {
                OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_SETTINGS_UPDATE_INTERVAL_LARGER_THAN_MAX));
                return false;
            }
            if (CheckUserInterval < 1)
            {
                OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_CHECK_USER_INTERVAL_LESS_THAN_ONE));
                return false;
            }
            if (PolicyUpdateInterval < 1)
            {
                OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_POLICY_UPDATE_INTERVAL_LESS_THAN_ONE));
                return false;
            }
            if (PolicyUpdateInterval > MAX_INTERVAL_MINUTES)
            {
                OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_POLICY_UPDATE_INTERVAL_LARGER_THAN_MAX));
                return false;
            }
            // A hand-set proxy with no address only goes through where the user says so.
            if (UseManualWebProxy && string.IsNullOrWhiteSpace(WebProxyAddress)
                && !OnConfirm(ConfirmPromptEventArgs.ConfirmType.Warning, Resx.GetString(() => Properties.Resources.CONFIRM_PROXY_ADDRESS_EMPTY)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The connector service reads its web proxy and intervals when it starts, so a change
        /// there needs a restart.
        /// </summary>
        public bool CheckRestart()
        {
            return IsProxyInstalled && (m_webProxyChanged || HasCloudSettingsChanged);
        }

        public Task<bool> Commit()
        {
            return Task.Run(() =>
            {
                try
                {
                    if (HasCloudSettingsChanged)
                    {
                        Settings.SetInt("SettingsUpdateInterval", SettingsUpdateInterval * 60);
                        Settings.SetInt("UserChangeCheckInterval", CheckUserInterval * 60);
                        Settings.SetBool("AutoUpdateEnabled", IsAutoUpdateEnabled);
                        if (AutoUpdateSchedule != null)
                        {
                            Settings.SetBinary("AutoUpdateSchedule", AutoUpdateSchedule);
                        }
                    }

                    if (HasRegistrySettingsChanged)
                    {
                        Settings.SetBool("AllowLogPullsToCloud", AllowLogPollsToCloud);
                        Settings.UseManualWebProxy = UseManualWebProxy;
                        Settings.WebProxyHost = WebProxyAddress ?? string.Empty;
                        Settings.WebProxyPort = WebProxyPort;
                        Settings.WebProxyUsername = WebProxyUsername ?? string.Empty;
                        Settings.WebProxyPassword = WebProxyPassword ?? string.Empty;
                        iOSSettings.EnableExistingComputerEnroll = EnableExistingComputerEnroll;
                        iOSSettings.GpUpdateInterval = PolicyUpdateInterval * 60;
                        iOSSettings.CertificateAuthority = CertificateAuthority ?? string.Empty;
                        iOSSettings.EnrollGroupMap = m_enrollmentGroups.Select(g => g.GroupSid + "|" + g.Container + "|" + g.GroupName).ToArray();
                        if (m_webProxyChanged)
                        {
                            Settings.RefreshWebProxySettings(null, null, null);
                        }
                    }

                    HasCloudSettingsChanged = false;
                    HasRegistrySettingsChanged = false;
                    m_webProxyChanged = false;
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to save the connector settings: {0}", ex);
                    OnErrorMessage(Resx.GetString(() => Properties.Resources.ERROR_PROXY_SYNC_SETTINGS));
                    return false;
                }
            });
        }

        public void AddEnrollmentGroup(IWin32Window owner)
        {
            using (var dialog = new EnrollmentGroupDialog(m_enrollmentGroups, ProxyId))
            {
                dialog.Text = Resx.GetString(() => Properties.Resources.TITLE_ADD_ENROLLMENT_GROUP);
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    m_enrollmentGroups.Add(new EnrollmentGroup { GroupName = dialog.GroupName, GroupSid = dialog.GroupSid, Container = dialog.DeviceContainer });
                }
            }
        }

        public void EditEnrollmentGroup(IWin32Window owner, EnrollmentGroup group)
        {
            if (group == null)
            {
                return;
            }

            using (var dialog = new EnrollmentGroupDialog(m_enrollmentGroups, ProxyId, group))
            {
                dialog.Text = Resx.GetString(() => Properties.Resources.TITLE_MODIFY_ENROLLMENT_GROUP);
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    group.GroupName = dialog.GroupName;
                    group.GroupSid = dialog.GroupSid;
                    group.Container = dialog.DeviceContainer;
                    HasRegistrySettingsChanged = true;
                }
            }
        }

        void SetCloud<T>(ref T field, T value, string name)
        {
            if (ChangeProperty(ref field, value, name))
            {
                HasCloudSettingsChanged = true;
            }
        }

        void SetRegistry<T>(ref T field, T value, string name)
        {
            if (ChangeProperty(ref field, value, name))
            {
                HasRegistrySettingsChanged = true;
            }
        }

        void SetWebProxy<T>(ref T field, T value, string name)
        {
            if (ChangeProperty(ref field, value, name))
            {
                m_webProxyChanged = true;
                HasRegistrySettingsChanged = true;
            }
        }
    }
}
