namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStore
{
    using System;
    using System.Windows.Forms;
    using Zalmevik.Garratia.Windows.Wizard;
    using Zalmevik.DirectAudit.Common.Logic;
    using Zalmevik.DirectAudit.Common.Logic.Api;

    /// <summary>
    /// GeneralPage is the page to get audit store general information from user.
    /// </summary>
    public partial class GeneralPage : WizardPage
    {
        /// <summary>
        /// Background worker thread instance
        /// </summary>
        private InitializeThread m_initThread;

        private Connection m_connection;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_name;
        private System.Windows.Forms.Label m_lbl_EnableReporting;
        private System.Windows.Forms.CheckBox m_enableReporting;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralPage"/> class.
        /// </summary>
        /// <param name="connection">The API connection</param>
        public GeneralPage(Connection connection)
        {
            this.InitializeComponent();
            m_connection = connection;
        }

        /// <summary>
        /// Gets the display name specified on this page.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_name.Text.Trim();
            }
        }

        /// <summary>
        /// Gets the reporting enabled
        /// </summary>
        public bool EnableReporting
        {
            get { return m_enableReporting.Checked; }
        }

        /// <summary>
        /// Gets a value indicating whether this Wizard page is valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return DisplayName.Length > 0;
            }
        }

        /// <summary>
        /// GeneralPage_Load event handler.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Arguments.</param>
        private void GeneralPage_Load(object sender, EventArgs e)
        {
            m_name.Enabled = false;

            m_initThread = new InitializeThread();
            m_initThread.Completed += this.m_initThread_Completed;
            m_initThread.Start(this, m_connection, Zalmevik.DirectAudit.Common.Properties.Resources.DEFAULT_AUDIT_STORE_NAME);

            this.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Initialize complete callback
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void m_initThread_Completed(object sender, InitializeThread.CompletedEventArgs e)
        {
            m_name.Text = e.Result.Name;
            m_name.Enabled = true;
            var showReporting = e.Result.EnableReporting && m_connection.LoadInstall().AllowManageReporting;
            m_enableReporting.Visible = showReporting;
            m_enableReporting.Checked = showReporting;
            m_lbl_EnableReporting.Visible = showReporting;

            this.Cursor = Cursors.Default;

            if (e.Error != null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowGlobalExceptionDialog(e.Error);
            }
        }

        private void m_name_TextChanged(object sender, EventArgs e)
        {
            this.StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Going to the next page.
        /// Check if the name already exists.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="args">Cancel this call.</param>
        private void GeneralPage_Next(object sender, Wizard.WizardEventArgs args)
        {
            try
            {
                using (new Zalmevik.DirectControl.Util.CursorSwitch(this, Cursors.WaitCursor))
                {
                    Validation.ValidateAuditStoreDisplayName(m_connection, this.DisplayName);
                }
            }
            catch (Zalmevik.Garratia.ZalmevikException ex)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ex.Message);
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_initThread != null)
                    m_initThread.Dispose();

                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_lbl_EnableReporting = new System.Windows.Forms.Label();
            this.m_enableReporting = new System.Windows.Forms.CheckBox();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, false);
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, false);
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
            this.m_headerDescription.Text = "Enter the friendly display name for the Audit Store.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new System.Drawing.Size(122, 13);
            this.m_headerTitle.Text = "General Information";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_enableReporting);
            this.m_mainPanel.Controls.Add(this.m_lbl_EnableReporting);
            this.m_mainPanel.Controls.Add(this.m_name);
            this.m_mainPanel.Controls.Add(this.label1);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 3);
            this.label1.Name = "label1";
            this.m_helpProvider.SetShowHelp(this.label1, true);
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "&Display name:";
            // 
            // m_name
            // 
            this.m_name.Location = new System.Drawing.Point(100, 0);
            this.m_name.MaxLength = 64;
            this.m_name.Name = "m_name";
            this.m_helpProvider.SetShowHelp(this.m_name, true);
            this.m_name.Size = new System.Drawing.Size(297, 20);
            this.m_name.TabIndex = 3;
            this.m_name.TextChanged += new System.EventHandler(this.m_name_TextChanged);
            // 
            // m_lbl_EnableReporting
            // 
            this.m_lbl_EnableReporting.AutoSize = true;
            this.m_lbl_EnableReporting.Location = new System.Drawing.Point(8, 47);
            this.m_lbl_EnableReporting.Name = "m_lbl_EnableReporting";
            this.m_helpProvider.SetShowHelp(this.m_lbl_EnableReporting, true);
            this.m_lbl_EnableReporting.Size = new System.Drawing.Size(89, 13);
            this.m_lbl_EnableReporting.TabIndex = 4;
            this.m_lbl_EnableReporting.Text = Zalmevik.DirectAudit.Common.Properties.Resources.AUDIT_STORE_ENABLE_REPORTING;
            this.m_lbl_EnableReporting.Visible = false;
            // 
            // m_enableReporting
            // 
            this.m_enableReporting.AutoSize = true;
            this.m_enableReporting.Location = new System.Drawing.Point(100, 47);
            this.m_enableReporting.Name = "m_enableReporting";
            this.m_enableReporting.Size = new System.Drawing.Size(15, 14);
            this.m_enableReporting.TabIndex = 5;
            this.m_enableReporting.UseVisualStyleBackColor = true;
            this.m_enableReporting.Visible = false;
            // 
            // GeneralPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the friendly display name for the Audit Store.";
            this.Name = "GeneralPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "General Information";
            this.Load += new System.EventHandler(this.GeneralPage_Load);
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.GeneralPage_Next);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Finds an unused default audit store name.
        /// </summary>
        private partial class InitializeThread : Zalmevik.Garratia.Windows.Threading.WorkerThread<InitializeThread.ProgressData, InitializeThread.ResultData>
        {
            /// <summary> The thread reports no progress, only its result. </summary>
            public struct ProgressData { }


            /// <summary>
            /// a struct for results
            /// </summary>
            public struct ResultData
            {
                /// <summary>
                /// The name of the audit store
                /// </summary>
                public string Name;

                /// <summary>
                /// Enable reporting
                /// </summary>
                public bool EnableReporting;

                public ResultData(string name, bool enableReporting)
                {
                    Name = name;
                    EnableReporting = enableReporting;
                }
            }

            const string DUPLICATED_NAME_FORMAT = "{0}{1}";
            /// <summary>
            /// Gets the display name of the thread.
            /// </summary>
            protected override string Name
            {
                get { return "Initialize the audit store name thread"; }
            }

            /// <summary>
            /// Runs the task.
            /// </summary>
            /// <param name="arguments">Target name.</param>
            protected override void Run(object[] arguments)
            {
                Connection connection = (Connection)arguments[0];
                string readableName = (string)arguments[1];
                int count = 0;
                bool done = true;
                string auditStoreName = readableName;
                do
                {
                    done = true;
                    try
                    {
                        Validation.ValidateAuditStoreDisplayName(connection, auditStoreName);
                    }
                    catch (AlreadyExistsException ex)
                    {
                        done = false;
                        count++;
                        auditStoreName = String.Format(System.Globalization.CultureInfo.CurrentCulture, DUPLICATED_NAME_FORMAT, readableName,
                            count.ToString(System.Globalization.CultureInfo.CurrentCulture));
                        Zalmevik.Garratia.Log.Error("AuditStore name already exists, error={0}", ex);
                    }
                    catch (Zalmevik.Garratia.ZalmevikException ex)
                    {
                        Zalmevik.Garratia.Log.Error("Failed to validate audit store name, error={0}", ex);
                    }
                }
                while (false == done);

                bool enableReporting = connection.LoadInstall().IsReportingConfigured;

                Result = new ResultData(auditStoreName, enableReporting);
            }
        }
    }
}
