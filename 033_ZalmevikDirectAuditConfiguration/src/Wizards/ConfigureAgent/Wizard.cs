/*
 * Runs a wizard that configures the local audit agent: its color depth, offline data location,
 * installation and, when there is a choice, its preferred audit store. The pages are built and
 * chained when the form is created. The Next handler decides which optional pages are visible and
 * rebuilds the summary. When the progress page becomes active, the choices are copied into a
 * SourceData value and handed to a background CommitThread. That thread writes the agent settings,
 * moves spooled files if needed, restarts the service and records audit-trail notifications. Its
 * progress and completion events then drive the progress page and the final page.
 */
using System;
using Zalmevik.Garratia.Windows.Threading;
using Cfw = Zalmevik.Garratia;
using System.Globalization;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Collections.Generic;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Wizards;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Wash.WashContract;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Configuration.Wizards.ConfigureAgent
{
    using AuditTrail = Zalmevik.DirectAudit.Common.Logic.AuditTrail;

    /// <summary>
    /// Hosts the agent configuration pages and turns their combined choices into one commit run on
    /// a worker thread.
    /// </summary>
    public class Wizard : Cfw.Windows.Wizard.Wizard
    {
        InstallationPage m_installPage;
        PreferredAuditStorePage m_auditStorePage;
        LocationPage m_locationPage;
        ColorDepthPage m_colorPage;
        WizardSummaryPage m_summaryPage;
        WizardProgressPage m_progressPage;
        DirectAudit.Common.Wizards.WizardFinalPage m_finalPage;

        CommitThread m_commitThread;
        Provider m_provider;

        /// <summary>
        /// When this is non-empty, the installation is fixed by collector settings and the
        /// installation page is hidden. When it is empty, the user must pick an installation on
        /// that page.
        /// </summary>
        string m_securedInstallation;
        /// <summary>
        /// The installation whose audit stores decide whether the preferred audit store page is
        /// shown. It is set at startup for a fixed installation, or when the user leaves the
        /// installation page.
        /// </summary>
        InstallationInfo m_installInfo;

        private IContainer components;

        /// <summary>
        /// Reads false and ignores writes while the location page does not exist yet, so callers
        /// may use it before the pages are built.
        /// </summary>
        public bool IsServerCore
        {
            get { return m_locationPage != null && m_locationPage.IsServerCore; }
            set
            {
                if (m_locationPage != null)
                {
                    m_locationPage.IsServerCore = value;
                }
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public Wizard()
        {
            InitializeComponent();

            // Pages are built after the designer setup, so the base wizard already exists when
            // FirstWizardPage and the page links are assigned.
            InitializePages();
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void InitializePages()
        {
            // The provider connected here is handed to the installation page and is released in
            // Dispose.
            m_provider = new Provider();
            m_provider.Connect(SystemInfo.GetDomainName());
            m_securedInstallation = CollectorSettings.SecuredInstallation;

            // Create all wizard pages
            m_locationPage = new LocationPage();
            m_colorPage = new ColorDepthPage();
            m_installPage = new InstallationPage(m_provider, AgentSettings.InstallationId);
            m_auditStorePage = new PreferredAuditStorePage(AgentSettings.PreferredAuditStore);
            m_summaryPage = new WizardSummaryPage();
            m_progressPage = new WizardProgressPage();
            m_finalPage = new DirectAudit.Common.Wizards.WizardFinalPage();


            // Set descriptions and text
            m_installPage.Description = Properties.Resources.AGENT_CONFIG_INSTALL_DESC;
            m_auditStorePage.Description = Properties.Resources.AGENT_CONFIG_PREFERRED_AUDIT_STORE_DESC;
            m_summaryPage.Title = Properties.Resources.AGENT_CONFIG_SUMMARY_TITLE;
            m_summaryPage.Description = Properties.Resources.AGENT_CONFIG_SUMMARY_DESC;
            m_progressPage.Title = Properties.Resources.AGENT_CONFIG_PROGRESS_TITLE;
            // The commit work starts only when the progress page is shown, so nothing is written
            // while the user is still moving between pages.
            m_progressPage.PageActive += m_progressPage_PageActive;
            m_finalPage.Title = Properties.Resources.AGENT_CONFIG_FINAL_TITLE;

            // Chain the pages together
            FirstWizardPage = m_colorPage;
            // The chain is color depth, location, installation, preferred audit store, summary,
            // progress, final. The Next handler and GetSummary depend on this order.
            m_colorPage.NextPage = m_locationPage;
            m_locationPage.NextPage = m_installPage;
            m_installPage.NextPage = m_auditStorePage;
            m_auditStorePage.NextPage = m_summaryPage;
            m_summaryPage.NextPage = m_progressPage;
            m_progressPage.NextPage = m_finalPage;
            // The progress page is given no previous page, so the user cannot step back once the
            // commit has started.
            m_progressPage.PreviousPage = null;

            // Hide the installation page if the installation is prepopulated
            if (string.IsNullOrEmpty(m_securedInstallation))
            {
                // Installation missing?
                if (!m_provider.HasInstallation)
                {
                    // The error is thrown from the constructor, so the wizard is never shown when
                    // the provider finds no installation and none is fixed by settings.
                    throw new DirectAuditException(Properties.Resources.ERROR_NO_INSTALL_FOUND);
                }
            }
            else
            {
                m_installPage.Visible = false;
                // A fixed installation skips the installation page entirely and is loaded directly
                // from its GUID string.
                m_installInfo = new InstallationInfo(new AdGuid(m_securedInstallation));
            }
        }

        /// <summary>
        /// Gathers every page's current choice into one value object, so the worker thread never
        /// touches the UI pages.
        /// </summary>
        private void m_progressPage_PageActive(object sender, WizardEventArgs args)
        {
            // Create the source data for the commiting thread
            CommitThread.SourceData source = new CommitThread.SourceData();
            source.SpoolDir = m_locationPage.DataLocation;
            source.DiskCheckThreshold = m_locationPage.DiskCheckThreshold;
            // Maps the chosen depth to a capture pixel format: 8-bit to Fmt8Bits, 16-bit to
            // Fmt16Bits565, 32-bit to Fmt32Bits, and anything else to FmtNative.
            source.MaxFormat =
                (m_colorPage.ColorDepth ==
                 ColorDepthType.Depth8Bit) ? CaptureContract.PixelFormat.Fmt8Bits
                : (m_colorPage.ColorDepth == ColorDepthType.Depth16Bit) ? CaptureContract.PixelFormat.Fmt16Bits565
                : (m_colorPage.ColorDepth == ColorDepthType.Depth32Bit) ? CaptureContract.PixelFormat.Fmt32Bits
                : CaptureContract.PixelFormat.FmtNative;
            // For a fixed installation the ID stays Guid.Empty, and the worker uses SecuredInstall
            // instead. Otherwise SelectedInstall must have a value here, or reading .Value throws.
            source.InstallationId = string.IsNullOrEmpty(m_securedInstallation) ?
                m_installPage.SelectedInstall.Value.InstallId : Guid.Empty;
            source.SecuredInstall = m_securedInstallation;
            // Null means the preferred store is left unchanged, because Run only writes the
            // setting when this is non-empty.
            source.PreferredAuditStore = (m_auditStorePage.Visible && m_auditStorePage.SelectedAuditStore != null) ? m_auditStorePage.SelectedAuditStore.Name : null;
            
            // Start the worker thread that will install the results
            m_commitThread = new CommitThread();
            m_commitThread.ProgressChanged += CommitProgressChanged;
            m_commitThread.Completed += CommitCompleted;
            // Handlers are attached before Start, so no early progress or completion event can be
            // missed.
            m_commitThread.Start(this, source);
        }

        /// <summary>
        /// Builds the final page text from the worker outcome, then advances to the final page.
        /// </summary>
        private void CommitCompleted(object sender, CommitThread.CompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // A hard failure, such as the installation not being found, shows only the error
                // message and no settings summary.
                m_finalPage.Summary = string.Format(CultureInfo.CurrentCulture, Properties.Resources.AGENT_CONFIG_FINAL_FAILED, e.Error.Message);
                m_finalPage.ShowErrorNotification();
            }
            else
            {
                StringBuilder summary = new StringBuilder();

                // An empty warnings array means full success. Otherwise the text reports
                // completion with warnings, lists each warning indented, and flags the error
                // notification as well.
                if (e.Result.WarningMessages.Length == 0)
                {
                   summary.AppendLine(Properties.Resources.AGENT_CONFIG_FINAL_SUCCEEDED);
                }
                else
                {
                   summary.AppendLine(Properties.Resources.AGENT_CONFIG_FINAL_COMPLETED);
                   summary.AppendLine(Properties.Resources.AGENT_CONFIG_WARNING);
                   foreach (string s in e.Result.WarningMessages)
                   {
                      summary.AppendFormat(Properties.Resources.INDENT_SPACE, s);
                   }
                   summary.AppendLine();
                   
                   m_finalPage.ShowErrorNotification();
                }
                
                summary.AppendLine(Properties.Resources.AGENT_CONFIG_FINAL_SETTING);
                // The installation name found by the worker is passed in, so the final summary can
                // name a fixed installation, which the pre-commit summary cannot.
                summary.AppendLine(GetSummary(e.Result.InstallName));

                m_finalPage.Summary = summary.ToString();
            }
            // Moves past the progress page, which has no other way forward.
            StepNext();
        }

        /// <summary>
        /// Progress can arrive in batches. Each entry overwrites the page values, so the last entry
        /// in the batch is what stays on screen.
        /// </summary>
        private void CommitProgressChanged(object sender, CommitThread.ProgressChangedEventArgs e)
        {
            foreach (CommitThread.ProgressData progress in e.ProgressObjects)
            {
                m_progressPage.ProgressMaximum = progress.ProgressMax;
                m_progressPage.ProgressValue = progress.ProgressValue;
                m_progressPage.ProgressStatus = progress.ProgressStatus;
            }
        }

        /// <summary>
        /// Builds the multi-line settings description shared by the summary page and the final
        /// page. Its color-depth labels follow the same mapping as the pixel format chosen in
        /// m_progressPage_PageActive.
        /// </summary>
        private string GetSummary(string securedInstallName)
        {
            StringBuilder summary = new StringBuilder();

            // A fixed installation is reported as secured, with its name only when one is passed
            // in. The summary page passes string.Empty, so the name appears only on the final
            // page.
            if (!string.IsNullOrEmpty(m_securedInstallation))
            {
                summary.AppendLine(Properties.Resources.AGENT_CONFIG_SECURED_INSTALL);
                if (!string.IsNullOrEmpty(securedInstallName))
                {
                   summary.AppendLine();
                   summary.AppendLine(Properties.Resources.AGENT_CONFIG_INSTALL_NAME);
                   summary.AppendFormat(Properties.Resources.INDENT_SPACE, securedInstallName);
                }
                summary.AppendLine();
            }
            else
            {
                summary.AppendLine(Properties.Resources.AGENT_CONFIG_INSTALL_NAME);
                // Reached only for a user-chosen installation, so SelectedInstall must have a
                // value.
                summary.AppendFormat(Properties.Resources.INDENT_SPACE, m_installPage.SelectedInstall.Value.Name);
                summary.AppendLine();
            }
            // Uses the same visibility-and-selection test as the one that fills
            // SourceData.PreferredAuditStore, so the summary lists a store only when one will be
            // written.
            if (m_auditStorePage.Visible && m_auditStorePage.SelectedAuditStore != null)
            {
                summary.AppendLine(Properties.Resources.AGENT_CONFIG_PREFERRED_AUDIT_STORE);
                summary.AppendFormat(Properties.Resources.INDENT_SPACE, m_auditStorePage.SelectedAuditStore.Name);
                summary.AppendLine();
            }
            summary.AppendLine(Properties.Resources.AGENT_CONFIG_DATA_LOCATION);
            summary.AppendFormat(Properties.Resources.INDENT_SPACE, m_locationPage.DataLocation);
            summary.AppendLine();
            summary.AppendLine(Properties.Resources.AGENT_CONFIG_FREE_DISK_FOR_SPOOL);
            summary.AppendFormat(Properties.Resources.INDENT_SPACE, m_locationPage.FreeDiskForSpool);
            summary.AppendLine();
            summary.AppendLine(Properties.Resources.AGENT_CONFIG_COLOR_DEPTH);
            summary.AppendFormat(Properties.Resources.INDENT_SPACE,
                (m_colorPage.ColorDepth == ColorDepthType.Depth8Bit) ? Properties.Resources.AGENT_COLOR_8BPP :
                (m_colorPage.ColorDepth == ColorDepthType.Depth16Bit) ? Properties.Resources.AGENT_COLOR_16BPP :
                (m_colorPage.ColorDepth == ColorDepthType.Depth32Bit) ? Properties.Resources.AGENT_COLOR_32BPP :
                Properties.Resources.AGENT_COLOR_NATIVE);

            return summary.ToString();
        }


        /// <summary>
        /// Runs each time the user leaves a page. It controls whether the audit store page is
        /// visible and refreshes the summary before it is shown.
        /// </summary>
        private void Wizard_Next(object sender, WizardEventArgs args)
        {
            // Leaving the installation page: enable the preferred Audit Store page and load the selected installation
            if (string.IsNullOrEmpty(m_securedInstallation) && args.WizardPage == m_installPage)
            {
                // Made visible here as a default. The block below then hides it again unless there
                // is a real choice to make.
                m_auditStorePage.Visible = true;

                // If the installation page is hidden or has no selection, Guid.Empty is used.
                Guid? id = m_installPage.Visible && m_installPage.SelectedInstall.HasValue ? m_installPage.SelectedInstall.Value.InstallId : Guid.Empty;
                m_installInfo = new InstallationInfo(id.ToString());
            }

            // This block runs when the page being left links directly to the audit store page,
            // which in this chain is the installation page.
            if (args.WizardPage.NextPage == m_auditStorePage)
            {
               bool enableProperty = false;
               if (m_installInfo != null)
               {
                  Instance self;
                  bool foundSelfInstance;
                  // The page is shown only when there are more than one audit store instance to
                  // choose from. With zero or one instance, or no loaded installation, it stays
                  // hidden.
                  List<Instance> instances = m_installInfo.GetInstances(out self, out foundSelfInstance, true);
                  if (instances.Count > 1)
                  {
                     string gpoAuditStore = AgentSettings.PreferredAuditStoreGP;
                     if (!String.IsNullOrEmpty(gpoAuditStore))
                     {
                        // A policy-set store that matches an instance by name, ignoring case,
                        // hides the page. A policy value that matches no instance, or no policy
                        // value at all, shows the page with the instance list.
                        if (instances.Exists(i => i.Name.Equals(gpoAuditStore, StringComparison.OrdinalIgnoreCase)))
                        {
                           enableProperty = false;
                        }
                        else
                        {
                           enableProperty = true;
                        }
                     }
                     else
                     {
                        enableProperty = true;
                     }
                     if (enableProperty)
                     {
                        m_auditStorePage.AuditStores = instances;
                     }
                  }
                  else
                  {
                     enableProperty = false;
                  }
               }
               m_auditStorePage.Visible = enableProperty;
            }

            // Update summary page here
            if (args.WizardPage.NextPage == m_summaryPage)
            {
                StringBuilder summary = new StringBuilder();
                summary.AppendLine(Properties.Resources.AGENT_CONFIG_SUMMARY);
                // string.Empty suppresses the installation name for a fixed installation, because
                // it is not known until the worker reads it.
                summary.AppendLine(GetSummary(string.Empty));

                m_summaryPage.Summary = summary.ToString();
            }
        }

        private void Wizard_Finish(object sender, Cfw.Windows.Wizard.Wizard.WizardEventArgs args)
        {
               Close();
        }

        private void Wizard_Cancel(object sender, Cfw.Windows.Wizard.Wizard.WizardEventArgs args)
        {
               Close();
        }

        /// <summary>
        /// Opens a page-specific help topic for the installation, location and color pages. On any
        /// other page topicId stays empty and the event is left unhandled.
        /// </summary>
        private void Wizard_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            const string DirectAuditAdAgentConfigHelp = "DA-AdGd_W_Agent_Config.html";

            string topicId = string.Empty;
            if (CurrentWizardPage == m_installPage)
            {
                topicId = "Agent_CP_W_Installation.html";
            }
            else if (CurrentWizardPage == m_locationPage)
            {
                topicId = "Agent_CP_W_Offline.html";
            }
            else if (CurrentWizardPage == m_colorPage)
            {
                topicId = DirectAuditAdAgentConfigHelp;
            }
            if (!string.IsNullOrEmpty(topicId))
            {
                  DirectAudit.Common.HelpUtils.ShowHelp(this, topicId);
                  hlpevent.Handled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The commit thread and provider are disposed along with the designer components,
                // even if the wizard is closed mid-commit.
                if (m_commitThread != null)
                {
                    m_commitThread.Dispose();
                }
                if (m_provider != null)
                {
                    m_provider.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: it applies form resources, sets the title and wires the Cancel,
        /// Next, Finish and HelpRequested handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Wizard));
            ((ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // Wizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Zalmevik DirectAudit Agent Configuration Wizard";

            this.Cancel += Wizard_Cancel;
            this.Next += Wizard_Next;
            this.Finish += Wizard_Finish;
            ((ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
            this.HelpRequested += Wizard_HelpRequested;
        }

        #region Nested Types

        /// <summary>
        /// Class that manages performing the actual work.
        /// </summary>
        private class CommitThread : WorkerThread<CommitThread.ProgressData, CommitThread.ResultData>
        {
            #region Structures
            /// <summary>
            /// Structure used to pass data to the Install thread.
            /// </summary>
            public struct SourceData
            {
                /// <summary>
                /// The new offline data directory. It is compared with the stored one, ignoring
                /// case, to decide whether files must be moved.
                /// </summary>
                public string SpoolDir;
                /// <summary>
                /// Stored as a fraction. It is reported in the audit trail as a percentage, so 0.25
                /// is reported as "25%".
                /// </summary>
                public float DiskCheckThreshold;
                public CaptureContract.PixelFormat MaxFormat;
                /// <summary>
                /// Guid.Empty when SecuredInstall is set, or when no installation was chosen.
                /// </summary>
                public Guid InstallationId;
                public string SecuredInstall;
                /// <summary>
                /// Null or empty leaves the stored preferred audit store unchanged.
                /// </summary>
                public string PreferredAuditStore;
            }

            /// <summary>
            /// Structure used to return data from the Install thread.
            /// </summary>
            public struct ResultData
            {
                public string InstallName;
                /// <summary>
                /// Non-fatal problems collected during the run. It is set at the end of Run, so an
                /// empty array means full success.
                /// </summary>
                public string[] WarningMessages;
            }

            /// <summary>
            /// Structure used to pass progress data from the Install thread.
            /// </summary>
            public struct ProgressData
            {
                public int ProgressValue;
                public int ProgressMax;
                public string ProgressStatus;
            }
            #endregion

            #region Constants
            /// <summary>
            /// Matches the four increments of ProgressValue in Run: verification, service stop,
            /// settings write, and service start.
            /// </summary>
            private const int PROGRESS_MAX = 4;
            #endregion

            #region Overriden methods
            protected override string Name
            {
                get { return "Commit the agent configuration wizard thread"; }
            }

            /// <summary>
            /// Runs four cancellable steps in order, then reports which settings actually changed.
            /// The current settings are read first, so that later comparisons against the stored
            /// values detect real changes only.
            /// </summary>
            protected override void Run(object[] arguments)
            {
                UpdateInterval = 0;

                Guid currentInstallationId = AgentSettings.InstallationId;
                CaptureContract.PixelFormat currConnentMaxFormat = AgentSettings.MaxFormat;
                float currConnectDiskCheckThreshold = AgentSettings.DiskCheckThreshold;
                string currSpoolDir = AgentSettings.SpoolDir;

                // The single argument is the SourceData passed to Start from
                // m_progressPage_PageActive.
                SourceData source = (SourceData) arguments[0];
                ResultData result = new ResultData();
                List<string> failedMessages = new List<string>();

                ProgressData progress = new ProgressData();
                progress.ProgressStatus = Properties.Resources.AGENT_CONFIG_PROGRESS_CONFIG;
                progress.ProgressMax = PROGRESS_MAX;
                progress.ProgressValue = 0;

                // Each step checks cancellation first. A cancelled step is skipped, but the final
                // progress report and audit comparisons still run.
                if (!IsCancellationPending)
                {
                    progress.ProgressValue++;
                    ReportProgress(progress);

                    //Check whether the installation and audit store are ready
                    InstallationInfo info = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(source.SecuredInstall))
                        {
                            // A fixed installation is looked up by its GUID. A chosen one is
                            // looked up by ID only when it is not Guid.Empty, so info can stay
                            // null.
                            info = new InstallationInfo(new AdGuid(source.SecuredInstall));
                        }
                        else
                        {
                            if (source.InstallationId != Guid.Empty)
                            {
                                info = new InstallationInfo(source.InstallationId.ToString());
                            }
                        }
                        if (info != null)
                        {
                            Log.Verbose("Installation name: {0}", info.Name);
                            result.InstallName = info.Name;
                            Instance self;
                            bool foundSelfInstance;
                            // An installation with no audit store instances is only a warning. The
                            // settings are still written.
                            if (info.GetInstances(out self, out foundSelfInstance, false).Count == 0)
                            {
                                failedMessages.Add(Properties.Resources.COLLECTOR_CONFIG_NO_AUDIT_DB);
                                Log.Verbose("No Audit Stores serving current site");
                            }
                        }
                    }
                    catch (DirectAuditException e)
                    {
                        // Lookup failures become warnings here. The run only aborts when no
                        // installation object could be created at all.
                        failedMessages.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ERROR_VERIFY_INSTALLATION, e.Message));
                        Log.Error("Failed to verify the installation and Audit Store, error={0}", e.Message);
                    }
                    if (info == null)
                    {
                        // Thrown outside the try block, so it escapes Run, and no settings are
                        // written or service actions taken.
                        throw new DirectAuditException(Properties.Resources.ERROR_INSTALL_NOT_FOUND);
                    }
                }

                Service service = new Service(AgentSettings.ServiceName);
                string saveSpoolDir = AgentSettings.SpoolDir;
                bool bSpoolChanged = false;
                bool bServiceStarted = false;

                if (!IsCancellationPending)
                {
                    progress.ProgressValue++;
                    ReportProgress(progress);

                    // Only a change from a previously set, non-empty spool directory counts,
                    // compared ignoring case. A running service is stopped so its files can be
                    // moved, and bServiceStarted records that it must be restarted.
                    if (!string.IsNullOrEmpty(saveSpoolDir) && !source.SpoolDir.Equals(saveSpoolDir, StringComparison.OrdinalIgnoreCase))
                    {
                        bSpoolChanged = true;
                        if (service.Status == ServiceStatus.RUNNING)
                        {
                            service.CustomStop();
                            bServiceStarted = true;
                        }
                    }
                }

                if (!IsCancellationPending)
                {
                    progress.ProgressValue++;
                    ReportProgress(progress);
                    {
                        AgentSettings.SpoolDir = source.SpoolDir;
                        AgentSettings.MaxFormat = source.MaxFormat;
                        AgentSettings.DiskCheckThreshold = source.DiskCheckThreshold;
                        if (string.IsNullOrEmpty(source.SecuredInstall))
                        {
                            // A fixed installation's ID is not written to agent settings. Only a
                            // user-chosen ID is stored.
                            AgentSettings.InstallationId = source.InstallationId;
                        }
                        if (!string.IsNullOrEmpty(source.PreferredAuditStore))
                        {
                           AgentSettings.PreferredAuditStore = source.PreferredAuditStore;
                        }
                        if (bSpoolChanged)
                        {
                            string[] oldFiles = new string[0];
                            try
                            {
                                // Lists old spool files recursively. If listing fails, oldFiles
                                // stays empty, so no moves are tried and a warning is recorded
                                // instead.
                                oldFiles = Directory.GetFiles(saveSpoolDir, "*", SearchOption.AllDirectories);
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                Log.Error("Error occurs when listing files in {0}, error={1}", saveSpoolDir, e);
                                failedMessages.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ERROR_MOVE_FILE, saveSpoolDir, source.SpoolDir, e.Message));
                            }
                            catch (IOException e)
                            {
                                Log.Error("Error occurs when listing files in {0}, error={1}", saveSpoolDir, e);
                                failedMessages.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ERROR_MOVE_FILE, saveSpoolDir, source.SpoolDir, e.Message));
                            }
                            foreach (string oldFile in oldFiles)
                            {
                                // Rebases each path onto the new directory. For example,
                                // C:\Spool\a\b.dat with new directory D:\Data becomes
                                // D:\Data\a\b.dat.
                                string file = oldFile.Replace(saveSpoolDir, source.SpoolDir);
                                try
                                {
                                    Log.Verbose("Moving file {0} to {1}", oldFile, file);
                                    // Subfolders are created before each move, so nested spool
                                    // files keep their relative layout.
                                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                                    File.Move(oldFile, file);
                                }
                                catch (UnauthorizedAccessException e)
                                {
                                    Log.Error("Error occurs when moving file {0} to {1}, error={2}", oldFile, file, e);
                                    // A failed move is recorded as a warning and the loop
                                    // continues with the remaining files.
                                    failedMessages.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ERROR_MOVE_FILE, oldFile, file, e.Message));
                                }
                                catch (IOException e)
                                {
                                    Log.Error("Error occurs when moving file {0} to {1}, error={2}", oldFile, file, e);
                                    failedMessages.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.ERROR_MOVE_FILE, oldFile, file, e.Message));
                                }
                            }
                        }
                    }
                }

                //start agent service if it was stopped for the spool directory change, or if it is stopped and no installation was set before
                if (bServiceStarted || (service.Status == ServiceStatus.STOPPED && currentInstallationId == Guid.Empty))
                {
                    // A service stopped by this run for the spool move is restarted. A stopped
                    // service is also started on first configuration, when no installation ID was
                    // stored before.
                    service.Start();
                }
                progress.ProgressValue++;
                ReportProgress(progress);

                // The result is published before the audit notifications, so the completion
                // handler sees the warnings even though notifications follow.
                IsCancelled = IsCancellationPending;
                result.WarningMessages = failedMessages.ToArray();
                Result = result;

                // Each notification below compares a value read at the start with the stored value
                // now, so only settings that actually changed are reported.
                if(currentInstallationId != AgentSettings.InstallationId)
                {
                    AuditTrail.NotifyAgentSettingsUpdateSucceeded(result.InstallName, Environment.MachineName, "Installation", result.InstallName);
                }

               if (currConnentMaxFormat != AgentSettings.MaxFormat)
               {
                  string clrPreference = Properties.Resources.AGENT_COLOR_NATIVE;
                  switch (source.MaxFormat)
                  {
                     case CaptureContract.PixelFormat.Fmt8Bits:
                        clrPreference = Properties.Resources.AGENT_COLOR_8BPP;
                        break;
                     case CaptureContract.PixelFormat.Fmt16Bits555:
                     case CaptureContract.PixelFormat.Fmt16Bits565:
                        clrPreference = Properties.Resources.AGENT_COLOR_16BPP;
                        break;
                     case CaptureContract.PixelFormat.Fmt32Bits:
                        clrPreference = Properties.Resources.AGENT_COLOR_32BPP;
                        break;
                  }
                  AuditTrail.NotifyAgentSettingsUpdateSucceeded(result.InstallName, Environment.MachineName, "Recorded Color Quality", clrPreference);
               }

                if (!string.Equals(currSpoolDir, AgentSettings.SpoolDir, StringComparison.OrdinalIgnoreCase))
                {
                    AuditTrail.NotifyAgentSettingsUpdateSucceeded(result.InstallName, Environment.MachineName, "Offline Data Location", source.SpoolDir);
                }

                // Object.Equals compares the boxed float values, so the notification fires only
                // when the stored threshold value differs.
                if (!Object.Equals(currConnectDiskCheckThreshold, AgentSettings.DiskCheckThreshold))
                {
                    AuditTrail.NotifyAgentSettingsUpdateSucceeded(result.InstallName, Environment.MachineName, "Offline Data File Size", string.Format("{0}%", (100 * source.DiskCheckThreshold).ToString()));
                }
            }
            #endregion
        }
        #endregion
    }
}
