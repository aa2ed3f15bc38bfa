/*
 * Lays out the multi-factor page: an enable checkbox wired to its change handler, above a user
 * list that resizes with the page.
 */
namespace Zalmevik.WinAgent.Config
{
	public partial class ZonelessPage
	{
		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.m_mfaEnabled = new System.Windows.Forms.CheckBox();
			this.m_mfaControl = new Zalmevik.DirectAuthorize.Mfa.MfaUserList();
			this.panel3.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
			this.m_headerPanel.SuspendLayout();
			this.m_mainPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// m_helpProvider
			//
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
			this.m_headerDescription.Text = "Enable multi-factor authentication on Windows login";
			this.m_helpProvider.SetShowHelp(this.m_headerDescription, false);
			// 
			// m_headerIcon
			// 
			this.m_helpProvider.SetShowHelp(this.m_headerIcon, false);
			// 
			// m_headerTitle
			// 
			this.m_headerTitle.Size = new System.Drawing.Size(160, 13);
			this.m_headerTitle.Text = "Multi-factor authentication";
			this.m_helpProvider.SetShowHelp(this.m_headerTitle, false);
			// 
			// m_headerPanel
			// 
			this.m_helpProvider.SetShowHelp(this.m_headerPanel, false);
			// 
			// m_mainPanel
			// 
			this.m_mainPanel.Controls.Add(this.m_mfaControl);
			this.m_mainPanel.Controls.Add(this.m_mfaEnabled);
			this.m_helpProvider.SetShowHelp(this.m_mainPanel, false);
			// 
			// m_mfaEnabled
			// 
			this.m_mfaEnabled.AutoSize = true;
			this.m_mfaEnabled.Location = new System.Drawing.Point(1, 1);
			this.m_mfaEnabled.Name = "m_mfaEnabled";
			this.m_mfaEnabled.Size = new System.Drawing.Size(270, 17);
			this.m_mfaEnabled.TabIndex = 4;
			this.m_mfaEnabled.Text = "&Enable multi-factor authentication on Windows login";
			this.m_mfaEnabled.UseVisualStyleBackColor = true;
			this.m_mfaEnabled.CheckedChanged += new System.EventHandler(this.m_mfaEnabled_CheckedChanged);
			// 
			// m_mfaControl
			// 
			this.m_mfaControl.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.m_mfaControl.Location = new System.Drawing.Point(14, 18);
			this.m_mfaControl.Name = "m_mfaControl";
			this.m_mfaControl.Size = new System.Drawing.Size(409, 198);
			this.m_mfaControl.TabIndex = 10;
			// 
			// ZonelessPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Description = "Enable multi-factor authentication on Windows login";
			this.Name = "ZonelessPage";
			this.m_helpProvider.SetShowHelp(this, false);
			this.Title = "Multi-factor authentication";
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

		private System.Windows.Forms.CheckBox m_mfaEnabled;
		private Zalmevik.DirectAuthorize.Mfa.MfaUserList m_mfaControl;
	}
}
