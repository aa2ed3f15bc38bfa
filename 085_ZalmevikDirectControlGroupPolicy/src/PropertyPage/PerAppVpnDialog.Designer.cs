namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PerAppVpnDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton m_vpnSameGPLabel;
        private System.Windows.Forms.RadioButton m_vpnOthersLabel;
        private System.Windows.Forms.TextBox m_vpnOthers;
        private System.Windows.Forms.ComboBox m_vpnDefined;
        private System.Windows.Forms.TextBox m_vpn;
        private System.Windows.Forms.Label m_pkgLabel;
        private System.Windows.Forms.TextBox m_pkg;
        private System.Windows.Forms.TableLayoutPanel m_layout;
        private System.Windows.Forms.Panel m_vpnPanel;
        private System.Windows.Forms.Label m_vpnLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PerAppVpnDialog));
            this.m_vpnOthersLabel = new System.Windows.Forms.RadioButton();
            this.m_vpnOthers = new System.Windows.Forms.TextBox();
            this.m_vpnSameGPLabel = new System.Windows.Forms.RadioButton();
            this.m_vpnDefined = new System.Windows.Forms.ComboBox();
            this.m_vpn = new System.Windows.Forms.TextBox();
            this.m_pkgLabel = new System.Windows.Forms.Label();
            this.m_pkg = new System.Windows.Forms.TextBox();
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_vpnPanel = new System.Windows.Forms.Panel();
            this.m_vpnLabel = new System.Windows.Forms.Label();
            this.m_layout.SuspendLayout();
            this.m_vpnPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_vpnOthersLabel
            // 
            resources.ApplyResources(this.m_vpnOthersLabel, "m_vpnOthersLabel");
            this.m_layout.SetColumnSpan(this.m_vpnOthersLabel, 2);
            this.m_vpnOthersLabel.Name = "m_vpnOthersLabel";
            this.m_vpnOthersLabel.TabStop = true;
            this.m_vpnOthersLabel.UseVisualStyleBackColor = true;
            this.m_vpnOthersLabel.CheckedChanged += new System.EventHandler(this.m_vpnProfileType_CheckedChanged);
            // 
            // m_vpnOthers
            // 
            this.m_layout.SetColumnSpan(this.m_vpnOthers, 2);
            resources.ApplyResources(this.m_vpnOthers, "m_vpnOthers");
            this.m_vpnOthers.Name = "m_vpnOthers";
            // 
            // m_vpnSameGPLabel
            // 
            resources.ApplyResources(this.m_vpnSameGPLabel, "m_vpnSameGPLabel");
            this.m_layout.SetColumnSpan(this.m_vpnSameGPLabel, 2);
            this.m_vpnSameGPLabel.Name = "m_vpnSameGPLabel";
            this.m_vpnSameGPLabel.TabStop = true;
            this.m_vpnSameGPLabel.UseVisualStyleBackColor = true;
            this.m_vpnSameGPLabel.CheckedChanged += new System.EventHandler(this.m_vpnProfileType_CheckedChanged);
            // 
            // m_vpnDefined
            // 
            this.m_layout.SetColumnSpan(this.m_vpnDefined, 2);
            this.m_vpnDefined.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_vpnDefined.FormattingEnabled = true;
            resources.ApplyResources(this.m_vpnDefined, "m_vpnDefined");
            this.m_vpnDefined.Name = "m_vpnDefined";
            // 
            // m_vpn
            // 
            resources.ApplyResources(this.m_vpn, "m_vpn");
            this.m_vpn.Name = "m_vpn";
            // 
            // m_pkgLabel
            // 
            resources.ApplyResources(this.m_pkgLabel, "m_pkgLabel");
            this.m_pkgLabel.Name = "m_pkgLabel";
            // 
            // m_pkg
            // 
            resources.ApplyResources(this.m_pkg, "m_pkg");
            this.m_pkg.Name = "m_pkg";
            // 
            // m_layout
            // 
            resources.ApplyResources(this.m_layout, "m_layout");
            this.m_layout.Controls.Add(this.m_vpnOthers, 0, 5);
            this.m_layout.Controls.Add(this.m_vpnOthersLabel, 0, 4);
            this.m_layout.Controls.Add(this.m_vpnSameGPLabel, 0, 2);
            this.m_layout.Controls.Add(this.m_pkgLabel, 0, 0);
            this.m_layout.Controls.Add(this.m_vpnDefined, 0, 3);
            this.m_layout.Controls.Add(this.m_pkg, 1, 0);
            this.m_layout.Controls.Add(this.m_vpnPanel, 0, 1);
            this.m_layout.Name = "m_layout";
            // 
            // m_vpnPanel
            // 
            this.m_layout.SetColumnSpan(this.m_vpnPanel, 2);
            this.m_vpnPanel.Controls.Add(this.m_vpnLabel);
            this.m_vpnPanel.Controls.Add(this.m_vpn);
            resources.ApplyResources(this.m_vpnPanel, "m_vpnPanel");
            this.m_vpnPanel.Name = "m_vpnPanel";
            // 
            // m_vpnLabel
            // 
            resources.ApplyResources(this.m_vpnLabel, "m_vpnLabel");
            this.m_vpnLabel.Name = "m_vpnLabel";
            // 
            // PerAppVpnDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_layout);
            this.Name = "PerAppVpnDialog";
            this.Controls.SetChildIndex(this.m_layout, 0);
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.m_vpnPanel.ResumeLayout(false);
            this.m_vpnPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
