namespace Zalmevik.WinAgent.Config
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;

    using Zalmevik.Garratia;
    using Zalmevik.Garratia.DirectoryServices;
    using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
    using Zalmevik.DirectAudit.Common.Controls;
    using Zalmevik.DirectAudit.Common.Logic.Api.AD;
    using Zalmevik.WinAgent.Config.Properties;
    using AuthorizeSettings = Zalmevik.DirectAuthorize.Common.AgentSettings;
    using AuditSettings = Zalmevik.DirectAudit.Common.Logic.AgentSettings;
    using AuthorizeService = Zalmevik.DirectAuthorize.Common.Service;
    using AuditService = Zalmevik.DirectAudit.Common.Logic.Service;
    using ChangeZone = Zalmevik.DirectAuthorize.Common.ChangeZone;
    using ChangeZoneResult = Zalmevik.DirectAuthorize.Common.ChangeZoneResult;
    using ICancellationToken = Zalmevik.DirectAuthorize.Common.ICancellationToken;
    using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

    /// <summary>
    /// What the agent configuration wizard decides and does: which agents are installed, the
    /// DirectAudit installation to report to, the zone to join (or, without a zone, zoneless
    /// multi-factor authentication and its cloud instance), and the work of applying all of it on
    /// a background worker while the progress page shows each step.
    /// </summary>
    internal class ConfigModel : INotifyPropertyChanged
    {
        private const string DirectAuthorizeServiceName = "DirectAuthorize Agent";

        private InstallationList m_installationList;
        private ZoneLoader m_zoneLoader;
        private BackgroundWorker m_worker;
        private Guid m_installationId = Guid.Empty;
        private ZoneInfo? m_zone;

        private bool m_isDirectAuditInstalled;
        private bool m_isDirectAuthorizeInstalled;
        private bool m_hasInitializationError;
        private bool m_hasInstallationError;
        private bool m_hasZoneError;
        private bool m_isNoZoneFound;
        private bool m_isSkipJoinZone;
        private bool m_hasCompleted;
        private bool m_hasError;
        private bool m_hasWizardDone;
        private int m_progressValue;
        private string m_progressStatus = string.Empty;
        private string m_finishTitle = string.Empty;
        private string m_finishDescription = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private void ChangeProperty<T>(ref T field, T value, params string[] names)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            foreach (var name in names)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region Installed agents

        public bool IsDirectAuditInstalled
        {
            get { return m_isDirectAuditInstalled; }
            private set { ChangeProperty(ref m_isDirectAuditInstalled, value, "IsDirectAuditInstalled"); }
        }

        public bool IsDirectAuthorizeInstalled
        {
            get { return m_isDirectAuthorizeInstalled; }
            private set { ChangeProperty(ref m_isDirectAuthorizeInstalled, value, "IsDirectAuthorizeInstalled"); }
        }

        public bool HasInitializationError
        {
            get { return m_hasInitializationError; }
            private set { ChangeProperty(ref m_hasInitializationError, value, "HasInitializationError"); }
        }

        /// <summary>
        /// Finds the installed agents. Without either agent, or off a domain, the wizard goes
        /// straight to the final page, which shows why.
        /// </summary>
        public void Initialize()
        {
            IsDirectAuditInstalled = new AuditService(AuditSettings.ServiceName).Status != Zalmevik.DirectAudit.Common.Logic.ServiceStatus.NotInstalled;
            IsDirectAuthorizeInstalled = new AuthorizeService(DirectAuthorizeServiceName).Exists;
            Log.Verbose("DirectAudit agent installed: {0}, DirectAuthorize agent installed: {1}", IsDirectAuditInstalled, IsDirectAuthorizeInstalled);

            if (!IsDirectAuditInstalled && !IsDirectAuthorizeInstalled)
            {
                Fail(Resources.ERROR_NOT_INSTALLED);
            }
            else if (!ADForest.IsJoined())
            {
                Fail(Resources.ERROR_NOT_IN_DOMAIN);
            }
        }

        private void Fail(string description)
        {
            Log.Error("Agent configuration cannot go on: {0}", description);
            HasInitializationError = true;
            HasInstallationError = true;
            HasZoneError = true;
            FinishTitle = Resources.TITLE_FAIL;
            FinishDescription = description;
            HasError = true;
        }

        #endregion

        #region DirectAudit installation

        public bool HasInstallationError
        {
            get { return m_hasInstallationError; }
            private set { ChangeProperty(ref m_hasInstallationError, value, "HasInstallationError"); }
        }

        public bool IsInstallationPageValid
        {
            get { return m_installationList != null && m_installationList.SelectedInstall != null; }
        }

        /// <summary>
        /// Loads the DirectAudit installations of the forest into the page's list, selecting the
        /// one the agent uses now.
        /// </summary>
        public void InitInstallationPage(InstallationList list)
        {
            if (m_installationList == null)
            {
                m_installationList = list;
                list.ItemSelectionChanged += (sender, e) => PropertyChanged(this, new PropertyChangedEventArgs("IsInstallationPageValid"));
                list.LoadCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        Log.Error("Failed to load the DirectAudit installations: {0}", e.Error);
                        MessageBox.ShowError(SafeFormat.Format(Resources.ERROR_INSTALLATION_LOAD_FAILED, e.Error.Message));
                        HasInstallationError = true;
                    }
                    PropertyChanged(this, new PropertyChangedEventArgs("IsInstallationPageValid"));
                };
            }

            try
            {
                var provider = new Provider();
                provider.Connect(SystemInfo.GetDomainName());
                list.LoadInstallations(provider, AuditSettings.InstallationId);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to connect to the forest for DirectAudit installations: {0}", ex);
                MessageBox.ShowError(SafeFormat.Format(Resources.ERROR_INSTALLATION_LOAD_FAILED, ex.Message));
                HasInstallationError = true;
            }
        }

        public bool ValidateInstallationPage()
        {
            var install = m_installationList == null ? null : m_installationList.SelectedInstall;
            if (install == null)
            {
                MessageBox.ShowError(Resources.ERROR_NO_INSTALLATION);
                return false;
            }
            m_installationId = install.Value.InstallId;
            return true;
        }

        #endregion

        #region Zone

        public bool HasZoneError
        {
            get { return m_hasZoneError; }
            private set { ChangeProperty(ref m_hasZoneError, value, "HasZoneError", "IsZonePageValid"); }
        }

        public bool IsNoZoneFound
        {
            get { return m_isNoZoneFound; }
            private set { ChangeProperty(ref m_isNoZoneFound, value, "IsNoZoneFound", "IsZonePageValid"); }
        }

        public bool IsSkipJoinZone
        {
            get { return m_isSkipJoinZone; }
            set { ChangeProperty(ref m_isSkipJoinZone, value, "IsSkipJoinZone", "IsZonePageValid"); }
        }

        public bool IsZonePageValid
        {
            get
            {
                return IsSkipJoinZone || IsNoZoneFound || HasZoneError
                    || (m_zoneLoader != null && !m_zoneLoader.IsLoading && m_zoneLoader.IsZoneSelected);
            }
        }

        /// <summary>
        /// Starts loading the forest's hierarchical zones into the page's list; with none at all
        /// the zone page is skipped.
        /// </summary>
        public void InitZonePage(ZoneLoader loader)
        {
            try
            {
                if (!ZoneLoader.HasHierarchicalZone())
                {
                    Log.Verbose("No hierarchical zone found in the forest.");
                    IsNoZoneFound = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to look for zones: {0}", ex);
                MessageBox.ShowError(SafeFormat.Format(Resources.ERROR_ZONE_LOAD_FAILED, ex.Message));
                HasZoneError = true;
                return;
            }

            if (m_zoneLoader == null)
            {
                m_zoneLoader = loader;
                loader.PropertyChanged += (sender, e) => PropertyChanged(this, new PropertyChangedEventArgs("IsZonePageValid"));
                loader.LoadCompleted += (sender, e) =>
                {
                    if (e.Error != null)
                    {
                        Log.Error("Failed to load the zones: {0}", e.Error);
                        MessageBox.ShowError(SafeFormat.Format(Resources.ERROR_ZONE_LOAD_FAILED, e.Error.Message));
                        HasZoneError = true;
                    }
                };
            }
            loader.LoadZones();
        }

        public bool ValidateZonePage()
        {
            var zone = m_zoneLoader == null ? null : m_zoneLoader.SelectedZone;
            if (zone == null)
            {
                MessageBox.ShowError(Resources.ERROR_NO_ZONE);
                return false;
            }
            if (!ZoneLoader.IsValidHierarchicalZone(zone.Value.Guid))
            {
                MessageBox.ShowError(SafeFormat.Format(Resources.ERROR_ZONE_NOT_VALID, zone.Value.ZoneName));
                return false;
            }
            m_zone = zone;
            if (zone.Value.CloudTenant != null)
            {
                CloudTenant = zone.Value.CloudTenant;
            }
            return true;
        }

        public void StopLoadingZone()
        {
            if (m_zoneLoader != null)
            {
                m_zoneLoader.Cancel();
            }
        }

        #endregion

        #region Zoneless

        public Uri CloudTenant { get; set; }

        public bool IsZonelessMfaEnabled { get; set; }

        #endregion

        #region Applying the configuration

        public int ProgressMinimum
        {
            get { return 0; }
        }

        /// <summary>
        /// One step per action: the DirectAudit installation, the agent restart, and the zone join
        /// or the zoneless settings.
        /// </summary>
        public int ProgressMaximum
        {
            get { return 3; }
        }

        public int ProgressValue
        {
            get { return m_progressValue; }
            private set { ChangeProperty(ref m_progressValue, value, "ProgressValue"); }
        }

        public string ProgressStatus
        {
            get { return m_progressStatus; }
            private set { ChangeProperty(ref m_progressStatus, value, "ProgressStatus"); }
        }

        public bool HasCompleted
        {
            get { return m_hasCompleted; }
            private set { ChangeProperty(ref m_hasCompleted, value, "HasCompleted"); }
        }

        public bool HasError
        {
            get { return m_hasError; }
            private set { ChangeProperty(ref m_hasError, value, "HasError"); }
        }

        public bool HasWizardDone
        {
            get { return m_hasWizardDone; }
            private set { ChangeProperty(ref m_hasWizardDone, value, "HasWizardDone"); }
        }

        public string FinishTitle
        {
            get { return m_finishTitle; }
            private set { ChangeProperty(ref m_finishTitle, value, "FinishTitle"); }
        }

        public string FinishDescription
        {
            get { return m_finishDescription; }
            private set { ChangeProperty(ref m_finishDescription, value, "FinishDescription"); }
        }

        /// <summary>
        /// The zone change checks this to stop when the wizard is cancelled.
        /// </summary>
        private class WorkerCancellation : ICancellationToken
        {
            private readonly BackgroundWorker m_worker;

            public WorkerCancellation(BackgroundWorker worker)
            {
                m_worker = worker;
            }

            public void ThrowIfCancellationRequested()
            {
                if (m_worker.CancellationPending)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        private class Step
        {
            public int Value;
            public string Status;
        }

        /// <summary>
        /// Applies the choices on a background worker; progress and the result are raised on the
        /// UI thread, and HasCompleted moves the wizard on.
        /// </summary>
        public void Start()
        {
            if (m_worker != null && m_worker.IsBusy) return;

            bool configureAudit = IsDirectAuditInstalled && !HasInstallationError && m_installationId != Guid.Empty;
            bool joinZone = IsDirectAuthorizeInstalled && !HasZoneError && !IsNoZoneFound && !IsSkipJoinZone && m_zone.HasValue;
            bool zoneless = IsDirectAuthorizeInstalled && !joinZone;
            Guid installationId = m_installationId;
            ZoneInfo? zone = m_zone;
            Uri tenant = CloudTenant;
            bool mfaEnabled = IsZonelessMfaEnabled;

            m_worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            m_worker.ProgressChanged += (sender, e) =>
            {
                var step = (Step)e.UserState;
                ProgressValue = step.Value;
                ProgressStatus = step.Status;
            };
            m_worker.DoWork += (sender, e) =>
            {
                var worker = (BackgroundWorker)sender;
                var token = new WorkerCancellation(worker);
                var warnings = new List<string>();

                if (configureAudit)
                {
                    worker.ReportProgress(0, new Step { Value = 1, Status = Resources.PROGRESS_CONFIGURE_DIRECTAUDIT });
                    AuditSettings.InstallationId = installationId;

                    token.ThrowIfCancellationRequested();
                    worker.ReportProgress(0, new Step { Value = 2, Status = Resources.PROGRESS_RESTART_DIRECTAUDIT_AGENT });
                    var service = new AuditService(AuditSettings.ServiceName);
                    if (service.Status == Zalmevik.DirectAudit.Common.Logic.ServiceStatus.Running)
                    {
                        service.Stop();
                    }
                    service.Start();
                }

                token.ThrowIfCancellationRequested();
                if (joinZone)
                {
                    worker.ReportProgress(0, new Step { Value = 3, Status = Resources.PROGRESS_JOIN_COMPUTER_TO_ZONE });
                    var changeZone = new ChangeZone
                    {
                        OldZoneGuid = !string.IsNullOrEmpty(AuthorizeSettings.Zone) ? new AdGuid(AuthorizeSettings.Zone) : null,
                        NewZoneGuid = zone.Value.Guid,
                        AgentVersion = typeof(ConfigModel).Assembly.GetName().Version.ToString(),
                        IsCreateRoleAssignment = null,
                        IsLocalLeave = false,
                        IsForceJoin = false
                    };
                    changeZone.Validate(token);
                    ChangeZoneResult result = changeZone.Run(token);
                    if (result != ChangeZoneResult.Succeeded)
                    {
                        warnings.Add(SafeFormat.Format("{0}: {1}", zone.Value.ZoneName, result));
                    }
                }
                else if (zoneless)
                {
                    worker.ReportProgress(0, new Step { Value = 3, Status = Resources.PROGRESS_JOIN_COMPUTER_TO_ZONE });
                    AuthorizeSettings.ZonelessMfaEnabled = mfaEnabled;
                    if (mfaEnabled && tenant != null)
                    {
                        AuthorizeSettings.ZonelessTenantUrl = tenant.ToString();
                    }
                }

                worker.ReportProgress(0, new Step { Value = ProgressMaximum, Status = string.Empty });
                e.Result = warnings;
            };
            m_worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null && !(e.Error is OperationCanceledException))
                {
                    Log.Error("Agent configuration failed: {0}", e.Error);
                    FinishTitle = Resources.TITLE_FAIL;
                    FinishDescription = SafeFormat.Format("{0}\n\n{1}", Resources.DESC_FAIL, e.Error.Message);
                    HasError = true;
                }
                else if (e.Cancelled || e.Error is OperationCanceledException)
                {
                    FinishTitle = Resources.TITLE_FAIL;
                    FinishDescription = Resources.DESC_FAIL;
                    HasError = true;
                }
                else
                {
                    var warnings = (List<string>)e.Result;
                    FinishTitle = Resources.TITLE_SUCCESS;
                    FinishDescription = warnings.Count == 0
                        ? Resources.DESC_SUCCESS
                        : SafeFormat.Format("{0}\n\n{1}", Resources.DESC_SUCCESS_ISSUES, string.Join("\n", warnings.ToArray()));
                }
                HasWizardDone = true;
                HasCompleted = true;
            };
            m_worker.RunWorkerAsync();
        }

        public void Stop()
        {
            if (m_worker != null && m_worker.IsBusy)
            {
                m_worker.CancelAsync();
            }
        }

        /// <summary>
        /// The wizard was cancelled: loading and applying stop.
        /// </summary>
        public void Cancel()
        {
            StopLoadingZone();
            Stop();
        }

        #endregion
    }
}
