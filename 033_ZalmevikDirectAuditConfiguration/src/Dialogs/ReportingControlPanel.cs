/*
 * Shows a Windows Forms control panel for the reporting service, built on ControlPanel with the
 * audit server registry key. On load, the panel calls InvokeRetrieveData and enables the configure
 * button according to AuditServerSettings.AllowModify. RetrieveData combines the stored settings,
 * the configured installation and a live query of the service status, then writes the results into
 * the General tab controls. The other overrides export the settings, run the configuration wizard,
 * show diagnostics and options, and write audit trail entries after start, stop or restart. Two
 * fields remember the last status description and the last error message, so repeated refreshes
 * skip unchanged text and repeated warnings.
 */
extern alias gateway;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.PropertyPages.Options;
using static Zalmevik.DirectAudit.Configuration.Controls.ServicePanel;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Configuration.Wizards.ConfigureReporting;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Installation = Zalmevik.DirectAudit.Common.Logic.Api.AD.Installation;
using ManagementDatabase = Zalmevik.DirectAudit.Common.Logic.Api.AD.ManagementDatabase;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Configuration.Dialogs
{
    using AuditTrail = Zalmevik.DirectAudit.Common.Logic.AuditTrail;

    /// <summary>
    /// This is the Control Panel of Reporting Service
    /// </summary>
    public class ReportingControlPanel : ControlPanel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ReportingControlPanel() : base(RegistrySchema.AuditServer.AUDITSERVER_REG_KEY)
        {
            InitializeComponent();

            // RetrieveData queries the live status of the service under this same name.
            this.ServiceName = AuditServerSettings.ReportingServiceName;
        }

        /// <summary>
        /// Retrieve the settings from database and show it in related controls
        /// </summary>
        protected override void RetrieveData()
        {
            try
            {
                // A null result is a valid outcome here and is shown as the NOT_CONFIGURED
                // resource text rather than treated as an error.
                Installation installation = GetInstallation(
                    AuditServerSettings.InstallationId,
                    AuditServerSettings.SecuredInstallation);

                string configuredInstallation =
                    installation != null ? installation.Name : Properties.Resources.NOT_CONFIGURED;
                string currentInstallation = AuditServerSettings.CurrentInstallation;
                // A live RUNNING status takes priority over the stored state. For example, if the
                // settings store a failed state but the service reports RUNNING, the panel shows
                // Running. For any other service status, the stored state is used as is.
                var currentReportingEngineState = new Service(AuditServerSettings.ReportingServiceName).Status == ServiceStatus.RUNNING
                    ? ReportingEngineState.Running
                    : AuditServerSettings.CurrentReportingEngineState;
                string currentReportingEngineStateDescription =
                    AuditServerSettings.CurrentReportingEngineStateDescription;
                string lastSynced = AuditServerSettings.LastSynced;
                string currentReportingDatabaseServer = AuditServerSettings.CurrentReportingDatabaseServer;
                string currentReportingDatabaseName = AuditServerSettings.CurrentReportingDatabaseName;
                var securitySqlAuthType = AuditServerSettings.IsUseSqlAuthentication
                    ? Properties.Resources.REPORTING_CONFIG_SQL_AUTHENTICATION
                    : Properties.Resources.REPORTING_CONFIG_WIN_AUTHENTICATION;

                Log.Verbose("Configured installation: {0}", configuredInstallation);
                Log.Verbose("Current installation: {0}", currentInstallation);
                Log.Verbose("Current reporting database server: {0}", currentReportingDatabaseServer);
                Log.Verbose("Current reporting database name: {0}", currentReportingDatabaseName);
                Log.Verbose("SQL Auth type: {0}", securitySqlAuthType);
                Log.Verbose("Current status: {0}", currentReportingEngineState);
                Log.Verbose("Current status description: {0}", currentReportingEngineStateDescription);
                Log.Verbose("Last synced: {0}", lastSynced);

                // This flag is passed to StringOrNA for the current installation and database, and
                // it blanks the status description below.
                bool isRunning = currentReportingEngineState == ReportingEngineState.Running;

                this.m_configuredInstallation.Text = configuredInstallation;
                this.m_currentInstallation.Text = this.StringOrNA(isRunning, currentInstallation);

                string bindingInfo = null;
                // bindingInfo stays null if there is no installation or it has no databases;
                // otherwise the first database's value is used.
                if (installation != null && installation.ManagementDatabases != null)
                {
                    // There is only one database for each installation at this time
                    foreach (ManagementDatabase database in installation.ManagementDatabases)
                    {
                        bindingInfo = database.BindingInfo;
                        break;
                    }
                }

                this.m_currentDatabase.Text = this.StringOrNA(isRunning, bindingInfo);

                this.m_authenticationType.Text = securitySqlAuthType;

                this.m_status.Text = currentReportingEngineState.EnumToString();

                // While running, the description is blanked so an old failure text does not linger
                // next to a RUNNING status.
                string statusDescription = isRunning
                    ? String.Empty
                    : currentReportingEngineStateDescription;
                // The description box is written only when the text differs from what this panel
                // last put there, so an unchanged refresh leaves the control untouched.
                if (statusDescription != this.m_lastStatusDescription)
                {
                    this.m_statusDescription.Text = statusDescription;
                    this.m_lastStatusDescription = statusDescription;
                }
            }
            catch (Exception exception)
            {
                // A warning box appears only when the message differs from the last one shown.
                // Because nothing here clears m_lastErrorMessage, a repeat of that same message is
                // not shown again, even after successful refreshes in between.
                if (this.m_lastErrorMessage != exception.Message)
                {
                    this.m_lastErrorMessage = exception.Message;
                    MessageBox.ShowWarning(exception.Message);
                }
            }
        }

        /// <summary>
        /// Export the settings
        /// </summary>
        protected override string ExportSetting()
        {
            // Export is handled by AuditServerSettings, and its returned string is passed to the
            // caller.
            return AuditServerSettings.Export();
        }

        /// <summary>
        /// Configure the settings of Reporting Service
        /// </summary>
        protected override void ConfigureSetting()
        {
            // The using block disposes the wizard once ShowWizard returns.
            using (var wizard = new Wizard())
            {
                wizard.ShowWizard();
            }
        }

        /// <summary>
        /// Show the diagnostics of Reporting Service
        /// </summary>
        protected override void ShowDiagnostics()
        {
            // The cursor shows that work is starting before the diagnostics objects are created
            // and the dialog opens.
            Cursor.Current = Cursors.AppStarting;
            using (var diagnose = new Diagnose(DiagnoseType.ReportingService))
            {
                try
                {
                    using (var diagnostics = new DiagnoseAuditManagementServer())
                    {
                        // Diagnostics start from the dialog's Load event, so they run once the
                        // dialog is loading. They use the directory of the running executable and
                        // pass false as the second argument.
                        diagnostics.Load += (sender, e) => diagnose.ShowDiagnostics(Path.GetDirectoryName(Application.ExecutablePath), false);
                        diagnostics.ShowDialog();
                    }
                }
                catch (Exception exception)
                {
                    // A failure is both logged and reported to the user; the outer using still
                    // disposes the Diagnose object.
                    Log.Error("Failed to show AMS diagnostics. {0}", exception.Message);
                    MessageBox.ShowError(exception.Message);
                }
            }
        }

        /// <summary>
        /// Show the specific options for reporting service
        /// </summary>
        protected override void ShowOptions()
        {
            // The page is declared outside the try so the finally block can dispose it even if
            // building or showing the property pages throws.
            ServiceLogSettingPage page = null;
            try
            {
                page = new ServiceLogSettingPage(ServiceLogSettingPage.ServiceType.ReportingService);
                var propertyPages = new NormalPropertyPages(this, Properties.Resources.OPTIONS_TITLE, true);
                propertyPages.AddPage(page);
                propertyPages.Show();
            }
            finally
            {
                if (page != null)
                {
                    page.Dispose();
                }
            }
        }

        /// <summary>
        /// Callback function after service status changing is done
        /// </summary>
        protected override void StatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Each outcome, success or failure, is mapped to one audit trail call per start, stop
            // or restart. Any other ControlType records nothing. The installation name comes from
            // the label text, so it may be the NOT_CONFIGURED text.
            if (e.Error == null)
            {
                if (e.Type == ControlType.Start)
                {
                    AuditTrail.NotifyStartedAuditManagementService(this.m_configuredInstallation.Text, Environment.MachineName);
                }
                else if (e.Type == ControlType.Stop)
                {
                    AuditTrail.NotifyStoppedAuditManagementService(this.m_configuredInstallation.Text, Environment.MachineName);
                }
                else if (e.Type == ControlType.Restart)
                {
                    AuditTrail.NotifyRestartedAuditManagementService(this.m_configuredInstallation.Text, Environment.MachineName);
                }
            }
            else
            {
                if (e.Type == ControlType.Start)
                {
                    AuditTrail.NotifyFailedToStartAuditManagementService(this.m_configuredInstallation.Text, Environment.MachineName, e.Error.Message);
                }
                else if (e.Type == ControlType.Stop)
                {
                    AuditTrail.NotifyFailedToStopAuditManagementService(this.m_configuredInstallation.Text, Environment.MachineName, e.Error.Message);
                }
                else if (e.Type == ControlType.Restart)
                {
                    AuditTrail.NotifyFailedToRestartAuditManagementService(this.m_configuredInstallation.Text, Environment.MachineName, e.Error.Message);
                }
            }
        }

        private void ReportingServiceControlPanel_Load(object sender, EventArgs e)
        {
            // The DesignMode check keeps the designer from reading settings or querying the
            // service.
            if (!this.DesignMode)
            {
                this.InvokeRetrieveData();

                this.AllowConfigure = AuditServerSettings.AllowModify;
            }
        }

        /// <summary>
        /// The property has no separate state of its own and simply reads and writes the configure
        /// button's Enabled flag.
        /// </summary>
        private bool AllowConfigure
        {
            get
            {
                return this.m_configureButton.Enabled;
            }
            set
            {
                this.m_configureButton.Enabled = value;
            }
        }

        /// <summary>
        /// Refreshing after the wizard closes shows any settings it changed.
        /// </summary>
        private void m_configureButton_Click(object sender, EventArgs e)
        {
            this.ConfigureSetting();
            this.InvokeRetrieveData();
        }

        private void ReportingControlPanel_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            string helpFile = string.Empty;
            // The help page is chosen by the selected tab. On any other tab, helpFile stays empty
            // and the event is left unhandled.
            if (this.SelectedTab == this.m_generalPage)
            {
                helpFile = "MgmtSvr_CP_GenTab.html";
            }
            else if (this.SelectedTab == this.m_advancedPage)
            {
                helpFile = "MgmtSvr_CP_Troublehoot.html";
            }

            // Handled is set only when a page was shown, so unmatched requests fall through to
            // default help handling.
            if (!string.IsNullOrEmpty(helpFile))
            {
                HelpUtils.ShowHelp(this, helpFile);
                hlpevent.Handled = true;
            }
        }

        /// <summary>
        /// The designer components container is disposed before the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReportingControlPanel));
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_authenticationType = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.m_configureButton = new System.Windows.Forms.Button();
            this.m_configuredInstallation = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_currentDatabase = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_status = new System.Windows.Forms.Label();
            this.m_statusDescription = new System.Windows.Forms.RichTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_currentInstallation = new System.Windows.Forms.Label();
            this.m_generalPage.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.groupBox3);
            this.m_generalPage.Controls.Add(this.groupBox4);
            resources.ApplyResources(this.m_generalPage, "m_generalPage");
            this.m_generalPage.Controls.SetChildIndex(this.groupBox4, 0);
            this.m_generalPage.Controls.SetChildIndex(this.groupBox3, 0);
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.m_authenticationType);
            this.groupBox4.Controls.Add(this.label6);
            this.groupBox4.Controls.Add(this.m_configureButton);
            this.groupBox4.Controls.Add(this.m_configuredInstallation);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // m_authenticationType
            // 
            resources.ApplyResources(this.m_authenticationType, "m_authenticationType");
            this.m_authenticationType.Name = "m_authenticationType";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // m_configureButton
            // 
            resources.ApplyResources(this.m_configureButton, "m_configureButton");
            this.m_configureButton.Name = "m_configureButton";
            this.m_configureButton.UseVisualStyleBackColor = true;
            this.m_configureButton.Click += new System.EventHandler(this.m_configureButton_Click);
            // 
            // m_configuredInstallation
            // 
            resources.ApplyResources(this.m_configuredInstallation, "m_configuredInstallation");
            this.m_configuredInstallation.Name = "m_configuredInstallation";
            this.m_configuredInstallation.UseMnemonic = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.m_currentDatabase);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.m_status);
            this.groupBox3.Controls.Add(this.m_statusDescription);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.m_currentInstallation);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // m_currentDatabase
            // 
            resources.ApplyResources(this.m_currentDatabase, "m_currentDatabase");
            this.m_currentDatabase.Name = "m_currentDatabase";
            this.m_currentDatabase.ReadOnly = true;
            this.m_currentDatabase.TabStop = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_status
            // 
            resources.ApplyResources(this.m_status, "m_status");
            this.m_status.Name = "m_status";
            this.m_status.UseMnemonic = false;
            // 
            // m_statusDescription
            // 
            this.m_statusDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_statusDescription, "m_statusDescription");
            this.m_statusDescription.Name = "m_statusDescription";
            this.m_statusDescription.ReadOnly = true;
            this.m_statusDescription.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_currentInstallation
            // 
            resources.ApplyResources(this.m_currentInstallation, "m_currentInstallation");
            this.m_currentInstallation.Name = "m_currentInstallation";
            this.m_currentInstallation.UseMnemonic = false;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Icon = Zalmevik.DirectAudit.Configuration.Properties.Resources.reporting_control_panel;
            this.Name = "ReportingControlPanel";
            this.Load += new EventHandler(ReportingServiceControlPanel_Load);
            this.HelpRequested += new HelpEventHandler(ReportingControlPanel_HelpRequested);
            this.m_generalPage.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Holds the last exception message shown by RetrieveData and is used to suppress a
        /// repeated identical warning.
        /// </summary>
        private string m_lastErrorMessage;
        /// <summary>
        /// Holds the last description written to m_statusDescription. It starts null, so the first
        /// refresh always writes the text, even when that text is empty.
        /// </summary>
        private string m_lastStatusDescription;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button m_configureButton;
        /// <summary>
        /// Besides being displayed, this label's text serves as the installation name in the audit
        /// trail calls in StatusChanged.
        /// </summary>
        private System.Windows.Forms.Label m_configuredInstallation;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RichTextBox m_statusDescription;
        private System.Windows.Forms.Label m_status;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label m_currentInstallation;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// This read-only TextBox shows the first management database's binding info, or the result
        /// of StringOrNA when no binding info is found.
        /// </summary>
        private System.Windows.Forms.TextBox m_currentDatabase;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label m_authenticationType;
    }
}
