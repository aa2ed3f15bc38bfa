using System.ComponentModel;
namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class PluginFirewallProxyPanel
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PluginFirewallProxyPanel));
            this.m_ipLabel = new System.Windows.Forms.Label();
            this.m_ip = new System.Windows.Forms.TextBox();
            this.m_portLabel = new System.Windows.Forms.Label();
            this.m_port = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_ipLabel
            // 
            resources.ApplyResources(this.m_ipLabel, "m_ipLabel");
            this.m_ipLabel.Name = "m_ipLabel";
            // 
            // m_ip
            // 
            resources.ApplyResources(this.m_ip, "m_ip");
            this.m_ip.Name = "m_ip";
            this.m_ip.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_portLabel
            // 
            resources.ApplyResources(this.m_portLabel, "m_portLabel");
            this.m_portLabel.Name = "m_portLabel";
            // 
            // m_port
            // 
            resources.ApplyResources(this.m_port, "m_port");
            this.m_port.Name = "m_port";
            this.m_port.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // PluginFirewallProxyPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_port);
            this.Controls.Add(this.m_portLabel);
            this.Controls.Add(this.m_ipLabel);
            this.Controls.Add(this.m_ip);
            this.Name = "PluginFirewallProxyPanel";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label m_ipLabel;
        private System.Windows.Forms.TextBox m_ip;
        private System.Windows.Forms.Label m_portLabel;
        private System.Windows.Forms.TextBox m_port;
    }
}
