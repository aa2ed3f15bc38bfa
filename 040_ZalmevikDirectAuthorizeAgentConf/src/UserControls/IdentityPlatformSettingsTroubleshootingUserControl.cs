/*
 * Stacks three group boxes for diagnostics, cache and customer support in a one-column table,
 * where the last row takes whatever height is left. The Model setter hands only the model's
 * LogModel to the customer support control. The diagnostics and cache controls get nothing from
 * the model here.
 */
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    /// <summary>
    /// Associated Troubleshooting View for the Identity Platform settings
    /// </summary>
    public class IdentityPlatformSettingsTroubleshootingUserControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IdentityPlatformSettingsTroubleshootingUserControl()
        {
            InitializeComponent();
        }

        internal Model Model
        {
            get
            {
                return m_model;
            }
            set
            {
                m_model = value;
                // A null model clears the support control's model instead of dereferencing
                // LogModel, so the view can be unbound safely.
                m_customerSupportUserCtrl.Model = value == null ? null : value.LogModel;
            }
        }

        private Model m_model;

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"> true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Nothing in InitializeComponent assigns components, so this branch is skipped. The
            // child controls are released through base.Dispose as members of Controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Initialize the control for display.
        /// </summary>
        private void InitializeComponent()
        {
            m_troubleshootingLayout = new System.Windows.Forms.TableLayoutPanel();
            m_diagnosticsGroupBox = new System.Windows.Forms.GroupBox();
            m_identityPlatformDiagnosticsUserControl = new IdentityPlatformDiagnosticsUserControl();
            m_cacheGroupBox = new System.Windows.Forms.GroupBox();
            m_authenticationCacheUserControl = new AuthenticationCacheUserControl();
            m_supportGroupBox = new System.Windows.Forms.GroupBox();
            m_customerSupportUserCtrl = new CustomerSupportUserControl();
            m_troubleshootingLayout.SuspendLayout();
            m_diagnosticsGroupBox.SuspendLayout();
            m_cacheGroupBox.SuspendLayout();
            m_supportGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // m_troubleshootingLayout
            // 
            m_troubleshootingLayout.ColumnCount = 1;
            m_troubleshootingLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_troubleshootingLayout.Controls.Add(m_diagnosticsGroupBox, 0, 0);
            m_troubleshootingLayout.Controls.Add(m_cacheGroupBox, 0, 1);
            m_troubleshootingLayout.Controls.Add(m_supportGroupBox, 0, 2);
            m_troubleshootingLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            m_troubleshootingLayout.Location = new System.Drawing.Point(0, 0);
            m_troubleshootingLayout.Name = "m_troubleshootingLayout";
            m_troubleshootingLayout.RowCount = 3;
            m_troubleshootingLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_troubleshootingLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_troubleshootingLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_troubleshootingLayout.Size = new System.Drawing.Size(400, 300);
            m_troubleshootingLayout.TabIndex = 2;
            // 
            // m_diagnosticsGroupBox
            // 
            m_diagnosticsGroupBox.AutoSize = true;
            m_diagnosticsGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_diagnosticsGroupBox.Controls.Add(m_identityPlatformDiagnosticsUserControl);
            m_diagnosticsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_diagnosticsGroupBox.Location = new System.Drawing.Point(3, 3);
            m_diagnosticsGroupBox.Name = "m_diagnosticsGroupBox";
            m_diagnosticsGroupBox.Padding = new System.Windows.Forms.Padding(9, 4, 9, 9);
            m_diagnosticsGroupBox.Size = new System.Drawing.Size(394, 87);
            m_diagnosticsGroupBox.TabIndex = 0;
            m_diagnosticsGroupBox.TabStop = false;
            m_diagnosticsGroupBox.Text = "Diagnostics";
            // 
            // m_identityPlatformDiagnosticsUserControl
            // 
            m_identityPlatformDiagnosticsUserControl.AutoSize = true;
            m_identityPlatformDiagnosticsUserControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_identityPlatformDiagnosticsUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            m_identityPlatformDiagnosticsUserControl.Location = new System.Drawing.Point(9, 17);
            m_identityPlatformDiagnosticsUserControl.Name = "m_identityPlatformDiagnosticsUserControl";
            m_identityPlatformDiagnosticsUserControl.Size = new System.Drawing.Size(376, 61);
            m_identityPlatformDiagnosticsUserControl.TabIndex = 1;
            // 
            // m_cacheGroupBox
            // 
            m_cacheGroupBox.AutoSize = true;
            m_cacheGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_cacheGroupBox.Controls.Add(m_authenticationCacheUserControl);
            m_cacheGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_cacheGroupBox.Location = new System.Drawing.Point(3, 96);
            m_cacheGroupBox.Name = "m_cacheGroupBox";
            m_cacheGroupBox.Padding = new System.Windows.Forms.Padding(9, 4, 9, 9);
            m_cacheGroupBox.Size = new System.Drawing.Size(394, 87);
            m_cacheGroupBox.TabIndex = 1;
            m_cacheGroupBox.TabStop = false;
            m_cacheGroupBox.Text = "Cache";
            // 
            // m_authenticationCacheUserControl
            // 
            m_authenticationCacheUserControl.AuthenticationCacheText = "Data is cached to improve performance and permit off-line operation. You can refresh the cache to ensure the agent is using the most current data.";
            m_authenticationCacheUserControl.AutoSize = true;
            m_authenticationCacheUserControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_authenticationCacheUserControl.Dock = System.Windows.Forms.DockStyle.Fill;
            m_authenticationCacheUserControl.Location = new System.Drawing.Point(9, 17);
            m_authenticationCacheUserControl.Name = "m_authenticationCacheUserControl";
            m_authenticationCacheUserControl.Size = new System.Drawing.Size(376, 61);
            m_authenticationCacheUserControl.TabIndex = 1;
            // 
            // m_supportGroupBox
            // 
            m_supportGroupBox.Controls.Add(m_customerSupportUserCtrl);
            m_supportGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_supportGroupBox.Location = new System.Drawing.Point(3, 189);
            m_supportGroupBox.Name = "m_supportGroupBox";
            m_supportGroupBox.Padding = new System.Windows.Forms.Padding(9, 4, 9, 9);
            m_supportGroupBox.Size = new System.Drawing.Size(394, 108);
            m_supportGroupBox.TabIndex = 2;
            m_supportGroupBox.TabStop = false;
            m_supportGroupBox.Text = "Customer support";
            // 
            // m_customerSupportUserCtrl
            // 
            m_customerSupportUserCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            m_customerSupportUserCtrl.Location = new System.Drawing.Point(9, 17);
            m_customerSupportUserCtrl.Name = "m_customerSupportUserCtrl";
            m_customerSupportUserCtrl.Size = new System.Drawing.Size(376, 82);
            m_customerSupportUserCtrl.TabIndex = 0;
            // 
            // IdentityPlatformSettingsTroubleshootingUserControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(m_troubleshootingLayout);
            Name = "IdentityPlatformSettingsTroubleshootingUserControl";
            Size = new System.Drawing.Size(400, 300);
            m_troubleshootingLayout.ResumeLayout(false);
            m_troubleshootingLayout.PerformLayout();
            m_diagnosticsGroupBox.ResumeLayout(false);
            m_diagnosticsGroupBox.PerformLayout();
            m_cacheGroupBox.ResumeLayout(false);
            m_cacheGroupBox.PerformLayout();
            m_supportGroupBox.ResumeLayout(false);
            ResumeLayout(false);
        }
        private System.Windows.Forms.TableLayoutPanel m_troubleshootingLayout;
        private System.Windows.Forms.GroupBox m_diagnosticsGroupBox;
        private System.Windows.Forms.GroupBox m_cacheGroupBox;
        private AuthenticationCacheUserControl m_authenticationCacheUserControl;
        private System.Windows.Forms.GroupBox m_supportGroupBox;
        private CustomerSupportUserControl m_customerSupportUserCtrl;
        private IdentityPlatformDiagnosticsUserControl m_identityPlatformDiagnosticsUserControl;
        private System.ComponentModel.IContainer components = null;
    }
}
