/*
 * A dialog for viewing and changing the agent's web proxy URL through an embedded
 * ProxyServerUserControl. On load it records whether AgentSettings.WebProxyUrlFromGP is set and
 * seeds the control with the stored URL. When OK is pressed, the control's Confirm result decides
 * whether the dialog stays open or closes. A confirmed URL is written back only when no
 * WebProxyUrlFromGP value was found.
 */
using System;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Config.UserControls;
using Zalmevik.DirectAuthorize.Common;
using System.ComponentModel;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
	/// <summary>
	/// Summary description for ChangeProxyServerDialog.
	/// </summary>
	public class ChangeProxyServerDialog : Form
	{
        private TableLayoutPanel m_mainLayout;
        private ProxyServerUserControl m_proxyServer;
        private Button m_okButton;
        private Button m_cancelButton;
        private GroupBox m_proxyServerGroupBox;
        /// <summary>
        /// Set in OnLoad; while true, the OK handler never writes AgentSettings.WebProxyUrl.
        /// </summary>
        private bool m_gpProxyConfigured = false;


        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public ChangeProxyServerDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

        protected override void OnLoad(EventArgs e)
		{
            base.OnLoad(e);
            m_gpProxyConfigured = AgentSettings.WebProxyUrlFromGP != null;
			string webProxyUrl = AgentSettings.WebProxyUrl;
			// A null or empty stored URL falls back to WebProxyUrlOveride, which may itself be
			// empty.
			if (string.IsNullOrEmpty(webProxyUrl))
			{
				webProxyUrl = AgentSettings.WebProxyUrlOveride;
			}
			m_proxyServer.Model.SetProxyPath(m_gpProxyConfigured, webProxyUrl);
		}

		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			string webProxyUrl = m_proxyServer.Confirm();
			// A null result from Confirm means the input was not accepted.
			if (webProxyUrl == null) 
			{
				// With DialogResult None and no Close call, the dialog stays open so the entry can
				// be corrected.
				this.DialogResult = System.Windows.Forms.DialogResult.None;
			}
			else 
			{
				if (!m_gpProxyConfigured)
				{
					AgentSettings.WebProxyUrl = webProxyUrl;
				}
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				Close();
			}
		}
		/// <summary>
		/// This path never writes to AgentSettings.
		/// </summary>
		private void m_cancelButton_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = System.Windows.Forms.DialogResult.None;
			Close();
        }

        protected override void OnHelpRequested(System.Windows.Forms.HelpEventArgs hevent)
        {
            HelpUtils.ShowHelp(this, "DZ_WinAgent_D_ChangeProxySettings.html");
            // Marking the event handled keeps the default help processing from also running.
            hevent.Handled = true;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
            this.m_mainLayout = new TableLayoutPanel();
            this.m_proxyServerGroupBox = new GroupBox();
            this.m_proxyServer = new ProxyServerUserControl();
            this.m_okButton = new Button();
            this.m_cancelButton = new Button();
            m_mainLayout.SuspendLayout();
            m_proxyServerGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            this.m_mainLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_mainLayout.ColumnCount = 3;
            this.m_mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.m_mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            this.m_mainLayout.Controls.Add(this.m_proxyServerGroupBox, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_okButton, 1, 2);
            this.m_mainLayout.Controls.Add(this.m_cancelButton, 2, 2);
            this.m_mainLayout.Dock = DockStyle.Fill;
            this.m_mainLayout.Location = new System.Drawing.Point(9, 9);
            this.m_mainLayout.Name = "m_mainLayout";
            this.m_mainLayout.RowCount = 3;
            this.m_mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.m_mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.m_mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.m_mainLayout.Size = new System.Drawing.Size(384, 119);
            this.m_mainLayout.TabIndex = 0;
            // 
            // m_proxyServerGroupBox
            // 
            this.m_mainLayout.SetColumnSpan(this.m_proxyServerGroupBox, 3);
            this.m_proxyServerGroupBox.AutoSize = true;
            this.m_proxyServerGroupBox.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_proxyServerGroupBox.Controls.Add(this.m_proxyServer);
            this.m_proxyServerGroupBox.Dock = DockStyle.Fill;
            this.m_proxyServerGroupBox.Location = new System.Drawing.Point(3, 3);
            this.m_proxyServerGroupBox.Name = "m_proxyServerGroupBox";
            this.m_proxyServerGroupBox.Padding = new Padding(9, 4, 9, 9);
            this.m_proxyServerGroupBox.Size = new System.Drawing.Size(378, 81);
            this.m_proxyServerGroupBox.TabIndex = 5;
            this.m_proxyServerGroupBox.TabStop = false;
            this.m_proxyServerGroupBox.Text = "&Proxy Server";
            // 
            // m_proxyServer
            // 
            this.m_proxyServer.AutoSize = true;
            this.m_proxyServer.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.m_proxyServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_proxyServer.Location = new System.Drawing.Point(9, 17);
            this.m_proxyServer.Name = "m_proxyServer";
            this.m_proxyServer.Size = new System.Drawing.Size(360, 55);
            this.m_proxyServer.TabIndex = 6;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.m_okButton.Location = new System.Drawing.Point(225, 93);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 20;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(306, 93);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 21;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(m_cancelButton_Click);
            // 
            // ChangeProxyServerDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(402, 137);
            this.Controls.Add(this.m_mainLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeProxyServerDialog";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.Text = "Change Proxy Server Settings";
            m_mainLayout.ResumeLayout(false);
            m_mainLayout.PerformLayout();
            m_proxyServerGroupBox.ResumeLayout(false);
            m_proxyServerGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
		#endregion
    }
}
