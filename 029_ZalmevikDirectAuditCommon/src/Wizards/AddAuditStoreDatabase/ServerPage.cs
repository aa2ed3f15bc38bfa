/*
 * Lets the user choose the SQL Server for a new audit store database, flag it as Amazon RDS, and
 * set extra connection parameters and the integrity-check option. The page is valid once the
 * server list has a non-empty selection, and a selection change calls StateChangedHandler so the
 * wizard re-reads that state. On Next, ValidateServer resolves the FQDN for the chosen server and
 * validates it with the current user's credentials. The resolved name, RDS flag, parameters and
 * integrity flag are then exposed as properties for later wizard steps.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using CursorSwitch = Zalmevik.DirectControl.Util.CursorSwitch;

namespace Zalmevik.DirectAudit.Common.Wizards.AddAuditStoreDatabase
{
    public class ServerPage : WizardPage
    {
        #region Private members
        private Provider        m_provider;
        /// <summary>
        /// Starts empty rather than null, so the display property shows the none text until the
        /// Options dialog stores a value.
        /// </summary>
        private string          m_additionalConnParameters = string.Empty; 
        /// <summary>
        /// Passed into the RDS FQDN lookup in ValidateServer.
        /// </summary>
        protected Connection    m_connection;
        private string m_fqdnServerName;
        private string m_defaultServerName;
        // store the integrityCheckEnabled for later use.
        private bool m_integrityCheckEnabled;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox m_isAwsRds;
        private System.Windows.Forms.Button m_advanced;
        private ServerList m_server;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label3;
        #endregion

        #region Construction and initialization
        public ServerPage()
        {
            InitializeComponent();
        }

        public ServerPage(Provider provider, Connection connection, string defaultServerName)
        {
            InitializeComponent();
            m_provider = provider;
            m_connection = connection;
            m_defaultServerName = defaultServerName;
        }

        #endregion

        public override bool IsValid
        {
            // Read again by the wizard whenever StateChangedHandler runs after a selection change.
            get { return (ServerName.Length > 0); }
        }

        public string FqdnServerName
        {
            // Null until ValidateServer has run; it then holds the resolved name.
            get { return m_fqdnServerName; }
        }

        private string ServerName
        {
            get { return m_server.SelectedItem; }
        }

        public bool IsAwsRdsSqlServer => m_isAwsRds.Checked;

        public string AdditionalConnectionParameters => m_additionalConnParameters;

        public bool IntegrityCheckEnabled => m_integrityCheckEnabled;

        public string AdditionalConnectionParametersDisplayName
        {
            get
            {
                if (!String.IsNullOrEmpty(AdditionalConnectionParameters))
                    return AdditionalConnectionParameters;
                return Properties.Resources.STRING_NONE;
            }
        }

        /// <summary>
        /// Joins the host part of the selected server name to the domain of the forest-resolved
        /// FQDN. For example, a forest result of "sql1.x.y" gives domain "x.y", and a selection of
        /// "rds1.z" gives host "rds1", so the result is "rds1.x.y". If the forest result has no
        /// dot, or ends with its only dot, the domain stays empty and the result ends in a bare
        /// dot. The host part is taken from ServerName, not from the serverName argument.
        /// </summary>
        protected string ResolveAwsRdsFqdnServer(string serverName)
        {
            string domainFqdnFromForest = ServerInstance.GetFqdnServerName(m_provider.Forest, serverName);
            string domain = String.Empty;
            string server = String.Empty;
            var index = domainFqdnFromForest.IndexOf('.') + 1;
            if (index > 0 && index < domainFqdnFromForest.Length)
            {
                domain = domainFqdnFromForest.Substring(index);
            }

            server = ServerName;
            index = ServerName.IndexOf('.');
            if (index != -1)
            {
                server = ServerName.Substring(0, index);
            }

            return $"{server}.{domain}";
        }
        
        #region Event handlers

        private void ServerPage_Load(object sender, EventArgs e)
        {
            // The default must be set before StartLoad so the list can use it while loading.
            m_server.DefaultServerFqdn = m_defaultServerName;
            m_server.StartLoad(m_provider);
        }

        private void m_server_SelectedItemChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        /// <summary>
        /// Passing null for the username and password, as the Next handler does, validates with the
        /// current user. The FQDN is stored before validation, so it keeps its value even when
        /// Validation.ValidateServer throws. If the RDS or forest lookup throws, the field is left
        /// holding the plain selected name.
        /// </summary>
        public void ValidateServer(string username, string password)
        {
            var connInfo = new ImpersonateConnectionInfo(ServerName, username, password, AdditionalConnectionParameters);
            m_fqdnServerName = ServerName;
            if (IsAwsRdsSqlServer)
            {
                m_fqdnServerName 
                    = ServerInstance.GetAwsRdsFqdnServerName(m_provider.Forest, m_connection, connInfo, ServerName);
            }
            else
            {
                m_fqdnServerName = ServerInstance.GetFqdnServerName(m_provider.Forest, ServerName);                
            }
            Validation.ValidateServer(connInfo, IsAwsRdsSqlServer);            
        }
        
        private void ServerPage_Next(object sender, Wizard.WizardEventArgs args)
        {
            // The wait cursor is restored when the using block ends, including when an exception
            // escapes it.
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                try
                {
                    // Authentication and authorization failures are caught first and only logged,
                    // so the page still advances. Any other DirectAuditException cancels
                    // navigation and is shown to the user.
                    ValidateServer(null, null);
                }
                catch (Zalmevik.DirectAudit.Common.Logic.AuthenticationException exception)
                {
                    Log.Information("Current user do not have enough permission to validate server, error={0}", exception.Message);
                }
                catch (Zalmevik.DirectAudit.Common.Logic.UnauthorizedException exception)
                {
                    Log.Information("Current user do not have enough permission to validate server, error={0}", exception.Message);
                }
                catch (Zalmevik.DirectAudit.Common.Logic.DirectAuditException exception)
                {
                    args.Cancel = true;
                    MessageBox.ShowError(exception.Message);
                }
            }
        }

        private void m_advanced_Click(object sender, EventArgs e)
        {
            // The dialog opens with the current values, so cancelling or failing validation leaves
            // both settings unchanged.
            using (DatabaseAdvancedOptionsDialog dlg = new DatabaseAdvancedOptionsDialog(m_additionalConnParameters, true, m_integrityCheckEnabled))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // The new parameters are checked before either field is assigned. An
                        // invalid string therefore keeps the old parameters and the old integrity
                        // flag together.
                        Validation.ValidateAdditionalConnectionParameters(dlg.AdditionalConnectionParameters);
                        m_additionalConnParameters = dlg.AdditionalConnectionParameters;
                        m_integrityCheckEnabled = dlg.IntegrityCheckEnabled;
                    }
                    catch (Zalmevik.DirectAudit.Common.Logic.DirectAuditException exception)
                    {
                        MessageBox.ShowError(exception.Message);
                    }
                }
            }
        }
        #endregion

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout that also wires the Options click, the server selection change,
        /// the page Next event and the page Load event to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerPage));
            this.m_isAwsRds = new System.Windows.Forms.CheckBox();
            this.m_advanced = new System.Windows.Forms.Button();
            this.m_server = new Zalmevik.DirectAudit.Common.Controls.ServerList();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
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
            this.m_headerDescription.Text = "Enter the SQL Server name.";
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
            this.m_headerTitle.Size = new System.Drawing.Size(168, 13);
            this.m_headerTitle.Text = "Set Up Audit Store Database";
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_advanced);
            this.m_mainPanel.Controls.Add(this.m_server);
            this.m_mainPanel.Controls.Add(this.m_isAwsRds);
            this.m_mainPanel.Controls.Add(this.label5);
            this.m_mainPanel.Controls.Add(this.label3);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
            // 
            // m_isAwsRds
            // 
            this.m_isAwsRds.AutoSize = true;
            this.m_isAwsRds.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_isAwsRds.Location = new System.Drawing.Point(11, 114);
            this.m_isAwsRds.Name = "m_isAwsRds";
            this.m_helpProvider.SetShowHelp(this.m_isAwsRds, true);
            this.m_isAwsRds.Size = new System.Drawing.Size(199, 17);
            this.m_isAwsRds.TabIndex = 12;
            this.m_isAwsRds.Text = "This is an &Amazon RDS SQL Server.";
            this.m_isAwsRds.UseVisualStyleBackColor = true;
            // 
            // m_advanced
            // 
            this.m_advanced.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_advanced.Location = new System.Drawing.Point(338, 87);
            this.m_advanced.Name = "m_advanced";
            this.m_helpProvider.SetShowHelp(this.m_advanced, true);
            this.m_advanced.Size = new System.Drawing.Size(60, 21);
            this.m_advanced.TabIndex = 4;
            this.m_advanced.Text = "&Options...";
            this.m_advanced.UseVisualStyleBackColor = true;
            this.m_advanced.Click += new System.EventHandler(this.m_advanced_Click);
            // 
            // m_server
            // 
            this.m_server.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_server.DefaultServerFqdn = null;
            this.m_server.Location = new System.Drawing.Point(84, 88);
            this.m_server.MaxLength = 126;
            this.m_server.Name = "m_server";
            this.m_helpProvider.SetShowHelp(this.m_server, true);
            this.m_server.Size = new System.Drawing.Size(248, 21);
            this.m_server.TabIndex = 1;
            this.m_server.SelectedItemChanged += new System.EventHandler(this.m_server_SelectedItemChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label5.Location = new System.Drawing.Point(8, 91);
            this.label5.Name = "label5";
            this.m_helpProvider.SetShowHelp(this.label5, true);
            this.label5.Size = new System.Drawing.Size(70, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "&Server name:";
            // 
            // label3
            // 
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(8, 0);
            this.label3.Name = "label3";
            this.m_helpProvider.SetShowHelp(this.label3, true);
            this.label3.Size = new System.Drawing.Size(439, 71);
            this.label3.TabIndex = 11;
            this.label3.Text = resources.GetString("label3.Text");
            // 
            // ServerPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Description = "Enter the SQL Server name.";
            this.Name = "ServerPage";
            this.m_helpProvider.SetShowHelp(this, false);
            this.Title = "Set Up Audit Store Database";
            this.Next += new Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventHandler(this.ServerPage_Next);
            this.Load += new System.EventHandler(this.ServerPage_Load);
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
