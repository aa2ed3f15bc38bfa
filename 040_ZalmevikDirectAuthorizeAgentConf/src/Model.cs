/*
 * Presents the agent's configuration and status to a Windows Forms configuration UI as bindable
 * properties, and keeps them current as the agent's machine registry key changes. The constructor
 * starts a registry watcher on the agent key. Each change notification is posted to the UI thread,
 * which calls RetrieveData; that in turn runs OnRetrieveData under a UI lock so overlapping loads
 * are dropped. OnRetrieveData resolves the configured zone from Active Directory or a cached
 * value, reads the agent state and local account management settings, and assigns them through
 * ChangeProperty. ChangeProperty raises PropertyChanged only for values that actually differ.
 */
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia.Core;
using Microsoft.Win32;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Mfa;
using AgentConfigApp = Zalmevik.DirectAuthorize.Agent.Config.Properties.Resources;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    class Model : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Watches the agent registry key for value changes; set to null once Dispose(true) has
        /// unsubscribed and disposed it.
        /// </summary>
        private RegistryWatcher m_registryWatcher;
        /// <summary>
        /// Guards RetrieveData so only one load runs at a time; a load requested while it is held
        /// is dropped, not queued.
        /// </summary>
        private readonly UILock m_uiLock = new UILock();
        /// <summary>
        /// Captures the thread that constructs the model, so the model must be created on the UI
        /// thread for posted refreshes to run there.
        /// </summary>
        private WindowsFormsSynchronizationContext m_context;
        /// <summary>
        /// Configured zone, resolved from Active Directory or the cached setting; null or empty
        /// means the machine is treated as not joined.
        /// </summary>
        private string m_zoneCanonicalName;
        /// <summary>
        /// Zone the agent reports as current, which can differ from the configured zone above.
        /// </summary>
        private string m_currentZoneCanonicalName;
        private string m_currentStatus;

        /// <summary>
        /// EnableLocalAccountMgmt config has enabled or not
        /// </summary>
        private bool m_isLocalAccountManagementEnabled;

        /// <summary>
        /// Current Agent state
        /// </summary>
        private AgentState m_currentState;

        /// <summary>
        /// Current agent state description
        /// </summary>
        private string m_currentStateDescription;

        /// <summary>
        /// Agent log model.
        /// </summary>
        public ViewLogModel LogModel { get; private set; }

        /// <summary>
        /// Agent binary version
        /// </summary>
        public string AgentVersion { get; private set; }

        /// <summary>
        /// Agent suite version
        /// </summary>
        public string AgentSuiteVersion { get; private set; }

        #region Constructor / destructor
        /// <summary>
        /// Constructor
        /// </summary>
        public Model()
        {
            // get the Agent binary verison
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            AgentVersion = SafeFormat.Format("{0}.{1}.{2}-{3}", version.Major, version.Minor, version.Build, version.Revision);
            AgentSuiteVersion = string.Format("{0} (Version: {1})", AgentConfigApp.__SUITE_NAME_ABOUT, AgentVersion);

            LogModel = new ViewLogModel();
            // Read once here; later registry changes do not update CanJoin, because this field is
            // readonly and never reloaded.
            m_canChangeZone = AgentSettings.AllowModify;
            this.m_context = new WindowsFormsSynchronizationContext();
            // The watcher is started before the first load, so a change made during that load
            // still posts a later refresh.
            this.m_registryWatcher = new RegistryWatcher(RegistryHive.LocalMachine, RegistrySchema.Agent.AGENT_REG_KEY, RegistryWatcher.RegChangeNotifyFilter.Value);
            this.m_registryWatcher.Changed += RegistryWatcherChanged;
            this.m_registryWatcher.Start();
            this.RetrieveData();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Model()
        {
            // A finalizer run only marks the object disposed; the watcher and log model are
            // released only by an explicit Dispose call.
            this.Dispose(false);
        }

        /// <summary>
        /// Retrieves all necessary data to fill this model.
        /// </summary>
        protected void RetrieveData()
        {
            if (this.m_uiLock.IsAcquired)
            {
                // Skip while the UI lock is already held.
                return;
            }

            using (m_uiLock.Acquire())
            {
                try
                {
                    // Any exception from the load is caught below, logged and reported in an error
                    // box, so a failed refresh leaves the previous property values in place.
                    this.OnRetrieveData();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load the agent settings: {0}", e);
                    Cfw.Windows.MessageBox.ShowError(AgentConfigApp.ERROR_LOAD_AGENT_SETTINGS_FAILED);
                }
            }
        }

        /// <summary>
        /// Raised when data must be retrieved.
        /// </summary>
        protected virtual void OnRetrieveData()
        {
            string currentZoneCanonicalName = null;
            // Active Directory is queried only when no stub file path is set; otherwise the cached
            // name is the only source.
            if (string.IsNullOrEmpty(AgentSettings.XmlRoleStubFilePath))
            {
                // Try getting the current zone canonical name by connecting to the AD, if the PC is joined to AD.
                try
                {
                    using (var computerDomain = Cfw.DirectoryServices.ActiveDirectory.ADForest.CreateInstance(Cfw.SystemInfo.GetDomainName()))
                    {
                        computerDomain.Connect();
                        currentZoneCanonicalName = AgentServiceHelper.GetZoneCanonicalName(computerDomain, AgentSettings.Zone);
                    }
                }
                catch (Exception)
                {
                    // Lookup failures are swallowed on purpose; the code falls through to the
                    // cached value below.
                    Log.Verbose("Cannot get the zone canonical name. Try to use cache value.");
                }
            }

            if (string.IsNullOrEmpty(currentZoneCanonicalName))
            {
                // Use the cached zone canonical name when the directory could not be queried.
                if (AgentSettings.ComputerScp != null && !String.IsNullOrEmpty(AgentSettings.ZoneCanonicalName))
                {
                    currentZoneCanonicalName = AgentSettings.ZoneCanonicalName;
                }
            }

            string currentZoneCanonicalNameLocal = AgentSettings.CurrentZoneCanonicalName;
            var service = new Service("DirectAuthorize Agent");
            // A stopped service overrides the stored state, so a stale stored value such as
            // Connected is not shown while the service is down.
            this.CurrentState = (service.IsStopped) ? AgentState.Stopped : AgentSettings.CurrentState;
            string currentStateDescriptionLocal = AgentSettings.CurrentStateDescription;

            Log.Verbose("Configured zone: {0}", currentZoneCanonicalName);
            Log.Verbose("Current zone: {0}", currentZoneCanonicalNameLocal);
            Log.Verbose("Current status: {0}", this.CurrentState);
            Log.Verbose("Current state description: {0}", currentStateDescriptionLocal);

            // Assigning this raises five notifications, including IsJoined, IsUnjoined,
            // ChangeZoneText and ShowMfaDetails, because those are derived from it.
            this.ZoneCanonicalName = currentZoneCanonicalName;
            // An empty reported zone is shown as the localized "none" text rather than as a blank.
            this.CurrentZoneCanonicalName = !string.IsNullOrEmpty(currentZoneCanonicalNameLocal) ? currentZoneCanonicalNameLocal : AgentConfigApp.STATUS_NONE;
            this.CurrentStatus = GetAgentStateDescription(this.CurrentState);
            this.CurrentStateDescription = currentStateDescriptionLocal;
            // Local account values are reloaded on every registry-triggered refresh, not only
            // after the configuration dialog closes.
            this.RefreshLocalAccountMgmtSettings();
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this object.
        /// </summary>
        /// <param name="disposing">
        /// Whether disposing unused objects.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops once this flag is set.
            if (this.m_disposed) return;
            if (disposing)
            {
                if (this.m_registryWatcher != null)
                {
                    // Unsubscribing before disposal keeps a late Changed event from posting a
                    // refresh to a disposed model.
                    this.m_registryWatcher.Changed -= this.RegistryWatcherChanged;
                    this.m_registryWatcher.Dispose();
                    this.m_registryWatcher = null;
                }
                LogModel.Dispose();
            }
            this.m_disposed = true;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Called when registry has changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void RegistryWatcherChanged(object sender, EventArgs e)
        {
            SendOrPostCallback method = delegate
            {
                this.RetrieveData();
            };
            // Post is asynchronous, so the watcher's thread does not wait for the load;
            // RetrieveData runs later on the thread that created the context.
            this.m_context.Post(method, null);
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised when a property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Updates the given value.
        /// </summary>
        /// <typeparam name="T">Field type.</typeparam>
        /// <param name="field">Current value, to be changed to the given value.</param>
        /// <param name="value">New value.</param>
        /// <param name="propertyNames">Changed property names.</param>
        protected void ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
        {
            // Equal values return early, so assigning an unchanged value raises no events and does
            // not trigger rebinding.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            if (PropertyChanged == null) return;
            // One assignment can notify several names, letting computed properties that depend on
            // this field refresh together.
            foreach (string propertyName in propertyNames)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Data
        private bool m_disposed;
        private readonly bool m_canChangeZone;
        #endregion

        public string CurrentZoneCanonicalName
        {
            get { return this.m_currentZoneCanonicalName; }
            set { this.ChangeProperty(ref this.m_currentZoneCanonicalName, value, "CurrentZoneCanonicalName"); }
        }

        public string CurrentStatus
        {
            get { return this.m_currentStatus; }
            set { this.ChangeProperty(ref this.m_currentStatus, value, "CurrentStatus"); }
        }

        public AgentState CurrentState
        {
            get { return this.m_currentState; }
            set { this.ChangeProperty(ref this.m_currentState, value, "CurrentState"); }
        }

        public string CurrentStateDescription
        {
            get { return this.m_currentStateDescription; }
            set { this.ChangeProperty(ref this.m_currentStateDescription, value, "CurrentStateDescription"); }
        }

        public string CurrentZoneInfo
        {
            get {
                // Shows the zone with the state description in brackets, e.g. "zone/a [Joined]";
                // an empty description leaves "zone/a " with a trailing space. No notification is
                // raised under this name, so binders must re-read it when its inputs change.
                return $"{this.CurrentZoneCanonicalName} {(string.IsNullOrEmpty(this.CurrentStateDescription) ? null : $"[{this.CurrentStateDescription}]")}";
            }
        }

        private static string GetAgentStateDescription(AgentState state)
        {
            switch (state)
            {
                case AgentState.Unknown:
                    return AgentConfigApp.STATUS_AGENT_UNKNOWN;
                case AgentState.Initializing:
                    return AgentConfigApp.STATUS_AGENT_INITIALIZING;
                case AgentState.Connected:
                    return AgentConfigApp.STATUS_AGENT_CONNECTED;
                case AgentState.Stopping:
                    return AgentConfigApp.STATUS_AGENT_STOPPING;
                case AgentState.Stopped:
                    return AgentConfigApp.STATUS_AGENT_STOPPED;
                case AgentState.NotJoinZone:
                    return AgentConfigApp.STATUS_AGENT_NOT_JOINED_ZONE;
                case AgentState.NotConnected:
                    return AgentConfigApp.STATUS_AGENT_NOT_CONNECTED;
                case AgentState.Rescue:
                    return AgentConfigApp.STATUS_AGENT_RESCUE;
                default:
                    // Unmapped states fall back to the enum member name rather than a localized
                    // string.
                    return state.ToString();
            }
        }

        /// <summary>
        /// Checks if local account management can be configured locally.
        /// </summary>
        public bool CanConfigure
        {
            get 
            {
                // Local configuration is allowed by default when no policy value decides
                // otherwise.
                bool canConfigure = true;

                bool regValExists =  RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE, true);

                // If the enable value exists, use its policy value.
                if (regValExists)
                {
                    // An existing enable value that reads false makes the result false at once,
                    // and the three values below are not checked.
                    canConfigure = RegistryReader.GetPolicyMachineBool(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE,RegistrySchema.Agent.ENABLE_LOCAL_ACCOUNT_MANAGE_DEFAULT);
                }
                
                if (canConfigure)
                {
                      // All three must exist to block configuration; if any one is missing, the
                      // result stays true. Example: the enable value is absent and only the sync
                      // interval exists, so the result is true.
                      regValExists =    (RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ENFORCE_LOCAL_ACCOUNT_MANAGE, true) &&
                                  RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LOCAL_ACCOUNT_NOTIFICATION_CLI, true) &&
                                  RegistryReader.MachineValueExists(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.LOCAL_ACCOUNT_SYNC_INTERVAL, true));
                    // If all these values exist, they cannot be configured locally.
                    canConfigure = !regValExists;
                }

                return canConfigure;
            }
        }

        #region Local Account Mgmt

        /// <summary>
        /// Computed on every read by negating the pipe check with the configured timeout; no change
        /// notification is raised for it.
        /// </summary>
        public bool IsAgentRunning => !WindowsApi.NamedPipeDoesNotExist("DirectAuthorizeUser", AgentSettings.ConnectAgentTimeout);

        public bool CanJoin => m_canChangeZone;

        public string ZoneCanonicalName
        {
            get { return this.m_zoneCanonicalName; }
            // The extra names are raised because the joined flags, button text and MFA detail
            // visibility all depend on this value.
            set { this.ChangeProperty(ref this.m_zoneCanonicalName, value, "ZoneCanonicalName", "IsJoined", "IsUnjoined", "ChangeZoneText", "ShowMfaDetails"); }
        }

        public bool IsJoined => !string.IsNullOrEmpty(ZoneCanonicalName);

        public bool IsUnjoined => string.IsNullOrEmpty(ZoneCanonicalName);

        /// <summary>
        /// The button reads "join" when no zone is configured and "change" otherwise.
        /// </summary>
        public string ChangeZoneText => string.IsNullOrEmpty(ZoneCanonicalName) ? AgentConfigApp.BUTTON_JOIN_ZONE : AgentConfigApp.BUTTON_CHANGE_ZONE;

        public void ChangeZone(IntPtr formHandle)
        {
            // The dialog's outcome is not used here; the zone shown is updated only when
            // RetrieveData runs again, for example after the registry watcher fires.
            ChangeZoneDialog.ShowDialog(formHandle, ZoneCanonicalName, AgentVersion);
        }

        private const string AutoDiscovery = "<Auto-Discovery>";
        #endregion

        #region Local Account Mgmt Config
        public string EnableLocalAccountManagement
        {
            get { return this.m_enableLocalAccountManagement; }
            set { this.ChangeProperty(ref this.m_enableLocalAccountManagement, value, "EnableLocalAccountManagement"); }
        }

        public string EnforceLocalAccountManagement
        {
            get { return this.m_enforceLocalAccountManagement; }
            set { this.ChangeProperty(ref this.m_enforceLocalAccountManagement, value, "EnforceLocalAccountManagement"); }
        }

        public string NotificationCommand
        {
            get { return this.m_notificationCommand; }
            set { this.ChangeProperty(ref this.m_notificationCommand, value, "NotificationCommand"); }
        }

        public string SyncInterval
        {
            get { return this.m_syncInterval; }
            set { this.ChangeProperty(ref this.m_syncInterval, value, "SyncInterval"); }
        }

        private string m_enableLocalAccountManagement;
        private string m_enforceLocalAccountManagement;
        private string  m_notificationCommand;
        private string m_syncInterval;

        /// <summary>
        /// Refreshes the local account management settings.
        /// </summary>
        private void RefreshLocalAccountMgmtSettings()
        {
            // Cached in a field so the three values below are computed from one read of the enable
            // flag.
            m_isLocalAccountManagementEnabled = AgentSettings.EnableLocalAccountManage;
            EnableLocalAccountManagement = m_isLocalAccountManagementEnabled
                ? AgentConfigApp.YES
                : AgentConfigApp.NO;

            // When management is disabled, the enforce, notification and interval values are all
            // cleared to empty strings rather than shown as "No".
            EnforceLocalAccountManagement = m_isLocalAccountManagementEnabled
                ? AgentSettings.EnforceLocalAccountManage
                    ? AgentConfigApp.YES
                    : AgentConfigApp.NO
                : string.Empty;

            NotificationCommand = m_isLocalAccountManagementEnabled
                ? AgentSettings.LocalAccountNotificationCli
                : string.Empty;

            SyncInterval = m_isLocalAccountManagementEnabled
                    ? string.Format(AgentConfigApp.SYNC_INTERVAL, AgentSettings.LocalAccountSyncInterval.TotalMinutes)
                : string.Empty;
        }

        public void ConfigureLocalAccountMgmt()
        {
            using (var settingsDialog = new ConfigureLocalAccountMgmtDialog())
            {
                // Only OK triggers a refresh; cancelling leaves the displayed values untouched.
                // The dialog is disposed by the using block either way.
                if (settingsDialog.ShowDialog() == DialogResult.OK)
                {
                    RefreshLocalAccountMgmtSettings();
                }
            }

        }
        #endregion
    }
}
