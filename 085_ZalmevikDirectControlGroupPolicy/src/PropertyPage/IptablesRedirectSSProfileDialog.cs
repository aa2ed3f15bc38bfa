/*
 * Edits one redirect entry made of an IP address and a port. The constructor itself registers both
 * list columns and data keys, so the keys are fixed and no separate Initialize call is needed.
 * ValidateData checks the address first and then the port, in each case for emptiness before
 * format, and stops at the first failure by focusing the field and showing an error.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public class IptablesRedirectSSProfileDialog: PluginListItemDialog
    {
        /// <summary>
        /// Data keys under which the address and port text are encoded.
        /// </summary>
        const string VALUE_IP_ADDRESS = "IpAddress";
        const string VALUE_PORT = "Port";

        public IptablesRedirectSSProfileDialog()
        {
            InitializeComponent();
            RegisterColumn(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_FIREWALL_IPTABLES_Redirect_COLUMN_IP_ADDRESS, m_ipAddress);
            RegisterColumn(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_FIREWALL_IPTABLES_Redirect_COLUMN_PORT, m_port);
            Register(VALUE_IP_ADDRESS, m_ipAddress, "");
            Register(VALUE_PORT, m_port, "");
        }

        /// <summary>
        /// Verify the validity of the information entered by the dialog.
        /// </summary>
        /// <returns>true if validation is passed.</returns>
        protected override bool ValidateData()
        {
            // Test if IP Address is null of empty
            if (m_ipAddress.Text.Length == 0)
            {
                Focus(m_ipAddress);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_IP_EMPTY);
                return false;
            }
            // The empty check above uses the untrimmed length, so whitespace-only input passes it
            // and is rejected here instead, since the trimmed text is what gets validated.
            if(!IsValidIPRange(m_ipAddress.Text.Trim()))
            {
                Focus(m_ipAddress);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_REDIRECT_IPADDRESS_INVALID);
                return false;
            }
            if (m_port.Text.Length == 0)
            {
                Focus(m_port);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_EMPTY);
                return false;
            }
            // The literal "*" is accepted even when IsValidPortRange rejects it, but it is
            // compared untrimmed, so " *" passes only if IsValidPortRange accepts its trimmed
            // form.
            if (!IsValidPortRange(m_port.Text.Trim()) && (!m_port.Text.Equals("*")))
            {
                Focus(m_port);
                MessageBox.ShowError(Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_INVALID);
                return false;
            }
            return true;
        }

        #region Designer generated code

        private IContainer components;
        private TextBox m_port;
        private TextBox m_ipAddress;
        private Label m_portLabel;
        private Label m_ipAddressLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and captions for the two text boxes and their labels come from the form's
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(IptablesRedirectSSProfileDialog));
            this.m_port = new TextBox();
            this.m_portLabel = new Label();
            this.m_ipAddress = new TextBox();
            this.m_ipAddressLabel = new Label();
            this.SuspendLayout();
            // 
            // m_port
            // 
            resources.ApplyResources(this.m_port, "m_port");
            this.m_port.Name = "m_port";
            // 
            // m_portLabel
            // 
            resources.ApplyResources(this.m_portLabel, "m_portLabel");
            this.m_portLabel.Name = "m_portLabel";
            // 
            // m_ipAddress
            // 
            resources.ApplyResources(this.m_ipAddress, "m_ipAddress");
            this.m_ipAddress.Name = "m_ipAddress";
            // 
            // m_ipAddressLabel
            // 
            resources.ApplyResources(this.m_ipAddressLabel, "m_ipAddressLabel");
            this.m_ipAddressLabel.Name = "m_ipAddressLabel";
            // 
            // IptablesRedirectSSProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_port);
            this.Controls.Add(this.m_portLabel);
            this.Controls.Add(this.m_ipAddress);
            this.Controls.Add(this.m_ipAddressLabel);
            this.Name = "IptablesRedirectSSProfileDialog";
            this.Controls.SetChildIndex(this.m_ipAddressLabel, 0);
            this.Controls.SetChildIndex(this.m_ipAddress, 0);
            this.Controls.SetChildIndex(this.m_portLabel, 0);
            this.Controls.SetChildIndex(this.m_port, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
