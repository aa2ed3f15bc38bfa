using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using InstallerBootstrapperUI.View;
using InstallerBootstrapperUI.View.Pages;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerBootstrapperUI
{
    /// <summary>
    ///     The Installer Wizard is a form whose purpose is to encapsulate logic that walks the user through the page flow
    ///     for installation.
    ///     This base class provides basic page flow where the welcome page leads to the license page which leads to the
    ///     progress page.
    /// </summary>
    public class InstallerWizard : Form
    {
        /// <summary>
        /// Result code for result success
        /// </summary>
        protected const int RESULT_SUCCESS = 0;
        /// <summary>
        /// All detect, plan and apply calls go through this object. Its completion handlers post to
        /// m_uiContext before touching any page.
        /// </summary>
        private readonly IBootstrapperApplication m_bootstrapper;
        /// <summary>
        /// UI context for the UI Form.
        /// </summary>
        protected readonly SynchronizationContext m_uiContext;
        /// <summary>
        ///     Helper for strings
        /// </summary>
        protected readonly IUiString m_uiStringHelper;
        /// <summary>
        /// This is the navigation history, and the top entry is the page on screen. ShowPage
        /// pushes, GoBack pops, and UpdateAcceptButton and HandleClosing call Peek without a check,
        /// so a page must already be shown before they run.
        /// </summary>
        private readonly Stack<PageBase> m_pages = new Stack<PageBase>();
        /// <summary>
        /// Finish page for the wizard.
        /// </summary>
        protected FinishPage m_finishPage;
        /// <summary>
        /// License page for the wizard.
        /// </summary>
        protected LicensePage m_licensePage;
        /// <summary>
        /// Location page for the wizard.
        /// </summary>
        protected LocationPage m_locationPage;
        /// <summary>
        /// Custom setup page for the wizard.
        /// </summary>
        protected CustomSetupPage m_customSetupPage;
        /// <summary>
        /// Maintenance page for the wizard.
        /// </summary>
        protected MaintenanceTypePage m_maintenancePage;
        /// <summary>
        /// Progress Page for the wizard.
        /// </summary>
        protected ProgressPage m_progressPage;
        /// <summary>
        /// Ready page for the wizard.
        /// </summary>
        protected ReadyPage m_readyPage;
        /// <summary>
        /// Welcome page for the wizard.
        /// </summary>
        protected WelcomePage m_welcomePage;
        /// <summary>
        /// The async result for installer bootstrapper detection action.
        /// </summary>
        protected IAsyncResult m_detectAsyncResult;
        /// <summary>
        /// The async result for installer bootstrapper planning action.
        /// </summary>
        protected IAsyncResult m_planAsyncResult;
        /// <summary>
        /// The async result for the installer bootstrapper applying action.
        /// </summary>
        protected IAsyncResult m_applyAsyncResult;
        /// <summary>
        /// This is set only when apply reports that a restart is already under way. It lets
        /// HandleClosing allow the close without a prompt.
        /// </summary>
        private bool m_restartInitiated;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///     Constructs an installer wizard from a given Bootstrapper and UI Helper.
        /// </summary>
        /// <param name="bootstrapper">
        ///     An instance of a bootstrapper to communicate with the WiX engine for detect,
        ///     plan, and apply phases.
        /// </param>
        /// <param name="uiHelper">An instance of IUIHelper for getting the strings from either UIHelper or .NET resources</param>
        public InstallerWizard(IBootstrapperApplication bootstrapper, IUiString uiHelper)
        {
            InitializeComponent();

            // This is read after the Form base is constructed, by which point Windows Forms has
            // installed its context on this thread. Every Post below runs on the thread that built
            // the form.
            m_uiContext = SynchronizationContext.Current;
            m_bootstrapper = bootstrapper;
            m_uiStringHelper = uiHelper;

            // Hook up to the bootsrapper events. Since we're directly binding the
            // event to the local form, this eliminates the requirement that the user
            // be required to extend the InstallerWizard and call these methods when 
            // the bootstrapper raises the event.
            m_bootstrapper.DetectComplete += HandleDetectComplete;
            // These subscriptions are never removed, so the bootstrapper holds a reference to this
            // form for as long as it lives.
            m_bootstrapper.PlanComplete += HandlePlanComplete;
            m_bootstrapper.ApplyComplete += HandleApplyComplete;

            m_bootstrapper.ActionStarted += HandleActionStarted;
            m_bootstrapper.Progress += HandleProgress;

            // base.OnLoad raises Load, so this runs inside OnLoad, before the title is set and
            // before Closing is hooked.
            Load += InstallerWizard_Load;
        }


        private void InstallerWizard_Load(object sender, EventArgs e)
        {
            LoadPages();

            // Resuming after a reboot skips every input page. The progress page becomes the only
            // page on the stack.
            if (ResumeType.Reboot == m_bootstrapper.Command.Resume)
            {
                // If resuming from a reboot, automatically plan and begin apply.
                m_bootstrapper.Detect();
                // Detect and Plan are called without Begin/End pairs here, and apply starts
                // straight after them.
                m_bootstrapper.Plan(m_bootstrapper.Command.Action);
                m_applyAsyncResult = m_bootstrapper.BeginApply();
                ShowPage(m_progressPage);
            }
            else if (LaunchAction.Install != m_bootstrapper.Command.Action)
            {
                m_bootstrapper.Detect();
                // A launch action other than Install skips welcome. The ready page's Next stays
                // disabled until HandlePlanComplete enables it.
                m_planAsyncResult = m_bootstrapper.BeginPlan(m_bootstrapper.Command.Action);
                ShowPage(m_readyPage);
            }
            else
            {
                // Detection runs while welcome is shown. HandleDetectComplete enables Next, and
                // HandleWelcomePageNext ends this detect.
                m_detectAsyncResult = m_bootstrapper.BeginDetect();
                ShowPage(m_welcomePage);
            }
        }

        /// <summary>
        ///     Loads the pages that will be controlled by this form/wizard.
        /// </summary>
        protected virtual void LoadPages()
        {
            // Every page must exist before the first ShowPage and before any bootstrapper event is
            // handled. The handlers read fields such as m_finishPage and m_maintenancePage without
            // null checks, and ShowPage silently ignores a null page.
            SetupWelcomePage();
            SetupMaintenancePage();
            SetupLicensePage();
            SetupLocationPage();
            SetupReadyPage();
            SetupProgressPage();
            SetupFinishPage();
            SetupCustomSetupPage();
        }

        private void SetupFinishPage()
        {
            m_finishPage = new FinishPage();
            m_finishPage.SetUiStrings(m_uiStringHelper);
            m_finishPage.BackButton.Enabled = false;
            m_finishPage.CancelButton.Enabled = false;
            // Close raises Closing, and HandleClosing lets it through because the finish page is
            // on top.
            m_finishPage.NextPage += (sender, arg) => { Close(); };
        }

        private void SetupProgressPage()
        {
            m_progressPage = new ProgressPage();
            m_progressPage.SetUiStrings(m_uiStringHelper);
            m_progressPage.ProgressPercentage = 0;
            m_progressPage.StatusString = string.Empty;
            // Every button stays disabled during apply. HandleClosing also refuses to close while
            // this page is on top.
            m_progressPage.NextButton.Enabled = false;
            m_progressPage.BackButton.Enabled = false;
            m_progressPage.CancelButton.Enabled = false;
        }

        private void SetupReadyPage()
        {
            m_readyPage = new ReadyPage();
            m_readyPage.SetUiStrings(m_uiStringHelper);
            // This is refreshed in HandlePlanComplete.
            m_readyPage.ShowShieldIcon = !m_bootstrapper.Elevated;
            // Back is useful only when earlier pages were pushed. Other launch actions make the
            // ready page the first page.
            m_readyPage.BackButton.Enabled = m_bootstrapper.Command.Action == LaunchAction.Install;
            // This is enabled only by a successful HandlePlanComplete.
            m_readyPage.NextButton.Enabled = false;
            m_readyPage.NextPage += HandleReadyPageNext;
            m_readyPage.BackPage += HandlePageback;
            m_readyPage.CancelPage += HandleClosing;
        }

        /// <summary>
        ///     The event that is fired when the ready page's next button is clicked
        /// </summary>
        protected virtual void HandleReadyPageNext(object sender, EventArgs e)
        {
            // This ends the plan begun by whichever page led here, before apply starts. Next is
            // enabled only after plan completes.
            m_bootstrapper.EndPlan(m_planAsyncResult);
            m_applyAsyncResult = m_bootstrapper.BeginApply();
            ShowPage(m_progressPage);
        }

        private void SetupLocationPage()
        {
            // The page starts from the bootstrapper's current install directory.
            m_locationPage = new LocationPage(m_bootstrapper.InstallDirectory);
            m_locationPage.SetUiStrings(m_uiStringHelper);
            m_locationPage.NextPage += HandleLocationPageNext;
            m_locationPage.BackPage += HandlePageback;
            m_locationPage.CancelPage += HandleClosing;
        }

        /// <summary>
        ///     The event that is fired when the location page's next button is clicked, defaulted to selecting install planning.
        /// </summary>
        protected virtual void HandleLocationPageNext(object sender, EventArgs e)
        {
            // This path always plans Install, whatever the launch action was.
            m_planAsyncResult = m_bootstrapper.BeginPlan(LaunchAction.Install);
            m_bootstrapper.InstallDirectory = m_locationPage.InstallDirectory;
            ShowPage(m_readyPage);
        }

        private void SetupLicensePage()
        {
            m_licensePage = new LicensePage();
            m_licensePage.SetUiStrings(m_uiStringHelper);
            m_licensePage.NextPage += HandleLicensePageNext;
            m_licensePage.BackPage += HandlePageback;
            m_licensePage.CancelPage += HandleClosing;
        }

        /// <summary>
        ///     The event that is fired when the license page's next button is clicked.
        /// </summary>
        protected virtual void HandleLicensePageNext(object sender, EventArgs e)
        {
            // The location page plans the install; the ready page's Next waits for that plan.
            ShowPage(m_locationPage);
        }

        private void SetupMaintenancePage()
        {
            m_maintenancePage = new MaintenanceTypePage();
            // Later checks read EnableChangeOption from this page, not from the bootstrapper.
            m_maintenancePage.EnableChangeOption = m_bootstrapper.EnableChangeOption;
            m_maintenancePage.SetUiStrings(m_uiStringHelper);
            m_maintenancePage.NextButton.Enabled = false;
            m_maintenancePage.NextPage += HandleMaintenancePageNext;
            m_maintenancePage.BackPage += HandlePageback;
            m_maintenancePage.CancelPage += HandleClosing;
        }

        /// <summary>
        ///     The event that is fired when the maintenance page's next button is clicked.
        /// </summary>
        protected virtual void HandleMaintenancePageNext(object sender, EventArgs e)
        {
            // Modify goes through feature selection first. HandleCustomSetupPageNext then starts
            // the plan.
            if (m_maintenancePage.PlannedAction == LaunchAction.Modify)
            {
                ShowPage(m_customSetupPage);
                return;
            }

            m_planAsyncResult = m_bootstrapper.BeginPlan(m_maintenancePage.PlannedAction);
            ShowPage(m_readyPage);
        }

        private void SetupWelcomePage()
        {
            m_welcomePage = new WelcomePage();
            m_welcomePage.SetUiStrings(m_uiStringHelper);
            m_welcomePage.BackButton.Enabled = false;
            m_welcomePage.NextButton.Enabled = false;
            m_welcomePage.NextPage += HandleWelcomePageNext;
            m_welcomePage.CancelPage += HandleClosing;
        }

        /// <summary>
        ///     The event that is fired when the welcome page's next button is clicked.
        /// </summary>
        protected virtual void HandleWelcomePageNext(object sender, EventArgs e)
        {
            // This ends the detect started in InstallerWizard_Load before PackageInstallMode is
            // read.
            m_bootstrapper.EndDetect(m_detectAsyncResult);

            switch (m_bootstrapper.PackageInstallMode)
            {
                case PackageInstallMode.Install:
                    ShowPage(m_licensePage);
                    break;

                case PackageInstallMode.Update:
                    // An update that offers change goes through feature selection. Otherwise it
                    // plans Install directly.
                    if (m_maintenancePage.EnableChangeOption)
                    {
                        ShowPage(m_customSetupPage);
                        break;
                    }

                    m_planAsyncResult = m_bootstrapper.BeginPlan(LaunchAction.Install);
                    ShowPage(m_readyPage);
                    break;

                // Maintenance and any other mode go to the maintenance choice.
                default:
                    ShowPage(m_maintenancePage);
                    break;
            }
        }

        private void SetupCustomSetupPage()
        {
            m_customSetupPage = new CustomSetupPage(m_bootstrapper.InstallDirectory);
            m_customSetupPage.SetUiStrings(m_uiStringHelper);
            m_customSetupPage.NextPage += HandleCustomSetupPageNext;
            m_customSetupPage.BackPage += HandlePageback;
            m_customSetupPage.CancelPage += HandleClosing;
        }

        /// <summary>
        ///     The event that is fired when the custom setup page's next button is clicked.
        /// </summary>
        protected virtual void HandleCustomSetupPageNext(object sender, EventArgs e)
        {
            var selectedFeatures = m_customSetupPage.SelectedFeatures;
            // The features are handed over before BeginPlan so the plan can use them.
            m_bootstrapper.SelectedFeatures = selectedFeatures;

            // In Maintenance mode a feature change plans Modify. From Update (or any other mode)
            // it plans Install.
            var action = m_bootstrapper.PackageInstallMode == PackageInstallMode.Maintenance
                ? LaunchAction.Modify
                : LaunchAction.Install;
            m_planAsyncResult = m_bootstrapper.BeginPlan(action);
            m_bootstrapper.InstallDirectory = m_customSetupPage.InstallDirectory;
            ShowPage(m_readyPage);
        }

        private void HandleProgress(object sender, ProgressEventArgs e)
        {
            // Values outside 0..100 are dropped, not clamped, so the bar keeps its last value.
            if (e.OverallPercentage < 0 || e.OverallPercentage > 100)
            {
                return;
            }
            // e is captured and applied later on the UI thread.
            m_uiContext.Post(o => m_progressPage.ProgressPercentage = e.OverallPercentage, null);
        }

        private void HandleActionStarted(object sender, ProgressMessageEventArgs e)
        {
            m_uiContext.Post(o => m_progressPage.StatusString = e.Message, null);
        }

        private void HandleApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            m_uiContext.Post(o =>
            {
                // The flag must be set before Close. The progress page is on top, and without the
                // flag HandleClosing would cancel the close.
                if (e.Restart == ApplyRestart.RestartInitiated)
                {
                    m_restartInitiated = true;
                    Close();
                    return;
                }

                // Zero means success and any other status is an error. Only Uninstall gets the
                // removal wording; Install, Modify and Repair get the install wording.
                if (e.Status == RESULT_SUCCESS)
                {
                    m_finishPage.Title = m_uiStringHelper.GetString("ExitDialogTitle");
                    m_finishPage.Description =
                        m_uiStringHelper.GetString(m_bootstrapper.PlannedAction == LaunchAction.Uninstall
                            ? "ExitDialogRemoveDescription"
                            : "ExitDialogInstallDescription");
                }
                else
                {
                    m_finishPage.Title = m_uiStringHelper.GetString("FatalErrorTitle");
                    m_finishPage.Description = m_uiStringHelper.GetString("FatalErrorDescription1") +
                                               Environment.NewLine +
                                               Environment.NewLine +
                                               m_uiStringHelper.GetString("InstallerErrorMessage");
                }

                ShowPage(m_finishPage);
            }, null);
        }

        private void HandlePlanComplete(object sender, PlanCompleteEventArgs e)
        {
            m_uiContext.Post(o =>
            {
                // A failed plan jumps to the finish page, and the ready page's Next stays
                // disabled.
                if (e.Status != RESULT_SUCCESS)
                {
                    m_finishPage.Title = m_uiStringHelper.GetString("FatalErrorTitle");
                    m_finishPage.Description = m_uiStringHelper.GetString("FatalErrorDescription1") +
                                               Environment.NewLine +
                                               Environment.NewLine +
                                               m_uiStringHelper.GetString("InstallerErrorMessage");
                    ShowPage(m_finishPage);
                    return;
                }
                m_readyPage.NextButton.Enabled = true;
                m_readyPage.ShowShieldIcon = !m_bootstrapper.Elevated;
                // Each case sets both the ready text and the progress text, because nothing else
                // updates the progress page's title before apply. Any other action keeps the
                // earlier text.
                switch (m_bootstrapper.PlannedAction)
                {
                    case LaunchAction.Install:
                        if (m_bootstrapper.PackageInstallMode == PackageInstallMode.Update)
                        {
                            m_readyPage.DetailDescription = m_uiStringHelper.GetString("VerifyReadyDlgUpdateText");
                            m_readyPage.NextButton.Text = m_uiStringHelper.GetString("VerifyReadyDlgUpdate");
                            m_readyPage.Title = m_uiStringHelper.GetString("VerifyReadyDlgUpdateTitle");

                            m_progressPage.StatusDescription =
                                m_uiStringHelper.GetString("ProgressDlgTextUpdating");
                            m_progressPage.Title = m_uiStringHelper.GetString("ProgressDlgTitleUpdating");
                        }
                        else
                        {
                            m_readyPage.DetailDescription = m_uiStringHelper.GetString("VerifyReadyDlgInstallText");
                            m_readyPage.NextButton.Text = m_uiStringHelper.GetString("VerifyReadyDlgInstall");
                            m_readyPage.Title = m_uiStringHelper.GetString("VerifyReadyDlgInstallTitle");

                            m_progressPage.StatusDescription =
                                m_uiStringHelper.GetString("ProgressDlgTextInstalling");
                            m_progressPage.Title = m_uiStringHelper.GetString("ProgressDlgTitleInstalling");
                        }

                        break;
                    case LaunchAction.Modify:
                        m_readyPage.DetailDescription = m_uiStringHelper.GetString("VerifyReadyDlgChangeText");
                        m_readyPage.NextButton.Text = m_uiStringHelper.GetString("VerifyReadyDlgChange");
                        m_readyPage.Title = m_uiStringHelper.GetString("VerifyReadyDlgChangeTitle");

                        m_progressPage.StatusDescription = m_uiStringHelper.GetString("ProgressDlgTextChanging");
                        m_progressPage.Title = m_uiStringHelper.GetString("ProgressDlgTitleChanging");

                        break;
                    case LaunchAction.Repair:
                        m_readyPage.DetailDescription = m_uiStringHelper.GetString("VerifyReadyDlgRepairText");
                        m_readyPage.NextButton.Text = m_uiStringHelper.GetString("VerifyReadyDlgRepair");
                        m_readyPage.Title = m_uiStringHelper.GetString("VerifyReadyDlgRepairTitle");

                        m_progressPage.StatusDescription = m_uiStringHelper.GetString("ProgressDlgTextRepairing");
                        m_progressPage.Title = m_uiStringHelper.GetString("ProgressDlgTitleRepairing");

                        break;
                    case LaunchAction.Uninstall:
                        m_readyPage.DetailDescription = m_uiStringHelper.GetString("VerifyReadyDlgRemoveText");
                        m_readyPage.NextButton.Text = m_uiStringHelper.GetString("VerifyReadyDlgRemove");
                        m_readyPage.Title = m_uiStringHelper.GetString("VerifyReadyDlgRemoveTitle");
                        m_progressPage.StatusDescription = m_uiStringHelper.GetString("ProgressDlgTextRemoving");
                        m_progressPage.Title = m_uiStringHelper.GetString("ProgressDlgTitleRemoving");
                        break;
                    default:
                        break;
                }
            }, null);
        }

        /// <summary>
        ///     Handles the event that is raised when the bootstrapper reports that detection is complete
        /// </summary>
        /// <param name="sender">The sender of this event</param>
        /// <param name="e">The arguments for detect complete</param>
        protected virtual void HandleDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            m_uiContext.Post(o =>
            {
                // A failed detect shows the error on the finish page, whose Next closes the
                // wizard.
                if (e.Status != RESULT_SUCCESS)
                {
                    m_finishPage.Title = m_uiStringHelper.GetString("FatalErrorTitle");
                    m_finishPage.Description = m_uiStringHelper.GetString("FatalErrorDescription1") +
                                               Environment.NewLine +
                                               Environment.NewLine +
                                               m_uiStringHelper.GetString("InstallerErrorMessage");
                    ShowPage(m_finishPage);
                    m_welcomePage.NextButton.Enabled = true;
                    return;
                }
                // For Maintenance, the wording depends on whether the change option is offered.
                if (m_bootstrapper.PackageInstallMode == PackageInstallMode.Maintenance)
                {
                    m_welcomePage.Title = m_uiStringHelper.GetString("MaintenanceWelcomeDlgTitle");
                    var descriptionString = m_maintenancePage.EnableChangeOption
                        ? "MaintenanceWelcomeDlgDescription"
                        : "MaintenanceWelcomeDlgDescriptionRepairAndUninstall";
                    m_welcomePage.Description = m_uiStringHelper.GetString(descriptionString);
                }
                else if (m_bootstrapper.PackageInstallMode == PackageInstallMode.Update)
                {
                    m_welcomePage.Title = m_uiStringHelper.GetString("WelcomeDlgTitle");
                    m_welcomePage.Description = m_uiStringHelper.GetString("WelcomeUpdateDlgDescriptionUpdate");
                }
                else if (m_bootstrapper.PackageInstallMode == PackageInstallMode.Install)
                {
                    m_welcomePage.Title = m_uiStringHelper.GetString("WelcomeDlgTitle");
                    m_welcomePage.Description = m_uiStringHelper.GetString("WelcomeDlgDescription");
                }
                else
                {
                    // Any mode not handled above gets the preparing text.
                    m_welcomePage.Title = m_uiStringHelper.GetString("PrepareDlgTitle");
                    m_welcomePage.Description = m_uiStringHelper.GetString("PrepareDlgDescription");
                }

                m_welcomePage.NextButton.Enabled = true;
            }, null);
        }

        /// <summary>
        ///     Makes the given page the currently visible page.
        /// </summary>
        /// <param name="page">The page to be navigated to and displayed</param>
        protected void ShowPage(PageBase page)
        {
            // A null page is ignored, so an unset page field makes navigation do nothing.
            if (page == null)
            {
                return;
            }

            // Only the top page is kept in Controls. Its EnabledChanged subscription moves with
            // it, so only the visible page drives AcceptButton.
            if (m_pages.Count > 0)
            {
                Controls.Remove(m_pages.Peek());
                m_pages.Peek().NextButton.EnabledChanged -= UpdateAcceptButton;
            }

            Controls.Add(page);
            m_pages.Push(page);

            page.NextButton.EnabledChanged += UpdateAcceptButton;
            // This syncs AcceptButton and focus at once, without waiting for an EnabledChanged
            // event.
            UpdateAcceptButton(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Hides the current page and shows the previous page.
        /// </summary>
        protected void GoBack()
        {
            if (m_pages.Count <= 0)
            {
                return;
            }

            var current = m_pages.Pop();
            Controls.Remove(current);
            current.NextButton.EnabledChanged -= UpdateAcceptButton;

            // If the popped page was the only one, nothing is shown. A later Peek on the empty
            // stack throws InvalidOperationException.
            if (m_pages.Count == 0)
            {
                return;
            }

            var newPage = m_pages.Peek();
            Controls.Add(newPage);
            newPage.NextButton.EnabledChanged += UpdateAcceptButton;
            UpdateAcceptButton(this, EventArgs.Empty);
        }

        private void UpdateAcceptButton(object sender, EventArgs e)
        {
            var currentPage = m_pages.Peek();
            // Enter clicks the visible page's Next.
            AcceptButton = currentPage.NextButton;
            currentPage.Focus();
            if (!currentPage.NextButton.Enabled)
            {
                return;
            }

            // A focused button takes Enter itself, so focus moves to Next. Non-button controls
            // such as text boxes keep focus, and a disabled Next leaves focus alone.
            var focusedButton = FindFocusedControl(currentPage) as Button;
            if (focusedButton == null || focusedButton == currentPage.NextButton)
            {
                return;
            }

            currentPage.NextButton.Focus();
        }

        private static Control FindFocusedControl(IContainerControl container)
        {
            // This follows nested ActiveControl links to the innermost focused control. It returns
            // null when nothing is active.
            Control control = null;
            while (container != null)
            {
                control = container.ActiveControl;
                container = control as IContainerControl;
            }
            return control;
        }

        /// <summary>
        ///     Initializes the Form
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text = m_uiStringHelper.GetString("WelcomeDlg_Title");
            // This is attached after Load has shown the first page, so the Peek in HandleClosing
            // has a page to read.
            Closing += HandleClosing;
        }

        /// <summary>
        ///     The event that is fired by a page when peforming a backwards navigation
        /// </summary>
        protected void HandlePageback(object sender, EventArgs e)
        {
            GoBack();
        }

        /// <summary>
        ///     The event that is fired when someone attempts to close/cancel the form
        /// </summary>
        protected void HandleClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var currentPage = m_pages.Peek();
            // Only the finish page or a restart under way lets the window close. Every other case
            // ends with the close refused.
            if (!ReferenceEquals(currentPage, m_finishPage) && !m_restartInitiated)
            {
                // Unless the installation is in progress, ask whether to cancel.
                if (!ReferenceEquals(currentPage, m_progressPage))
                {
                    var results = MessageBox.Show(m_uiStringHelper.GetString("CancelDlgText"),
                        m_uiStringHelper.GetString("CancelDlg_Title"),
                        MessageBoxButtons.YesNo);
                    if (results == DialogResult.Yes)
                    {
                        // Yes does not close the form directly. It moves to the finish page, whose
                        // Next closes it.
                        ShowPage(m_finishPage);
                    }
                }

                // This is also set on the progress page, which gets no prompt, so the window
                // cannot be closed during apply.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Dispose method to dispose of the resources of the form
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // InstallerWizard
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(490, 351);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Name = "InstallerWizard";
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout(false);
        }
    }
}
