namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    partial class ZoneSettingsTroubleshootingUserControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_troubleshootingLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_diagnosticsGroupBox = new System.Windows.Forms.GroupBox();
            this.m_zoneDiagnosticsUserControl = new Zalmevik.DirectAuthorize.Agent.Config.UserControls.ZoneDiagnosticsUserControl();
            this.m_cacheGroupBox = new System.Windows.Forms.GroupBox();
            this.m_authenticationCacheUserControl = new Zalmevik.DirectAuthorize.Agent.Config.UserControls.AuthenticationCacheUserControl();
            this.m_supportGroupBox = new System.Windows.Forms.GroupBox();
            this.m_customerSupportUserCtrl = new Zalmevik.DirectAuthorize.Agent.Config.UserControls.CustomerSupportUserControl();
            this.m_troubleshootingLayout.SuspendLayout();
            this.m_diagnosticsGroupBox.SuspendLayout();
            this.m_cacheGroupBox.SuspendLayout();
            this.m_supportGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_troubleshootingLayout
            // 
            this.m_troubleshootingLayout.ColumnCount = 1;
            this.m_troubleshootingLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_troubleshootingLayout.Controls.Add(this.m_diagnosticsGroupBox, 0, 0);
            this.m_troubleshootingLayout.Controls.Add(this.m_cacheGroupBox, 0, 1);
            this.m_troubleshootingLayout.Controls.Add(this.m_supportGroupBox, 0, 2);
            this.m_troubleshootingLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_troubleshootingLayout.Location = new System.Drawing.Point(0, 0);
            this.m_troubleshootingLayout.Name = "m_troubleshootingLayout";
            this.m_troubleshootingLayout.RowCount = 3;
            this.m_troubleshootingLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_troubleshootingLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_troubleshootingLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_troubleshootingLayout.Size = new System.Drawing.Size(400, 300);
            this.m_troubleshootingLayout.TabIndex = 1;
            // 
            // m_diagnosticsGroupBox
            // 
            this.m_diagnosticsGroupBox.AutoSize = true;
            this.m_diagnosticsGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_diagnosticsGroupBox.Controls.Add(this.m_zoneDiagnosticsUserControl);
            this.m_diagnosticsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_diagnosticsGroupBox.Location = new System.Drawing.Point(3, 3);
            this.m_diagnosticsGroupBox.Name = "m_diagnosticsGroupBox";
            this.m_diagnosticsGroupBox.Padding = new System.Windows.Forms.Padding(9, 4, 9, 9);
            this.m_diagnosticsGroupBox.Size = new System.Drawing.Size(394, 87);
            this.m_diagnosticsGroupBox.TabIndex = 0;
            this.m_diagnosticsGroupBox.TabStop = false;
            this.m_diagnosticsGroupBox.Text = "Diagnostics";
            // 
            // m_zoneDiagnosticsUserControl
            // 
            this.m_zoneDiagnosticsUserControl.AutoSize = true;
            this.m_zoneDiagnosticsUserControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_zoneDiagnosticsUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_zoneDiagnosticsUserControl.Location = new System.Drawing.Point(9, 17);
            this.m_zoneDiagnosticsUserControl.Name = "m_zoneDiagnosticsUserControl";
            this.m_zoneDiagnosticsUserControl.Size = new System.Drawing.Size(376, 61);
            this.m_zoneDiagnosticsUserControl.TabIndex = 1;
            // 
            // m_cacheGroupBox
            // 
            this.m_cacheGroupBox.AutoSize = true;
            this.m_cacheGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_cacheGroupBox.Controls.Add(this.m_authenticationCacheUserControl);
            this.m_cacheGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_cacheGroupBox.Location = new System.Drawing.Point(3, 96);
            this.m_cacheGroupBox.Name = "m_cacheGroupBox";
            this.m_cacheGroupBox.Padding = new System.Windows.Forms.Padding(9, 4, 9, 9);
            this.m_cacheGroupBox.Size = new System.Drawing.Size(394, 100);
            this.m_cacheGroupBox.TabIndex = 1;
            this.m_cacheGroupBox.TabStop = false;
            this.m_cacheGroupBox.Text = "Authorization cache";
            // 
            // m_authenticationCacheUserControl
            // 
            this.m_authenticationCacheUserControl.AuthenticationCacheText = "Authorization information is cached to improve performance and permit off-line op" +
    "eration.  You can refresh the cache to ensure the agent is using the most curren" +
    "t authorization information.";
            this.m_authenticationCacheUserControl.AutoSize = true;
            this.m_authenticationCacheUserControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_authenticationCacheUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_authenticationCacheUserControl.Location = new System.Drawing.Point(9, 17);
            this.m_authenticationCacheUserControl.Name = "m_authenticationCacheUserControl";
            this.m_authenticationCacheUserControl.Size = new System.Drawing.Size(376, 74);
            this.m_authenticationCacheUserControl.TabIndex = 1;

            // 
            // m_supportGroupBox
            // 
            this.m_supportGroupBox.Controls.Add(this.m_customerSupportUserCtrl);
            this.m_supportGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_supportGroupBox.Location = new System.Drawing.Point(3, 202);
            this.m_supportGroupBox.Name = "m_supportGroupBox";
            this.m_supportGroupBox.Padding = new System.Windows.Forms.Padding(9, 4, 9, 9);
            this.m_supportGroupBox.Size = new System.Drawing.Size(394, 95);
            this.m_supportGroupBox.TabIndex = 2;
            this.m_supportGroupBox.TabStop = false;
            this.m_supportGroupBox.Text = "Customer support";

            // 
            // m_customerSupportUserCtrl
            // 
            this.m_customerSupportUserCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_customerSupportUserCtrl.Location = new System.Drawing.Point(9, 17);
            this.m_customerSupportUserCtrl.MinimumSize = new System.Drawing.Size(240, 62);
            this.m_customerSupportUserCtrl.Name = "m_customerSupportUserCtrl";
            this.m_customerSupportUserCtrl.Size = new System.Drawing.Size(376, 69);
            this.m_customerSupportUserCtrl.TabIndex = 0;
            // 
            // ZoneSettingsTroubleshootingUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_troubleshootingLayout);
            this.Name = "ZoneSettingsTroubleshootingUserControl";
            this.Size = new System.Drawing.Size(400, 300);
            this.m_troubleshootingLayout.ResumeLayout(false);
            this.m_troubleshootingLayout.PerformLayout();
            this.m_diagnosticsGroupBox.ResumeLayout(false);
            this.m_diagnosticsGroupBox.PerformLayout();
            this.m_cacheGroupBox.ResumeLayout(false);
            this.m_cacheGroupBox.PerformLayout();
            this.m_supportGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
