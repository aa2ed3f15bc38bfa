/*
 * A Windows Forms control panel for the collector service. It shows the configured installation,
 * port numbers and authentication type alongside the values the running service reports as
 * current, and its status. Its Load handler fills the panel through InvokeRetrieveData and then
 * enables or disables the Configure button from CollectorSettings.AllowModify. The Configure
 * button runs a wizard and then refreshes the panel. Start, stop and restart results arriving
 * through StatusChanged are written to the audit trail, using the installation name last shown.
 * Two fields hold the last warning and status text so that repeated refreshes neither repeat
 * dialogs nor rewrite unchanged text.
 */
extern alias audit;
using System;
using System.Windows.Forms;
using System.IO;
using System.Configuration;
using System.Xml.Serialization;
using System.Text;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Installation = Zalmevik.DirectAudit.Common.Logic.Api.AD.Installation;
using static Zalmevik.DirectAudit.Configuration.Controls.ServicePanel;
using audit::Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.Common.PropertyPages.Options;
using ServiceType = Zalmevik.DirectAudit.Common.PropertyPages.Options.ServiceLogSettingPage.ServiceType;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Resources = Zalmevik.DirectAudit.Configuration.Properties.Resources;
using Microsoft.Win32;

namespace Zalmevik.DirectAudit.Configuration.Dialogs
{
    using AuditTrail = Zalmevik.DirectAudit.Common.Logic.AuditTrail;

    /// <summary>
    /// Panel for the collector service; the base class receives the collector registry key and the
    /// service name set in the constructor.
    /// </summary>
    public class CollectorControlPanel : Zalmevik.DirectAudit.Configuration.Dialogs.ControlPanel
    {
        /// <summary>
        /// Records the error message displayed to the user
        /// </summary>
        private string m_lastErrorMessage;

        /// <summary>
        /// Records the status description displayed to the user
        /// </summary>
        private string m_lastStatusDescription;

        /// <summary>
        /// Conditional designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Label m_currentAuditStore;
        private System.Windows.Forms.Label m_currentInstallation;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_currentDatabase;
        private System.Windows.Forms.Label m_status;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label m_authenticationType;
        private System.Windows.Forms.Label m_configuredPortNumber;
        private System.Windows.Forms.Label m_configuredInstallation;
        private System.Windows.Forms.Button m_configureButton;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label m_currentPortNumber;
        /// <summary>
        /// Read-only, borderless box for the stored state description; RetrieveData writes it only
        /// when the text differs from m_lastStatusDescription.
        /// </summary>
        private System.Windows.Forms.RichTextBox m_statusDescription;

        /// <summary>
        /// The service name is assigned after InitializeComponent, so the designer-built controls
        /// exist before the base class uses the name.
        /// </summary>
        public CollectorControlPanel() : base(Zalmevik.DirectAudit.Common.Logic.RegistrySchema.Collector.COLLECTOR_REG_KEY)
        {
            InitializeComponent();
            ServiceName = CollectorSettings.ServiceName;
        }

        /// <summary>
        /// Reads configured and current collector values and writes them into the labels. Current
        /// values go through StringOrNA keyed on whether the service is running. Any exception
        /// aborts the rest of the refresh; labels already updated keep their new text.
        /// </summary>
        protected override void RetrieveData()
        {
            try
            {
                // Load data from Registry
                int portNumber = CollectorSettings.PortNumber;
                int sslPortNumber = CollectorSettings.SSLPortNumber;
                int maxPoolSize = CollectorSettings.MaxPoolSize;
                string installationName = Resources.NOT_CONFIGURED;
                // The installation lookup has its own try, so a failure only changes the shown
                // name to NOT_AVAILABLE and the rest of the panel still fills in.
                try
                {
                    Installation installation = this.GetInstallation(
                        CollectorSettings.InstallationId, CollectorSettings.SecuredInstallation);
                    installationName = installation == null ? Resources.NOT_CONFIGURED : installation.Name;
                }
                catch (Exception e)
                {
                    installationName = Resources.NOT_AVAILABLE;
                    // A warning is shown only when its message differs from the last one, so each
                    // repeat of the same failure raises at most one dialog.
                    if (this.m_lastErrorMessage != e.Message)
                    {
                        this.m_lastErrorMessage = e.Message;
                        MessageBox.ShowWarning(e.Message);
                    }
                }
                string sqlAuthType = CollectorSettings.IsUseSqlAuthentication ?
                    Resources.COLLECTOR_CONFIG_SQL_AUTHENTICATION : Resources.COLLECTOR_CONFIG_WIN_AUTHENTICATION;

                // Load current setting from Registry
                string currentInstallationName = CollectorSettings.CurrentInstallation;
                string currentAuditStoreName = CollectorSettings.CurrentAuditStore;
                string currentDatabaseName = CollectorSettings.CurrentDatabase;
                int currentPortNumber = CollectorSettings.CurrentPortNumber;
                int currentSslPortNumber = CollectorSettings.CurrentSSLPortNumber;

                // Load status from local
                CollectorState currentState;
                string currentStateDescription;
                // A service reported as Started is shown as Running whatever state is stored;
                // otherwise the stored CollectorState is used.
                if (new Service(CollectorSettings.ServiceName).Status == ServiceStatus.Started)
                {
                    currentState = CollectorState.Running;
                }
                else
                {
                    currentState = CollectorSettings.CurrentState;
                }
                // The description is always read, but it is only displayed when the service is not
                // running.
                currentStateDescription = CollectorSettings.CurrentStateDescription;

                Log.Verbose("Configured port number: {0}", portNumber);
                Log.Verbose("Configured SSL port number: {0}", sslPortNumber);
                Log.Verbose("Configured max pool size: {0}", maxPoolSize);
                Log.Verbose("Configured installation: {0}", installationName);
                Log.Verbose("SQL Auth type: {0}", sqlAuthType);
                Log.Verbose("Current installation: {0}", currentInstallationName);
                Log.Verbose("Current Audit Store: {0}", currentAuditStoreName);
                Log.Verbose("Current database: {0}", currentDatabaseName);
                Log.Verbose("Current port number: {0}", currentPortNumber);
                Log.Verbose("Current SSL port number: {0}", currentSslPortNumber);
                Log.Verbose("Current status: {0}", currentState);
                Log.Verbose("Current status description: {0}", currentStateDescription);

                // If the service is not running, ignore all the current settings
                bool isServiceRunning = (currentState == CollectorState.Running);

                // Display all the data
                m_configuredInstallation.Text = installationName;
                string portNumbers = portNumber.ToString(System.Globalization.CultureInfo.CurrentCulture);
                // A positive SSL port is appended and the caption made plural, e.g. port 5063 and
                // SSL port 5064 give "5063, 5064"; an SSL port of 0 leaves just "5063".
                if (sslPortNumber > 0)
                {
                    label3.Text = "Port Numbers:";
                    portNumbers = string.Format("{0}, {1}", portNumbers, sslPortNumber.ToString(System.Globalization.CultureInfo.CurrentCulture));
                }
                m_configuredPortNumber.Text = portNumbers;
                m_authenticationType.Text = sqlAuthType;

                string currentPortNumbers = currentPortNumber.ToString(System.Globalization.CultureInfo.CurrentCulture);
                // The current ports follow the same rule as the configured ports, with label6 as
                // the caption.
                if (currentSslPortNumber > 0)
                {
                    label6.Text = "Current Port Numbers:";
                    currentPortNumbers = string.Format("{0}, {1}", currentPortNumbers, 
                        currentSslPortNumber.ToString(System.Globalization.CultureInfo.CurrentCulture));
                }
                m_currentPortNumber.Text = StringOrNA(isServiceRunning, currentPortNumbers);

                m_currentInstallation.Text = StringOrNA(isServiceRunning, currentInstallationName);
                m_currentAuditStore.Text = StringOrNA(isServiceRunning, currentAuditStoreName);
                // A non-empty database name gets the configured pool size appended, e.g. name
                // "db1" and pool size 100 give "db1;MaxPoolSize=100"; a null or empty name is
                // passed on without the suffix.
                if (!string.IsNullOrEmpty(currentDatabaseName))
                {
                    StringBuilder sb = new StringBuilder(currentDatabaseName);
                    sb.Append(";MaxPoolSize=");
                    sb.Append(maxPoolSize);
                    m_currentDatabase.Text = StringOrNA(isServiceRunning, sb.ToString());
                }
                else
                {
                    m_currentDatabase.Text = StringOrNA(isServiceRunning, currentDatabaseName);
                }
                m_status.Text = currentState.EnumToString();
                // While running the description is blanked, so an older failure description does
                // not stay on screen.
                string statusDescription = isServiceRunning ? string.Empty : currentStateDescription;
                if (statusDescription != this.m_lastStatusDescription)
                {
                    this.m_statusDescription.Text = statusDescription;
                    this.m_lastStatusDescription = statusDescription;
                }
            }
            catch (Exception e)
            {
                // Same duplicate-suppression as the inner catch, sharing m_lastErrorMessage, so
                // either failure path silences an identical message from the other.
                if (this.m_lastErrorMessage != e.Message)
                {
                    this.m_lastErrorMessage = e.Message;
                    MessageBox.ShowWarning(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns whatever text CollectorSettings.Export produces; the base class decides what to
        /// do with it.
        /// </summary>
        protected override string ExportSetting()
        {
            return CollectorSettings.Export();
        }

        /// <summary>
        /// The wizard is disposed by the using block as soon as ShowWizard returns.
        /// </summary>
        protected override void ConfigureSetting()
        {
            using (Zalmevik.DirectAudit.Configuration.Wizards.ConfigureCollector.Wizard wdlg = new Zalmevik.DirectAudit.Configuration.Wizards.ConfigureCollector.Wizard())
            {
                wdlg.ShowWizard();
            }
        }

        /// <summary>
        /// The busy cursor is set before the diagnose objects are built. The diagnostics themselves
        /// run from the form's Load event, so they start once the dialog is being shown.
        /// </summary>
        protected override void ShowDiagnostics()
        {
            Cursor.Current = Cursors.AppStarting;
            using (Diagnose diagnose = new Diagnose(DiagnoseType.Agent))
            {
                try
                {
                    using (DiagnoseCollector dgDiagnoseCollector = new DiagnoseCollector())
                    {
                        dgDiagnoseCollector.Load += delegate(Object sender, EventArgs e)
                        {
                            // Passes the folder of the running executable and false to
                            // ShowDiagnostics.
                            diagnose.ShowDiagnostics(
                                Path.GetDirectoryName(
                                Application.ExecutablePath),
                                false);
                        };
                        // Show the diagnose form
                        // Don't use ShowDialog(this), so the control panel can be always closed
                        dgDiagnoseCollector.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged with the full exception but only the message is shown to
                    // the user.
                    Log.Error("Show collector diagnostics error: {0}", ex);
                    MessageBox.ShowError(ex.Message);
                    return;
                }
            }
        }

        /// <summary>
        /// Shows a property sheet with a single log-setting page for the collector service. The
        /// finally block disposes the page once Show returns or throws.
        /// </summary>
        protected override void ShowOptions()
        {
            ServiceLogSettingPage serviceLogSetting = null;
            try
            {
                serviceLogSetting = new ServiceLogSettingPage(ServiceType.CollectorService);
                NormalPropertyPages propertySheetDialog = new NormalPropertyPages(this,
                    Resources.OPTIONS_TITLE, true);
                propertySheetDialog.AddPage(serviceLogSetting);
                propertySheetDialog.Show();
            }
            finally
            {
                if (serviceLogSetting != null) serviceLogSetting.Dispose();
            }
        }

        /// <summary>
        /// Record audit trail after start, stop the collector service.
        /// </summary>
        protected override void StatusChanged(object sender, StatusChangedEventArgs e)
        {
            // Chooses one audit trail call from the error/success outcome and the control type.
            // Each call gets the installation text last displayed, which may be NOT_CONFIGURED or
            // NOT_AVAILABLE, and the machine name. Control types other than Start, Stop and
            // Restart record nothing.
            if (e.Error == null)
            {
                // Status is started
                if (e.Type == ControlType.Start)
                {
                    AuditTrail.NotifyStartedCollectorService(
                        this.m_configuredInstallation.Text,
                        System.Environment.MachineName);
                }
                // Status is stopped
                else if (e.Type == ControlType.Stop)
                {
                    AuditTrail.NotifyStoppedCollectorService(
                        this.m_configuredInstallation.Text,
                        System.Environment.MachineName);
                }
                else if (e.Type == ControlType.Restart)
                {
                    AuditTrail.NotifyRestartedCollectorService(
                        this.m_configuredInstallation.Text,
                        System.Environment.MachineName);
                }
            }
            else
            {
                // On failure the error message is passed as an extra argument to the matching
                // failure notification.
                if (e.Type == ControlType.Start)
                {
                    AuditTrail.NotifyFailedToStartCollectorService(
                        this.m_configuredInstallation.Text,
                        System.Environment.MachineName,
                        e.Error.Message);
                }
                else if (e.Type == ControlType.Stop)
                {
                    AuditTrail.NotifyFailedToStopCollectorService(
                        this.m_configuredInstallation.Text,
                        System.Environment.MachineName,
                        e.Error.Message);
                }
                else if (e.Type == ControlType.Restart)
                {
                    AuditTrail.NotifyFailedToRestartCollectorService(
                        this.m_configuredInstallation.Text,
                        System.Environment.MachineName,
                        e.Error.Message);
                }
            }
        }

        private void CollectorControlPanel_Load(object sender, EventArgs e)
        {
            // Exceptions would occur in design mode
            if (!this.DesignMode)
            {
                InvokeRetrieveData();
                // Set after the data refresh, so the button state reflects
                // CollectorSettings.AllowModify at load time.
                this.AllowConfigure = CollectorSettings.AllowModify;
            }
        }

        /// <summary>
        /// Has no backing field of its own; reading and writing go straight to the Configure
        /// button's Enabled state.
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
        /// The wizard runs first and the refresh after it, so the panel shows whatever the wizard
        /// saved.
        /// </summary>
        private void m_configureButton_Click(object sender, EventArgs e)
        {
            ConfigureSetting();
            // Refresh the GUI
            InvokeRetrieveData();
        }

        /// <summary>
        /// Maps the general tab and the advanced tab to their help pages. For any other tab the
        /// filename stays empty, Handled stays false and the help request goes on to other
        /// handlers.
        /// </summary>
        private void CollectorControlPanel_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            string filename = string.Empty;
            if (this.SelectedTab == m_generalPage)
            {
                filename = "DA-AdGd_D_Collec_CPnl_GenTab.html";
            }
            else if (this.SelectedTab == m_advancedPage)
            {
                filename = "DA-AdGd_GD_CP_TroubleTab.html";
            }
            if (!string.IsNullOrEmpty(filename))
            {
                HelpUtils.ShowHelp(this, filename);
                hlpevent.Handled = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The designer container is released only on an explicit Dispose; the base class is
            // always called so its own cleanup runs in both cases.
            if( disposing )
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Designed Window Data

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CollectorControlPanel));
            this.m_currentAuditStore = new System.Windows.Forms.Label();
            this.m_currentInstallation = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_currentDatabase = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_status = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.m_statusDescription = new System.Windows.Forms.RichTextBox();
            this.m_currentPortNumber = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.m_configureButton = new System.Windows.Forms.Button();
            this.m_authenticationType = new System.Windows.Forms.Label();
            this.m_configuredPortNumber = new System.Windows.Forms.Label();
            this.m_configuredInstallation = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_generalPage.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.groupBox4);
            this.m_generalPage.Controls.Add(this.groupBox3);
            this.m_generalPage.Controls.SetChildIndex(this.groupBox3, 0);
            this.m_generalPage.Controls.SetChildIndex(this.groupBox4, 0);
            // 
            // m_currentAuditStore
            // 
            resources.ApplyResources(this.m_currentAuditStore, "m_currentAuditStore");
            this.m_currentAuditStore.Name = "m_currentAuditStore";
            this.m_currentAuditStore.UseMnemonic = false;
            // 
            // m_currentInstallation
            // 
            resources.ApplyResources(this.m_currentInstallation, "m_currentInstallation");
            this.m_currentInstallation.Name = "m_currentInstallation";
            this.m_currentInstallation.UseMnemonic = false;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_currentDatabase
            // 
            resources.ApplyResources(this.m_currentDatabase, "m_currentDatabase");
            this.m_currentDatabase.Name = "m_currentDatabase";
            this.m_currentDatabase.ReadOnly = true;
            this.m_currentDatabase.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_status
            // 
            resources.ApplyResources(this.m_status, "m_status");
            this.m_status.Name = "m_status";
            this.m_status.UseMnemonic = false;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.m_statusDescription);
            this.groupBox3.Controls.Add(this.m_currentPortNumber);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.m_status);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.m_currentDatabase);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.m_currentInstallation);
            this.groupBox3.Controls.Add(this.m_currentAuditStore);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // m_statusDescription
            // 
            this.m_statusDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_statusDescription, "m_statusDescription");
            this.m_statusDescription.Name = "m_statusDescription";
            this.m_statusDescription.ReadOnly = true;
            this.m_statusDescription.TabStop = false;
            // 
            // m_currentPortNumber
            // 
            resources.ApplyResources(this.m_currentPortNumber, "m_currentPortNumber");
            this.m_currentPortNumber.Name = "m_currentPortNumber";
            this.m_currentPortNumber.UseMnemonic = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.m_configureButton);
            this.groupBox4.Controls.Add(this.m_authenticationType);
            this.groupBox4.Controls.Add(this.m_configuredPortNumber);
            this.groupBox4.Controls.Add(this.m_configuredInstallation);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Controls.Add(this.label3);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // m_configureButton
            // 
            resources.ApplyResources(this.m_configureButton, "m_configureButton");
            this.m_configureButton.Name = "m_configureButton";
            this.m_configureButton.UseVisualStyleBackColor = true;
            this.m_configureButton.Click += new System.EventHandler(this.m_configureButton_Click);
            // 
            // m_authenticationType
            // 
            resources.ApplyResources(this.m_authenticationType, "m_authenticationType");
            this.m_authenticationType.Name = "m_authenticationType";
            this.m_authenticationType.UseMnemonic = false;
            // 
            // m_configuredPortNumber
            // 
            resources.ApplyResources(this.m_configuredPortNumber, "m_configuredPortNumber");
            this.m_configuredPortNumber.Name = "m_configuredPortNumber";
            this.m_configuredPortNumber.UseMnemonic = false;
            // 
            // m_configuredInstallation
            // 
            resources.ApplyResources(this.m_configuredInstallation, "m_configuredInstallation");
            this.m_configuredInstallation.Name = "m_configuredInstallation";
            this.m_configuredInstallation.UseMnemonic = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // CollectorControlPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CollectorControlPanel";
            this.Load += new System.EventHandler(this.CollectorControlPanel_Load);
            this.m_generalPage.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.CollectorControlPanel_HelpRequested);
            this.Icon = Zalmevik.DirectAudit.Configuration.Properties.Resources.collector_control_panel;

        }
        #endregion

    }
}
