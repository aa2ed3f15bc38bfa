/*
 * Drives the main window's list of connected agent services. A BackgroundWorker checks the
 * identity, zone and audit connections in that order and reports each service it finds, and the
 * progress handler appends it to Items; each refresh clears the list and reruns that worker. Two
 * registry watchers only mark the data as changed, and a five-second dispatcher timer, running
 * while the window is active, reloads the list when that mark is set. Refresh requests that arrive
 * during a load or a disconnect are remembered and replayed once the load completes, and a
 * disconnect marks every listed service busy until it ends.
 */
using System;
using System.ComponentModel;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.WinAgent.ServiceConfig.Util;

#nullable enable
namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Container about registry watcher. 
    /// </summary>
    /// <remarks>
    /// When connecting and the registry watcher is disposed, it will GC error and even crash dzcli.exe.
    /// We can't find an intuitive way to show GC error, so we put all the RegistryWathcer's to this container.
    /// We will delay the disposing until dzcli.exe processing is complete.
    /// </remarks>
    internal class RegistryWatcherDisposeContainer : IDisposable
    {
        /// <summary>
        /// Holds at most one disposable at a time.
        /// </summary>
        private IDisposable? m_disposeObject;
        private bool m_disposed;
        ~RegistryWatcherDisposeContainer() => Dispose(false);

        public void Add(IDisposable disposeObj) {
            // Adding disposes the object held before, so only the most recently added one stays
            // alive until the container itself is disposed.
            CleanObject();
            m_disposeObject = disposeObj;
        }

        private void CleanObject() {
            if (m_disposeObject != null) {

                m_disposeObject.Dispose();
                m_disposeObject = null;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // Repeated Dispose calls do nothing after the first.
            if (m_disposed) {
                return;
            }

            // The held object is disposed only on the explicit Dispose path; the finalizer path
            // just marks the container as disposed.
            if (disposing) {
                CleanObject();
            }

            m_disposed = true;
        }
    }

    /// <summary>
    /// The ViewModel for MainPage
    /// </summary>
    internal class MainPage : ViewModelBase
    {

        /// <summary>
        /// Command to connect service
        /// </summary>
        public Command ConnectCommand {
            get;
            protected set;
        }

        /// <summary>
        /// Emptied at the start of each refresh and refilled one item at a time by
        /// m_loadWorker_ProgressChanged as DoWork reports services.
        /// </summary>
        private ViewModelCollection<ServiceControlBase> m_services = new ViewModelCollection<ServiceControlBase>();
        /// <summary>
        /// The service list who have been connected (Identity, Zone, Audit)
        /// </summary>
        public ViewModelCollection<ServiceControlBase> Items {
            get {
                return m_services;
            }
        }

        /// <summary>
        /// The zone registry watcher container, only AgentConfig use it to change registry
        /// </summary>
        public RegistryWatcherDisposeContainer DisposeContainer { get; set; }

        /// <summary>
        /// Clear the focus management
        /// </summary>
        public System.Action ClearFocusAction { get; set; }

        /// <summary>
        /// The main window  
        /// </summary>
        public System.Windows.Window Parent { get; set; }

        /// <summary>
        /// Change selection implicitly when executing start/stop service operation.
        /// </summary>
        private ServiceControlBase m_selectedItem;
        public ServiceControlBase SelectedItem {
            get { return m_selectedItem; }
            set {
                // Notification is raised on every set, even when the same item is assigned again.
                m_selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        #region  Busy Flag
        private bool m_loadBusy;
        public bool IsBusy {
            // True while either a load or a disconnect is running; both private setters below
            // raise IsBusy, so bindings update whenever either flag flips.
            get { return m_loadBusy || m_removeBusy; }
        }
        private bool IsLoadBusy {
            set {
                m_loadBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        private bool m_removeBusy;
        private bool IsRemoveBusy {
            set {
                m_removeBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        #endregion

        /// <summary>
        /// The auto Refresh timer (5 seconds) 
        /// </summary>
        int REFRESH_UPDATE_IN_SECOND = 5;
        /// <summary>
        /// Ticks every REFRESH_UPDATE_IN_SECOND seconds (5) but only reloads when m_dataChanged has
        /// been set; OnActivated and OnDeactivated start and stop it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer m_dispatchTimer;

        /// <summary>
        /// Use to change connected services in the background
        /// </summary>
        BackgroundWorker m_loadWorker = null;

        /// <summary>
        /// The zone registry watcher, for catch changes
        /// </summary>
        RegistryWatcher m_dzRegistryWatcher;

        /// <summary>
        /// The DA(auditing) registry watcher, for catch changes
        /// </summary>
        RegistryWatcher m_daRegistryWatcher;

        /// <summary>
        /// Using to detect the changed status, if true will cause page refresh
        /// </summary>
        bool m_dataChanged = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            DisposeContainer = new RegistryWatcherDisposeContainer();

            ConnectCommand = new Command(c => Connect());
            // The first load starts before the timer and watchers exist; each of the three setups
            // below has its own try, so a failure in one leaves the others working.
            RefreshServices();

            try {
                // Start regular updater for refresh regular
                m_dispatchTimer = new System.Windows.Threading.DispatcherTimer();
                m_dispatchTimer.Interval = TimeSpan.FromSeconds(REFRESH_UPDATE_IN_SECOND);
                m_dispatchTimer.Tick += m_dispatchTimer_Tick;
                m_dispatchTimer.Start();
            }
            catch (Exception e) {

#nullable disable
                Log.Error("Cannot start regular updater for refresh service list: {0}", e);
#nullable enable
            }

            // If the agent's key is missing, the failure is only logged and the page works without
            // change notifications for that agent; OnDispose null-checks the field.
            try {
                // Add watcher for zone registry changes
#nullable disable
                m_dzRegistryWatcher = new RegistryWatcher(Microsoft.Win32.RegistryHive.LocalMachine, Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_REG_KEY, Zalmevik.Garratia.RegistryWatcher.RegChangeNotifyFilter.Value);
#nullable enable
                m_dzRegistryWatcher.Changed += DzRegistryWatcherChanged;
                m_dzRegistryWatcher.Start();
            }
            catch (Exception e) {
                // We still need this control when DZ is not be installed, so skip exception.
#nullable disable
                Log.Error("Missing dz reg key: {0}", e);
#nullable enable
            }

            try {
                // Add watcher for auditing registry changes
#nullable disable
                m_daRegistryWatcher = new RegistryWatcher(Microsoft.Win32.RegistryHive.LocalMachine, Zalmevik.DirectAudit.Common.Logic.RegistrySchema.Agent.AGENT_REG_KEY, Zalmevik.Garratia.RegistryWatcher.RegChangeNotifyFilter.Value);
#nullable enable
                m_daRegistryWatcher.Changed += DaRegistryWatcherChanged;
                m_daRegistryWatcher.Start();
            }
            catch (Exception e) {
                // We still need this control when DA is not be installed, so skip exception.
#nullable disable
                Log.Error("Missing da reg key: {0}", e);
#nullable enable
            }
        }

        /// <summary>
        /// Watchers and the dispose container are released only when disposing is true, while the
        /// worker is cancelled and the timer stopped on both paths.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            if (disposing) {
                if (m_dzRegistryWatcher != null) {
                    m_dzRegistryWatcher.Dispose();
                    m_dzRegistryWatcher = null;
                }
                if (m_daRegistryWatcher != null) {
                    m_daRegistryWatcher.Dispose();
                    m_daRegistryWatcher = null;
                }
                if (DisposeContainer != null) {
                    DisposeContainer.Dispose();
                    DisposeContainer = null;
                }
            }

            if (m_loadWorker != null) {
                if (m_loadWorker.IsBusy) {
#nullable disable
                    Log.Verbose("Cancelling loader worker...");
#nullable enable
                    // CancelAsync only requests cancellation; DoWork checks CancellationPending
                    // between its three sections, so a section already running finishes first.
                    m_loadWorker.CancelAsync();
                }

                m_loadWorker.Dispose();
                m_loadWorker = null;
            }

            m_dispatchTimer.Stop();
        }

        #region Registry Watcher
        /// <summary>
        /// Set a flag when we detect the changes, avoid of unnecessary refresh
        /// </summary>
        private void DzRegistryWatcherChanged(object? sender, System.EventArgs? e) {
#nullable disable
            // Raises the process log level to the agent's configured level when that is higher; it
            // never lowers it.
            if (Zalmevik.DirectAuthorize.Common.AgentSettings.LoggingLevel > Log.LoggingLevel) {
                Log.LoggingLevel = Zalmevik.DirectAuthorize.Common.AgentSettings.LoggingLevel;
            }

            System.Windows.Application app = System.Windows.Application.Current;
            if (app != null) {
                // The flag is set on the application dispatcher, the same thread RefreshServices
                // clears it on; with no current Application the change is not recorded. Nothing is
                // reloaded here; the next tick or activation does that.
                app.Dispatcher.BeginInvoke(new System.Action(() => { m_dataChanged = true; }));
            }
#nullable enable
        }

        /// <summary>
        /// Set a flag when we detect the changes, avoid of unnecessary refresh
        /// </summary>
        private void DaRegistryWatcherChanged(object? sender, System.EventArgs? e) {
#nullable disable
            // Same as the zone handler, but reads the audit agent's logging level.
            if (Zalmevik.DirectAudit.Common.Logic.AgentSettings.LoggingLevel > Log.LoggingLevel) {
                Log.LoggingLevel = Zalmevik.DirectAudit.Common.Logic.AgentSettings.LoggingLevel;
            }

            System.Windows.Application app = System.Windows.Application.Current;
            if (app != null) {
                app.Dispatcher.BeginInvoke(new System.Action(() => { m_dataChanged = true; }));
            }
#nullable enable
        }
        #endregion

        /// <summary>
        /// Refresh the list
        /// </summary>
        private void RefreshServices() {

            try {

#nullable disable
                Log.Verbose("Start refresh services...");

                // While a load or a disconnect is in progress, the request is only remembered in
                // m_pendingRefresh and replayed by m_loadWorker_RunWorkerCompleted.
                if (IsBusy || (m_loadWorker != null && m_loadWorker.IsBusy)) {
                    m_pendingRefresh = true;
                    Log.Information("Skip request because it is already loading connected service.");
                    return;
                }

#nullable enable

                // Both flags are cleared before the load starts, so a registry change seen during
                // this load sets m_dataChanged again and causes another reload on a later tick.
                m_dataChanged = false;
                m_pendingRefresh = false;

#nullable disable
                // The worker is created once and reused, and handlers are attached only at
                // creation, so they never pile up across refreshes.
                if (m_loadWorker == null) {
                    m_loadWorker = new BackgroundWorker();
                    m_loadWorker.WorkerReportsProgress = true;
                    m_loadWorker.WorkerSupportsCancellation = true;
                    m_loadWorker.DoWork += m_loadWorker_DoWork;
                    m_loadWorker.ProgressChanged += m_loadWorker_ProgressChanged;
                    m_loadWorker.RunWorkerCompleted += m_loadWorker_RunWorkerCompleted;
                }
#nullable enable

                m_services.Clear();

                // Start worker thread to load data
                m_loadWorker.RunWorkerAsync();
                // Set after RunWorkerAsync returns; if starting the worker throws, the busy flag
                // is left as it was and the error is only logged.
                IsLoadBusy = true;
            }
            catch (Exception exception) {

#nullable disable
                Log.Error("Error on starting loading connected service: {0}", exception);
#nullable enable
            }
        }

        #region Load Service (NOT CHANGEABLE)
        /// <summary>
        /// Runs on a worker thread. Each of the three sections runs only if cancellation has not
        /// been requested, and it catches and logs its own failure so the others still load; found
        /// services are handed to the UI through ReportProgress.
        /// </summary>
        private void m_loadWorker_DoWork(object? sender, DoWorkEventArgs? e) {
            var worker = (BackgroundWorker)sender;

            // Check dz agent service state
            bool isDzServiceRunning;
            try {
                var service = new Zalmevik.DirectAuthorize.Common.Service("DirectAuthorize Agent");
                // Any failure while querying the service counts as not running, which later marks
                // the zone item as needing a reboot.
                isDzServiceRunning = !service.IsStopped;
            }
            catch (Exception exception) {

#nullable disable
                isDzServiceRunning = false;
                Log.Error("Failed to check dzagent service: {0}", exception);
#nullable enable
            }

            // One forest provider is shared by the zone and audit sections and disposed when
            // DoWork returns.
            using var forestProvider = new ADForestProvider();
            ServiceControlBase? identityService = null;

            // main page load
            if (worker.CancellationPending == false) {
                try {
                    if (IdentityService.IsConnected()) {
                        bool isZone = ZoneService.IsConnected();
                        string tenantUrlString = Zalmevik.DirectAuthorize.Common.AgentSettings.ConfiguredTenantUrl;
#nullable disable
                        var fqdnString = AgentServiceHelper.GetHostNameFromTenant(tenantUrlString);
                        string tenantUrl = tenantUrlString;
                        bool isRadiusMfa = Zalmevik.DirectAuthorize.Common.AgentSettings.MfaSource == MfaSource.MfaSourceRadius;
#nullable enable
                        string? identityServicePath = null;
                        // Example: with a zone, Path is the host name taken from the tenant URL;
                        // without a zone and with an empty ZonelessTenantId, it is also that host
                        // name; otherwise it is the zoneless tenant id.
                        if (isZone) {
                            identityServicePath = fqdnString;
                        }
                        else {
                            identityServicePath = String.IsNullOrEmpty(Zalmevik.DirectAuthorize.Common.AgentSettings.ZonelessTenantId) ? fqdnString : Zalmevik.DirectAuthorize.Common.AgentSettings.ZonelessTenantId;
                        }

                        // Id keeps the full configured tenant URL, while Path holds the derived
                        // value; the two disconnect callbacks let the item switch the page's busy
                        // state.
                        identityService = new IdentityService() {
                            Path = identityServicePath,
                            Id = tenantUrl,
                            IsZoneControlled = isZone ,
                            IsRadiusMfa = isRadiusMfa,
                            StartServiceDisconnect = StartServiceDisconnect,
                            EndServiceDisconnect = EndServiceDisconnect
                        };

                        // The progress value 0 is not used; the service object travels in
                        // UserState.
                        worker.ReportProgress(0, identityService);
                        Log.Verbose("The Identity Services platform is enabled");
                    }
                }
                catch (Exception exception) {

#nullable disable
                    Log.Error("Failed to load connected the Identity Services platform: {0}", exception);
#nullable enable
                }
            }

            // Zone load
            if (worker.CancellationPending == false) {
                try {
                    if (ZoneService.IsConnected()) {
                        var path = string.Empty;
                        bool isGetZoneFailed = false;
                        bool isGetScpFailed = false;

                        var forest = forestProvider.Forest;
                        if (forest != null) {
                            path = AgentServiceHelper.GetZoneCanonicalName(forest, Zalmevik.DirectAuthorize.Common.AgentSettings.Zone);
                            if (!string.IsNullOrEmpty(path)) {
                                isGetScpFailed = !this.CheckComputerScpExist(forest);
                            }
                        }
                        // Reached when the forest is unavailable or the canonical name did not
                        // resolve: the stored ZoneCanonicalName is shown and both failure flags
                        // are set. The SCP check above runs only when the name did resolve.
                        if (string.IsNullOrEmpty(path))
                        {
                            path = Zalmevik.DirectAuthorize.Common.AgentSettings.ZoneCanonicalName;
                            isGetZoneFailed = isGetScpFailed = true;
                        }

#nullable disable
                        var id = Zalmevik.DirectAuthorize.Common.AgentSettings.Zone;
#nullable enable
                        // IsRebootRequired is true when the agent service is not running or a
                        // restart is pending for the zone.
                        var zoneService = new ZoneService() {
                            Path = path,
                            Id = id,
                            IsRebootRequired = !isDzServiceRunning || PendingRestart.IsRequiredRebootForZone(),
                            IsGetZoneFailed = isGetZoneFailed,
                            IsGetScpFailed = isGetScpFailed,
                            StartServiceDisconnect = StartServiceDisconnect,
                            EndServiceDisconnect = EndServiceDisconnect
                        };
                        // The identity item has already been reported, but it is the same object
                        // that sits in the list, so setting DependTo here still reaches it;
                        // DependTo stays unset when identity is not connected.
                        if (identityService != null) identityService.DependTo = zoneService;

                        worker.ReportProgress(0, zoneService);
                        Log.Verbose("Privilege Elevation Service is enabled");
                    }
                }
                catch (Exception exception) {

#nullable disable
                    Log.Error("Failed to load connected zone service: {0}", exception);
#nullable enable
                }
            }

            // DirectAudit load
            if (worker.CancellationPending == false) {
                try {
                    if (AuditService.IsConnected()) {
                        string path = string.Empty, id = string.Empty;

                        var forest = forestProvider.Forest;
                        // With a forest, the configured installation is looked up and shown as its
                        // container location and name joined by "/"; if the lookup throws or
                        // returns null, path and id stay empty. Without a forest, the stored
                        // settings are used instead.
                        if (forest != null) {
#nullable disable
                            var guid = Zalmevik.DirectAudit.Common.Logic.AgentSettings.InstallationId;
                            var tenant = Zalmevik.DirectAudit.Common.Logic.AgentSettings.SecuredInstallation;
#nullable enable

                            try {
#nullable disable
                                Installation installation = Installation.GetConfiguredInstallation(guid, tenant);
#nullable enable
                                if (installation != null) {
                                    path = string.Format("{0}/{1}", installation.ContainerLocation, installation.Name);
                                    id = installation.Id.ToString();
                                }
                            }
                            catch (Exception exception) {

#nullable disable
                                Log.Warning("Failed to load the DA Installation. Error: {0}", exception.Message);
#nullable enable
                            }
                        } else {
                            path = Zalmevik.DirectAudit.Common.Logic.AgentSettings.CurrentInstallation;
                            id = Zalmevik.DirectAudit.Common.Logic.AgentSettings.InstallationId.ToString();
                        }

                        worker.ReportProgress(0,
                            new AuditService() {
                                Path = path,
                                Id = id,
                                StartServiceDisconnect = StartServiceDisconnect,
                                EndServiceDisconnect = EndServiceDisconnect
                            });

                        Log.Verbose("Auditing and Monitoring Service is enabled");
                    }
                }
                catch (Exception exception) {

#nullable disable
                    Log.Error("Failed to load connected audit service: {0}", exception);
#nullable enable
                }
            }

            // Passes cancellation on to RunWorkerCompleted, where e.Cancelled is only logged.
            e.Cancel = worker.CancellationPending;
        }

        private void m_loadWorker_ProgressChanged(object? sender, ProgressChangedEventArgs? e) {
#nullable disable
            // Raised on the thread that started the worker. New items copy m_inDisable, so a
            // service reported while a disconnect is running is disabled like the rest.
            ServiceControlBase service = (ServiceControlBase)e.UserState;
            service.IsBusy = m_inDisable;
            m_services.Add(service);
#nullable enable
        }

        private void m_loadWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs? e) {
            try {
#nullable disable
                // On error, the focus action and the pending replay are skipped, and
                // m_pendingRefresh stays set until a later RefreshServices gets past the busy
                // check.
                if (e.Error != null) {
                    Zalmevik.Garratia.Windows.MessageBox.ShowError("Failed to load connected services", e.Error);
                } else {
                    ClearFocusAction();

                    // If refesh is pending, trigger it after completion
                    if (m_pendingRefresh) {
                        System.Windows.Application app = System.Windows.Application.Current;
                        if (app != null) {
                            // BeginInvoke queues the refresh, so it runs after the finally below
                            // has cleared IsLoadBusy; a direct call here would still see IsBusy
                            // true and only set the pending flag again.
                            app.Dispatcher.BeginInvoke(new System.Action(RefreshServices));
                        }
                    }
                }

                if (e.Cancelled) {
                    Log.Verbose("Connected service loader worker cancelled.");
                }
#nullable enable
            }
            finally {
                // Cleared on every outcome, including errors and cancellation.
                IsLoadBusy = false;
            }
        }

        /// <summary>
        /// Opens the service page as a modal dialog owned by the main window; the list is reloaded
        /// only when the dialog returns true.
        /// </summary>
        private void Connect() {
#nullable disable
            Zalmevik.WinAgent.ServiceConfig.View.ServicePage viewServicePage = new Zalmevik.WinAgent.ServiceConfig.View.ServicePage();
#nullable enable
            viewServicePage.Owner = Parent;
            bool? ret = null;
            using (var focus = new CurrentActiveWindow(viewServicePage)) {
                ret = viewServicePage.ShowDialog();
            }
            if (ret.HasValue && ret.Value) { // Was connected
                RefreshServices();
            }
        }

        /// <summary>
        /// Called by a service item when its disconnect starts: it raises IsBusy and disables every
        /// listed item.
        /// </summary>
        void StartServiceDisconnect() {
            IsRemoveBusy = true;
            m_inDisable = true;

            // Disable the connect operations while removing, avoid of conflict operation cause file in using error.
#nullable disable
            foreach (ServiceControlBase service in m_services) {
                service.IsBusy = m_inDisable;
            }
#nullable enable
        }

        /// <summary>
        /// Clears both busy markers and re-enables the items before reloading; if a load is still
        /// running, the reload is deferred through m_pendingRefresh.
        /// </summary>
        private void EndServiceDisconnect() {
            IsRemoveBusy = false;
            m_inDisable = false;
#nullable disable
            foreach (ServiceControlBase service in m_services) {
                service.IsBusy = m_inDisable;
            }
#nullable enable

            // Do not remove, it will cause stackoverflow
            RefreshServices();
        }
        #endregion


        #region System Event Handler
        /// <summary>
        /// In close event we stop all operation and cleanup resources.
        /// </summary>
        public void OnClosing(object sender, System.ComponentModel.CancelEventArgs? e) {

            // Disposal runs first, so the timer, watchers and worker are stopped before any
            // restart prompt appears.
            OnDispose(true);

            // Return back to service page and check status is pass
            // If not ask
            if (ZoneService.IsConnected() || IdentityService.IsConnected()) {
                Zalmevik.DirectAuthorize.Common.Service service = new Zalmevik.DirectAuthorize.Common.Service("DirectAuthorize Agent");
                if (service.Exists && service.IsStopped) {
                    Util.Util.RestartWithPrompt(ServiceConfig.Properties.Resources.QUESTION_RESTART_PENDING_SERVICE);
                }
            }
        }

        public void OnActivated(object sender, System.EventArgs? e) {
            Log.Verbose("Main page activated.");
            // The timer runs only while the window is active; activation also reloads at once if a
            // change was flagged while the window was inactive.
            m_dispatchTimer.Start();
            if (m_dataChanged)
                RefreshServices();
        }

        public void OnDeactivated(object sender, System.EventArgs? e) {
            Log.Verbose("Main page deactivated.");
            m_dispatchTimer.Stop();
        }

        private void m_dispatchTimer_Tick(object? sender, System.EventArgs? e) {
            Log.Verbose("Main page is refresh.");
            // Does nothing unless a registry change has been flagged since the last load started.
            if (m_dataChanged)
                RefreshServices();
        }

        /// <summary>
        /// Returns true only when the ComputerScp setting has a value and the forest resolves an
        /// object for its GUID; a null setting, a missing object or any exception gives false, and
        /// the exception is logged at verbose level.
        /// </summary>
        private bool CheckComputerScpExist(Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADForest forest)
        {
            bool retVal = false;
            Zalmevik.Garratia.DirectoryServices.AdGuid? scpId = null;

            try
            {
                scpId = Zalmevik.DirectAuthorize.Common.AgentSettings.ComputerScp;
                if (scpId != null)
                {
                    using (Zalmevik.Garratia.DirectoryServices.DirectoryObject? computer = forest.GetDirectoryObject(scpId.Guid))
                    {
                        retVal = (computer != null);
                    }
                }
            }
            catch (Exception e)
            {               
                Log.Verbose("Failed to get computer SCP, ID: {0}. Reason: {1}", scpId == null ? "null" : scpId.ToString(), e);
            }

            return retVal;
        }

        
        #endregion

        /// <summary>
        /// Indicator for whether a refresh was requested while loading or removing was in progress.
        /// </summary>
        private bool m_pendingRefresh = false;

        /// <summary>
        /// Indicator for whether a service disconnect is in progress
        /// </summary>
        private bool m_inDisable = false;
    }
}
