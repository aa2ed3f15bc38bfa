/*
 * Fills the general tab with the agent's configured settings and live status, and wires the
 * configure, diagnostics, options and help actions. RetrieveData reads AgentSettings, looks up the
 * configured installation's name, checks the Windows service state, then writes every value to the
 * labels and text boxes. Both the Load handler and the configure button request a refresh through
 * InvokeRetrieveData, the button doing so after the wizard closes. Errors during a refresh raise a
 * warning box only when their message differs from the previous one, which m_lastErrorMessage
 * tracks across refreshes. Diagnostics run inside a dialog's Load handler; any failure is carried
 * out of the dialog and reported after it closes.
 */
extern alias audit;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.PropertyPage;
using audit::Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.PropertyPages.Options;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Properties;
using Zalmevik.DirectAudit.Configuration.Wizards.ConfigureAgent;
using System;
using System.IO;
using System.Windows.Forms;

namespace Zalmevik.DirectAudit.Configuration.Dialogs
{
    /// <summary>
    /// User control for displaying the agent configuration panel.
    /// </summary>
    public partial class AgentControlPanel : ControlPanel
    {
        /// <summary>
        /// Message of the last warning shown; an error is only shown again when its message differs
        /// from this.
        /// </summary>
        private string m_lastErrorMessage;

        /// <summary>
        /// Raw description last applied, compared on each refresh so the rich text box is rewritten
        /// only when the text changes; it starts null, so even an empty first description differs
        /// and is applied.
        /// </summary>
        private string m_lastStatusDescription;

        /// <summary>
        /// The base class receives the agent's registry key.
        /// </summary>
        public AgentControlPanel() : base(RegistrySchema.Agent.AGENT_REG_KEY)
        {
            InitializeComponent();
            ServiceName = AgentSettings.ServiceName;
        }

        /// <summary>
        /// Optional hook given the diagnostics failure; if it throws, that new exception's message
        /// is shown instead of the original one.
        /// </summary>
        public Action<Exception> AdditionalDiagnosticsCheck { get; set; }

        #region ControlPanel Overrides

        protected override bool HideServicePanel
        {
            get
            {
                // The service panel stays visible only when the current Windows user passes
                // UserCanStopAgent; every other user gets it hidden.
                StopAgentHelper checker = new StopAgentHelper();
                System.Security.Principal.WindowsIdentity currentUser = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (checker.UserCanStopAgent(currentUser))
                {
                    return false;
                }

                return true;
            }
        }

        protected override string LoggerServiceName
        {
            get { return AgentLogSettings.ServiceName; }
        }

        protected override string LoggerLogFile
        {
            get { return AgentLogSettings.LogFile; }
        }

        protected override string SaveLogFile
        {
            // File name pattern for saved logs, with four placeholders.
            get { return "DirectAuditAgent_{0}_{1}_{2}_{3}.log"; }
        }

        protected override void RetrieveData()
        {
            try
            {
                // Despite its name, this ends up holding the configured installation's display
                // text: its name, NOT_CONFIGURED when the lookup returns null, or NOT_AVAILABLE
                // when the lookup throws.
                string notConfigured = Resources.NOT_CONFIGURED;

                // Color Quality 
                string colorQuality;
                // Both 15 and 16 bits per pixel show the 16 bpp text; any format not listed here
                // shows the native text.
                switch (AgentSettings.MaxFormat)
                {
                    case Wash.WashContract.CaptureContract.PixelFormat.PIXEL_8_BPP:
                        colorQuality = Resources.AGENT_COLOR_8BPP;
                        break;
                    case Wash.WashContract.CaptureContract.PixelFormat.PIXEL_15_BPP:
                    case Wash.WashContract.CaptureContract.PixelFormat.PIXEL_16_BPP:
                        colorQuality = Resources.AGENT_COLOR_16BPP;
                        break;
                    case Wash.WashContract.CaptureContract.PixelFormat.PIXEL_32_BPP:
                        colorQuality = Resources.AGENT_COLOR_32BPP;
                        break;
                    default:
                        colorQuality = Resources.AGENT_COLOR_NATIVE;
                        break;
                }

                // Size 
                string size = Diagnose.OffLineStorageSize;

                // Spool location
                string spoolLocation = AgentSettings.SpoolDir;

                // Retrieve the data from the agent.
                try
                {
                    // Errors from this lookup are caught here so that the rest of the panel is
                    // still filled in.
                    var installation = GetInstallation(AgentSettings.InstallationId, AgentSettings.SecuredInstallation);
                    notConfigured = installation == null ? Resources.NOT_CONFIGURED : installation.Name;
                }
                catch (Exception ex)
                {
                    notConfigured = Resources.NOT_AVAILABLE;
                    if (m_lastErrorMessage != ex.Message)
                    {
                        m_lastErrorMessage = ex.Message;
                        Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ex.Message);
                    }
                }

                string currentInstallation = AgentSettings.CurrentInstallation;
                string currentAuditStore = AgentSettings.CurrentAuditStore;
                string currentCollector = AgentSettings.CurrentCollector;
                // When the installation lookup failed, the current collector is shown as not
                // available as well.
                if (notConfigured.Equals(Resources.NOT_AVAILABLE))
                {
                    currentCollector = Resources.NOT_AVAILABLE;
                }

                Service service = new Service(AgentSettings.ServiceName);
                AgentState currentStatus;
                // A stopped service forces the Stopped state whatever the settings report;
                // otherwise the state stored in the settings is shown.
                if (service.Status == ServiceStatus.Stopped)
                {
                    currentStatus = AgentState.Stopped;
                }
                else
                {
                    currentStatus = AgentSettings.CurrentState;
                }

                string currentStatusDesc = AgentSettings.CurrentStateDescription;

                Log.Verbose("Color quality: {0}", colorQuality);
                Log.Verbose("Storage size: {0}", size);
                Log.Verbose("Configured installation: {0}", notConfigured);
                Log.Verbose("Current installation: {0}", currentInstallation);
                Log.Verbose("Current Audit Store: {0}", currentAuditStore);
                Log.Verbose("Current collector: {0}", currentCollector);
                Log.Verbose("Current status: {0}", currentStatus);
                Log.Verbose("Current status description: {0}", currentStatusDesc);

                // Only Stopped counts as not running; this flag is passed to StringOrNA with each
                // current value and blanks the status description.
                bool currentStatusNotRunning = (currentStatus == AgentState.Stopped);

                // Set values to controls
                m_colorQuality.Text = colorQuality;
                m_size.Text = size;
                m_spoolLocation.Text = spoolLocation;
                m_configuredInstallation.Text = notConfigured;
                m_currentInstallation.Text = StringOrNA(currentStatusNotRunning, currentInstallation);
                m_currentCollector.Text = StringOrNA(currentStatusNotRunning, currentCollector);
                m_currentAuditStore.Text = StringOrNA(currentStatusNotRunning, currentAuditStore);
                m_status.Text = currentStatus.EnumToString();
                // For example, when the agent stops after showing "Connected", desc becomes empty,
                // differs from the stored text, and the box is cleared.
                string desc = currentStatusNotRunning ? string.Empty : currentStatusDesc;
                if (desc != m_lastStatusDescription)
                {
                    // Customize the status description for old collector
                    if (desc != null
                        && desc.StartsWith(Resources.AGENT_STATUS_DESC_UPGRADE_COLLECTOR_START)
                        && desc.EndsWith(Resources.AGENT_STATUS_DESC_UPGRADE_COLLECTOR_END))
                    {
                        Log.Warning(desc);
                        m_statusDescription.Text = Resources.AGENT_STATUS_DESC_UPGRADE_COLLECTOR;
                        Log.Warning(Resources.AGENT_STATUS_DESC_UPGRADE_COLLECTOR);
                    }
                    else
                    {
                        m_statusDescription.Text = desc;
                    }
                    m_lastStatusDescription = desc;
                }
            }
            catch (Exception ex)
            {
                // Controls set before the failure keep their new values; the same message is never
                // shown twice in a row.
                if (m_lastErrorMessage != ex.Message)
                {
                    m_lastErrorMessage = ex.Message;
                    Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ex.Message);
                }
            }
        }

        protected override string ExportSetting()
        {
            return AgentSettings.Export();
        }

        protected override void ConfigureSetting()
        {
            // The wizard is disposed once ShowWizard returns; m_isServerCore comes from the base
            // class.
            using (Wizard wizard = new Wizard())
            {
                wizard.IsServerCore = m_isServerCore;
                wizard.ShowWizard();
            }
        }

        protected override void ShowDiagnostics()
        {
            // The cursor is not restored in this method.
            Cursor.Current = Cursors.AppStarting;
            using (Diagnose diagnose = new Diagnose(DiagnoseType.Agent))
            {
                try
                {
                    Exception checkError = null;
                    using (var diagnoseForm = new DiagnoseAgent())
                    {
                        // Diagnostics run once the dialog is loaded; a failure is stored and the
                        // dialog closed, so the error is raised again only after ShowDialog
                        // returns and is handled by the outer catch.
                        diagnoseForm.Load += (obj, evt) =>
                        {
                            try
                            {
                                string location = Path.GetDirectoryName(Application.ExecutablePath);
                                diagnose.ShowDiagnostics(location, true);
                            }
                            catch (Exception e)
                            {
                                checkError = e;
                                var form = obj as Form;
                                if (form != null)
                                {
                                    form.Close();
                                }
                            }
                        };
                        // Blocks until the dialog closes, either by the user or by the Load
                        // handler after a failure.
                        diagnoseForm.ShowDialog();
                    }
                    if (checkError != null)
                    {
                        throw checkError;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Show agent diagnostics error: {0}", ex);
                    if (AdditionalDiagnosticsCheck != null)
                    {
                        try
                        {
                            // The hook can inspect the failure; whatever it throws replaces ex for
                            // the message below.
                            AdditionalDiagnosticsCheck.Invoke(ex);
                        }
                        catch (Exception error)
                        {
                            ex = error;
                        }
                    }
                    // The error box appears after the failure has been logged, and the hook has
                    // run if one is set.
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(ex.Message);
                }
            }
        }

        protected override void ShowOptions()
        {
            ServiceLogSettingPage logPage = null;
            try
            {
                logPage = new ServiceLogSettingPage(ServiceLogSettingPage.ServiceType.AgentService);
                logPage.IsServerCore = m_isServerCore;
                NormalPropertyPages pages = new NormalPropertyPages(this, Resources.OPTIONS_TITLE, true);
                pages.AddPage(logPage);
                pages.Show();
            }
            finally
            {
                // The log page is disposed even if building or showing the pages throws.
                logPage?.Dispose();
            }
        }

        #endregion

        private void AgentControlPanel_Load(object sender, EventArgs e)
        {
            // The designer skips reading settings and refreshing.
            if (!DesignMode)
            {
                InvokeRetrieveData();
                // The configure button is enabled only when the settings allow changes.
                AllowConfigure = AgentSettings.AllowModify;
            }
        }

        private bool AllowConfigure
        {
            get { return m_configureButton.Enabled; }
            set { m_configureButton.Enabled = value; }
        }

        private void m_configureButton_Click(object sender, EventArgs e)
        {
            ConfigureSetting();
            // Refreshes so that any changes made in the wizard appear straight away.
            InvokeRetrieveData();
        }

        private void AgentControlPanel_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            string topic = string.Empty;
            // Only the general and advanced tabs have help topics; on any other tab the event is
            // left unhandled.
            if (SelectedTab == m_generalPage)
            {
                topic = "DA-AdGd_D_Agent_CPnl_GenTab.html";
            }
            else if (SelectedTab == m_advancedPage)
            {
                topic = "Agent_CP_T_Troubleshoot.html";
            }

            if (!string.IsNullOrEmpty(topic))
            {
                HelpUtils.ShowHelp(this, topic);
                hlpevent.Handled = true;
            }
        }
    }
}
