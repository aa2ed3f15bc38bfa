/*
 * Shows the platform instance and proxy server in read-only text boxes bound to an
 * IdentityPlatformModel, with Browse and Change buttons that act on that model. Assigning
 * PlatformModel detaches from the old model's PropertyChanged, points the binding source at the
 * new one and works out whether each button is enabled. It then attaches to the new model and
 * rebuilds the text bindings. Later IsBusy notifications recompute the button states. Browse opens
 * CloudInstanceDialog and passes the chosen tenant to ChangeTenant; Change calls
 * ChangeLoginSettings.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    /// <summary>
    /// Control to show the Identity Platform settings
    /// </summary>
    public class IdentityPlatformSettingsUserControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IdentityPlatformSettingsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Get or set the model
        /// </summary>
        internal IdentityPlatformModel PlatformModel
        {
            get
            {
                return m_model;
            }
            set
            {
                // Detaching first stops a replaced model from still driving this control's buttons
                // through ModelPropertyChanged.
                if (m_model != null)
                {
                    m_model.PropertyChanged -= ModelPropertyChanged;
                }

                m_model = value;
                m_bindingSource.DataSource = value;
                // Browse needs a model with no GP tenant configured and an agent state of Ready.
                // IsBusy is not checked here, only in ModelPropertyChanged.
                m_browseInstanceButton.Enabled = value != null && !value.GpTenantConfigured && (value.CurrentState == AgentState.Ready);
                if (m_model != null)
                {
                    m_model.PropertyChanged += ModelPropertyChanged;
                }
                // This runs after DataSource is set, so the new bindings read from the new model.
                UpdateBindingSource();
                // Change needs a running agent and a GPProxyServer that is not the empty string.
                m_changeLoginButton.Enabled = PlatformModel != null && PlatformModel.IsAgentRunning && PlatformModel.GPProxyServer != string.Empty;
            }
        }

        #region Private methods

        private void UpdateBindingSource()
        {
            // Clearing first matters because WinForms rejects a second binding on the same Text
            // property, and this method runs on every model assignment.
            m_loginProxy.DataBindings.Clear();
            m_loginAuthServer.DataBindings.Clear();
            if (this.PlatformModel != null)
            {
                // With no model, no bindings are added, and the boxes keep whatever text they last
                // showed.
                m_loginAuthServer.DataBindings.Add("Text", m_bindingSource, "CloudTenantInfo", true);
                m_loginProxy.DataBindings.Add("Text", m_bindingSource, "ProxyServerStatus", true);
            }
        }

        /// <summary>
        /// Change login settings to the server
        /// </summary>
        private void m_changeLoginButton_Click(object sender, EventArgs e)
        {
            if (this.PlatformModel != null)
            {
                this.PlatformModel.ChangeLoginSettings();
            }
        }

        /// <summary>
        /// Browse the tenant instances.
        /// </summary>
        private void m_browseInstanceButton_Click(object sender, EventArgs e)
        {
            if (this.PlatformModel != null)
            {
                // The dialog opens on the model's current tenant URI.
                CloudInstanceDialog browseInstanceDlg = new CloudInstanceDialog(null, PlatformModel.CloudTenantUri);
                // Only OK applies the selection; cancelling leaves the tenant unchanged.
                if (browseInstanceDlg.ShowDialog() == DialogResult.OK)
                {
                    m_model.ChangeTenant(browseInstanceDlg.SelectedTenant);
                }
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs evt)
        {
            // Only IsBusy triggers a recheck. Changes to CurrentState, IsAgentRunning or
            // GPProxyServer alone do not update the buttons until IsBusy changes or the model is
            // reassigned.
            if (evt.PropertyName == "IsBusy")
            {
                // These are the same conditions as in the setter, with not-busy added, so both
                // buttons stay disabled while the model is working.
                m_browseInstanceButton.Enabled = !(m_model.IsBusy) && !m_model.GpTenantConfigured && (m_model.CurrentState == AgentState.Ready);
                m_changeLoginButton.Enabled = !(m_model.IsBusy) && m_model.IsAgentRunning && m_model.GPProxyServer != string.Empty;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"> true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        /// <summary>
        /// Initialize the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.m_loginProxy = new System.Windows.Forms.TextBox();
            this.m_loginAuthServer = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.m_changeLoginButton = new System.Windows.Forms.Button();
            this.m_browseInstanceButton = new System.Windows.Forms.Button();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            m_mainLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.AutoSize = true;
            this.m_mainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_mainLayout.ColumnCount = 3;
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainLayout.Controls.Add(this.label2, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_loginProxy, 1, 1);
            this.m_mainLayout.Controls.Add(this.m_loginAuthServer, 1, 0);
            this.m_mainLayout.Controls.Add(this.label1, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_changeLoginButton, 2, 1);
            this.m_mainLayout.Controls.Add(this.m_browseInstanceButton, 2, 0);
            this.m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(0, 0);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 2;
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayout.Size = new System.Drawing.Size(380, 54);
            this.m_mainLayout.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(3, 33);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 18);
            this.label2.TabIndex = 3;
            this.label2.Text = "&Proxy server:";
            // 
            // m_loginProxy
            // 
            this.m_loginProxy.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_loginProxy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_loginProxy.Location = new System.Drawing.Point(100, 33);
            this.m_loginProxy.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.m_loginProxy.Name = "m_loginProxy";
            this.m_loginProxy.ReadOnly = true;
            this.m_loginProxy.Size = new System.Drawing.Size(196, 13);
            this.m_loginProxy.TabIndex = 4;
            this.m_loginProxy.TabStop = false;
            this.m_loginProxy.Text = "N/A";
            // 
            // m_loginAuthServer
            // 
            this.m_loginAuthServer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_loginAuthServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_loginAuthServer.Location = new System.Drawing.Point(100, 6);
            this.m_loginAuthServer.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.m_loginAuthServer.Name = "m_loginAuthServer";
            this.m_loginAuthServer.ReadOnly = true;
            this.m_loginAuthServer.Size = new System.Drawing.Size(196, 13);
            this.m_loginAuthServer.TabIndex = 1;
            this.m_loginAuthServer.TabStop = false;
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(3, 6);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Platform in&stance:";
            // 
            // m_changeLoginButton
            // 
            this.m_changeLoginButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_changeLoginButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_changeLoginButton.Location = new System.Drawing.Point(302, 30);
            this.m_changeLoginButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.m_changeLoginButton.Name = "m_changeLoginButton";
            this.m_changeLoginButton.Size = new System.Drawing.Size(75, 23);
            this.m_changeLoginButton.TabIndex = 5;
            this.m_changeLoginButton.Text = "Cha&nge...";
            this.m_changeLoginButton.UseVisualStyleBackColor = true;
            this.m_changeLoginButton.Click += new System.EventHandler(this.m_changeLoginButton_Click);
            // 
            // m_browseInstanceButton
            // 
            this.m_browseInstanceButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_browseInstanceButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_browseInstanceButton.Location = new System.Drawing.Point(302, 3);
            this.m_browseInstanceButton.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
            this.m_browseInstanceButton.Name = "m_browseInstanceButton";
            this.m_browseInstanceButton.Size = new System.Drawing.Size(75, 23);
            this.m_browseInstanceButton.TabIndex = 2;
            this.m_browseInstanceButton.Text = "&Browse...";
            this.m_browseInstanceButton.UseVisualStyleBackColor = true;
            this.m_browseInstanceButton.Click += new System.EventHandler(this.m_browseInstanceButton_Click);
            // 
            // IdentityPlatformSettingsUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_mainLayout);
            this.Name = "IdentityPlatformSettingsUserControl";
            this.Size = new System.Drawing.Size(380, 54);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IdentityPlatformModel m_model;
        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button m_changeLoginButton;
        private System.Windows.Forms.TextBox m_loginProxy;
        private System.Windows.Forms.TextBox m_loginAuthServer;
        private System.Windows.Forms.Button m_browseInstanceButton;
        private System.Windows.Forms.BindingSource m_bindingSource;
        private System.ComponentModel.IContainer components = null;
    }
}
