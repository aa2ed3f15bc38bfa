namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginPolicyPage
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginPolicyPage));
            this.m_separator = new System.Windows.Forms.Label();
            this.m_disabled = new System.Windows.Forms.RadioButton();
            this.m_enabled = new System.Windows.Forms.RadioButton();
            this.m_notConfig = new System.Windows.Forms.RadioButton();
            this.m_policyName = new System.Windows.Forms.Label();
            this.m_picture = new System.Windows.Forms.PictureBox();
            this.m_panel = new System.Windows.Forms.TableLayoutPanel();
            this.m_enablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_policyNamePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_helpProvider = new System.Windows.Forms.HelpProvider();
            this.m_labelText = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_picture)).BeginInit();
            this.m_panel.SuspendLayout();
            this.m_policyNamePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_separator
            // 
            resources.ApplyResources(this.m_separator, "m_separator");
            this.m_separator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_separator.Name = "m_separator";
            // 
            // m_disabled
            // 
            resources.ApplyResources(this.m_disabled, "m_disabled");
            this.m_disabled.Name = "m_disabled";
            this.m_disabled.TabStop = true;
            this.m_disabled.CheckedChanged += new System.EventHandler(this.Option_CheckedChanged);
            // 
            // m_enabled
            // 
            resources.ApplyResources(this.m_enabled, "m_enabled");
            this.m_enabled.Name = "m_enabled";
            this.m_enabled.TabStop = true;
            this.m_enabled.CheckedChanged += new System.EventHandler(this.Option_CheckedChanged);
            // 
            // m_notConfig
            // 
            resources.ApplyResources(this.m_notConfig, "m_notConfig");
            this.m_notConfig.Name = "m_notConfig";
            this.m_notConfig.TabStop = true;
            this.m_notConfig.CheckedChanged += new System.EventHandler(this.Option_CheckedChanged);
            // 
            // m_policyName
            // 
            resources.ApplyResources(this.m_policyName, "m_policyName");
            this.m_policyName.Name = "m_policyName";
            this.m_policyName.UseMnemonic = false;
            // 
            // m_picture
            // 
            resources.ApplyResources(this.m_picture, "m_picture");
            this.m_picture.Name = "m_picture";
            this.m_picture.TabStop = false;
            // 
            // m_panel
            // 
            resources.ApplyResources(this.m_panel, "m_panel");
            this.m_panel.Controls.Add(this.m_notConfig, 0, 3);
            this.m_panel.Controls.Add(this.m_separator, 0, 2);
            this.m_panel.Controls.Add(this.m_enabled, 0, 4);
            this.m_panel.Controls.Add(this.m_enablePanel, 0, 5);
            this.m_panel.Controls.Add(this.m_policyNamePanel, 0, 0);
            this.m_panel.Controls.Add(this.m_disabled, 0, 7);
            this.m_panel.Controls.Add(this.m_labelText, 0, 6);
            this.m_panel.Name = "m_panel";
            // 
            // m_enablePanel
            // 
            resources.ApplyResources(this.m_enablePanel, "m_enablePanel");
            this.m_enablePanel.Name = "m_enablePanel";
            // 
            // m_policyNamePanel
            // 
            resources.ApplyResources(this.m_policyNamePanel, "m_policyNamePanel");
            this.m_policyNamePanel.Controls.Add(this.m_picture, 0, 0);
            this.m_policyNamePanel.Controls.Add(this.m_policyName, 1, 0);
            this.m_policyNamePanel.Name = "m_policyNamePanel";
            // 
            // m_labelText
            // 
            resources.ApplyResources(this.m_labelText, "m_labelText");
            this.m_labelText.Name = "m_labelText";
            // 
            // PluginPolicyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_panel);
            this.Name = "PluginPolicyPage";
            ((System.ComponentModel.ISupportInitialize)(this.m_picture)).EndInit();
            this.m_panel.ResumeLayout(false);
            this.m_panel.PerformLayout();
            this.m_policyNamePanel.ResumeLayout(false);
            this.m_policyNamePanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label m_separator;
        private System.Windows.Forms.Label m_policyName;
        private System.Windows.Forms.PictureBox m_picture;
        private System.Windows.Forms.TableLayoutPanel m_panel;
        private System.Windows.Forms.RadioButton m_disabled;
        private System.Windows.Forms.RadioButton m_enabled;
        private System.Windows.Forms.RadioButton m_notConfig;
        private System.Windows.Forms.TableLayoutPanel m_enablePanel;
        private System.Windows.Forms.HelpProvider m_helpProvider;
        private System.Windows.Forms.TableLayoutPanel m_policyNamePanel;
        private System.Windows.Forms.Label m_labelText;
    }
}
