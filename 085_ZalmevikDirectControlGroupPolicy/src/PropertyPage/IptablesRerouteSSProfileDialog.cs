/*
 * Defines a list-item dialog for a reroute rule: a host and port, a proxy address and port, a
 * package name and a network interface. The constructor creates the controls, shows host, port,
 * proxy IP and proxy port as columns, and registers all six fields under named values.
 * ValidateData checks host, port, proxy IP, proxy port and package name in that order. On the
 * first failure it focuses that field, shows an error and returns false.
 */
using System;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Only the network interface is left unvalidated; it is a drop-down list registered with
    /// NETWORK_INTERFACE_SELECTION.
    /// </summary>
    public class IptablesRerouteSSProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// The host field is the m_ipAddress text box, stored under the value name "HostName".
        /// </summary>
        private const string VALUE_HOST_NAME = "HostName";
        private const string VALUE_PORT = "Port";
        private const string VALUE_PROXY_IP = "ProxyIp";
        private const string VALUE_PROXY_PORT = "ProxyPort";
        private const string VALUE_PACKAGENAME = "PackageName";
        private const string VALUE_NETWORK_INTERFACE = "NetworkInterface";

        // Ip tables interface Selection to store inside GPO
        private static readonly string[] NETWORK_INTERFACE_SELECTION =
        {
            "*",
            "wifi",
            "data"
        };

        /// <summary>
        /// InitializeComponent must run before the Register calls, since it creates every control
        /// they bind.
        /// </summary>
        public IptablesRerouteSSProfileDialog()
        {
            InitializeComponent();

            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_HOSTNAME, m_ipAddress);
            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PORT, m_port);
            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PROXY_IP, m_proxyIP);
            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_Reroute_COLUMN_PROXY_PORT, m_proxyPort);

            // m_ipAddress, not m_hostName, supplies the HostName value and the host column.
            Register(VALUE_HOST_NAME, m_ipAddress);
            Register(VALUE_PORT, m_port);
            Register(VALUE_PROXY_IP, m_proxyIP);
            Register(VALUE_PROXY_PORT, m_proxyPort);
            Register(VALUE_PACKAGENAME, m_packageName);
            Register(VALUE_NETWORK_INTERFACE, NETWORK_INTERFACE_SELECTION, m_networkInterface);
        }

        /// <summary>
        /// Each check returns as soon as it fails, so at most one error is shown per call.
        /// </summary>
        protected override Boolean ValidateData()
        {
            /* Validate host name or ip address? */
            if (m_ipAddress.Text.Length == 0)
            {
                Focus(m_ipAddress);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_IP_EMPTY);
                return false;
            }

            /* Validate the host name or ip is valid */
            if (!IsValidDomainName(m_ipAddress.Text) &&
                !m_ipAddress.Text.Equals("*") &&
                !IsValidIPRange(m_ipAddress.Text))
            {
                Focus(m_ipAddress);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_INVALID);
                return false;
            }

            /* Validate Port is empty */
            if (m_port.Text.Length == 0)
            {
                Focus(m_port);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_EMPTY);
                return false;
            }

            // Port ranges and "*" are allowed here; the range test gets the trimmed text, the
            // wildcard test the raw text.
            if (!IsValidPortRange(m_port.Text.Trim()) && !m_port.Text.Equals("*"))
            {
                Focus(m_port);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_HOST_PORT_INVALID);
                return false;
            }

            /* Validate Proxy IP */
            if (m_proxyIP.Text.Length == 0)
            {
                // Shows the same empty-IP message as the host check; the focus move tells the user
                // which field is meant.
                Focus(m_proxyIP);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_IP_EMPTY);
                return false;
            }

            /* Don't accept the hostname, wildcard. Only IPv4 or IPv6 is allowed */
            if (!Validator.IsValidIpAddress(m_proxyIP.Text))
            {
                Focus(m_proxyIP);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_IPADDRESS_INVALID);
                return false;
            }

            /* Validate proxy port is empty */
            if (m_proxyPort.Text.Length == 0)
            {
                Focus(m_proxyPort);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_EMPTY);
                return false;
            }

            /* Validate proxy port is invalid */
            if (!IsValidPort(m_proxyPort.Text))
            {
                Focus(m_proxyPort);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_INVALID);
                return false;
            }

            /* Validate PackageName is empty */
            if (m_packageName.Text.Length == 0)
            {
                Focus(m_packageName);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PACKAGE_NAME_EMPTY);
                return false;
            }

            /* Validate the Package Name is valid */
            if (!IsValidPackageName(m_packageName.Text) &&
                !m_packageName.Text.Equals("*"))
            {
                Focus(m_packageName);
                MessageBox.ShowError(Properties.Resources.POLICY_APPLICATION_VALIDATE_PACKAGE_INVALID);
                return false;
            }

            // Reached only when all five fields passed.
            return true;
        }

        protected override void Dispose(Boolean disposing)
        {
            // Disposes components only on explicit disposal with a non-null container; base
            // disposal always runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IptablesRerouteSSProfileDialog));
            this.m_port = new System.Windows.Forms.TextBox();
            this.m_portLabel = new System.Windows.Forms.Label();
            this.m_ipAddress = new System.Windows.Forms.TextBox();
            this.m_ipAddressLabel = new System.Windows.Forms.Label();
            this.m_networkInterface = new System.Windows.Forms.ComboBox();
            this.m_networkInterfaceLabel = new System.Windows.Forms.Label();
            this.m_proxyPort = new System.Windows.Forms.TextBox();
            this.m_proxyPortLabel = new System.Windows.Forms.Label();
            this.m_proxyIP = new System.Windows.Forms.TextBox();
            this.m_proxyIPLabel = new System.Windows.Forms.Label();
            this.m_packageName = new System.Windows.Forms.TextBox();
            this.m_packageNameLabel = new System.Windows.Forms.Label();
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
            // m_networkInterface
            // 
            this.m_networkInterface.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_networkInterface.FormattingEnabled = true;
            this.m_networkInterface.Items.AddRange(new object[] {
            resources.GetString("m_networkInterface.Items"),
            resources.GetString("m_networkInterface.Items1"),
            resources.GetString("m_networkInterface.Items2")});
            resources.ApplyResources(this.m_networkInterface, "m_networkInterface");
            this.m_networkInterface.Name = "m_networkInterface";
            // 
            // m_networkInterfaceLabel
            // 
            resources.ApplyResources(this.m_networkInterfaceLabel, "m_networkInterfaceLabel");
            this.m_networkInterfaceLabel.Name = "m_networkInterfaceLabel";
            // 
            // m_proxyPort
            // 
            resources.ApplyResources(this.m_proxyPort, "m_proxyPort");
            this.m_proxyPort.Name = "m_proxyPort";
            // 
            // m_proxyPortLabel
            // 
            resources.ApplyResources(this.m_proxyPortLabel, "m_proxyPortLabel");
            this.m_proxyPortLabel.Name = "m_proxyPortLabel";
            // 
            // m_proxyIP
            // 
            resources.ApplyResources(this.m_proxyIP, "m_proxyIP");
            this.m_proxyIP.Name = "m_proxyIP";
            // 
            // m_proxyIPLabel
            // 
            resources.ApplyResources(this.m_proxyIPLabel, "m_proxyIPLabel");
            this.m_proxyIPLabel.Name = "m_proxyIPLabel";
            // 
            // m_packageName
            // 
            resources.ApplyResources(this.m_packageName, "m_packageName");
            this.m_packageName.Name = "m_packageName";
            // 
            // m_packageNameLabel
            // 
            resources.ApplyResources(this.m_packageNameLabel, "m_packageNameLabel");
            this.m_packageNameLabel.Name = "m_packageNameLabel";
            // 
            // IptablesRerouteSSProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_packageName);
            this.Controls.Add(this.m_packageNameLabel);
            this.Controls.Add(this.m_proxyPort);
            this.Controls.Add(this.m_proxyPortLabel);
            this.Controls.Add(this.m_proxyIP);
            this.Controls.Add(this.m_proxyIPLabel);
            this.Controls.Add(this.m_networkInterface);
            this.Controls.Add(this.m_networkInterfaceLabel);
            this.Controls.Add(this.m_port);
            this.Controls.Add(this.m_portLabel);
            this.Controls.Add(this.m_ipAddress);
            this.Controls.Add(this.m_ipAddressLabel);
            this.Name = "IptablesRerouteSSProfileDialog";
            this.Controls.SetChildIndex(this.m_ipAddressLabel, 0);
            this.Controls.SetChildIndex(this.m_ipAddress, 0);
            this.Controls.SetChildIndex(this.m_portLabel, 0);
            this.Controls.SetChildIndex(this.m_port, 0);
            this.Controls.SetChildIndex(this.m_networkInterfaceLabel, 0);
            this.Controls.SetChildIndex(this.m_networkInterface, 0);
            this.Controls.SetChildIndex(this.m_proxyIPLabel, 0);
            this.Controls.SetChildIndex(this.m_proxyIP, 0);
            this.Controls.SetChildIndex(this.m_proxyPortLabel, 0);
            this.Controls.SetChildIndex(this.m_proxyPort, 0);
            this.Controls.SetChildIndex(this.m_packageNameLabel, 0);
            this.Controls.SetChildIndex(this.m_packageName, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label m_ipAddressLabel;
        private System.Windows.Forms.TextBox m_ipAddress;
        private System.Windows.Forms.TextBox m_port;
        private System.Windows.Forms.TextBox m_hostName;
        private System.Windows.Forms.Label m_portLabel;
        private System.Windows.Forms.Label m_hostNameLabel;

        private System.Windows.Forms.ComboBox m_networkInterface;
        private System.Windows.Forms.Label m_networkInterfaceLabel;
        private System.Windows.Forms.TextBox m_proxyPort;
        private System.Windows.Forms.Label m_proxyPortLabel;
        private System.Windows.Forms.TextBox m_proxyIP;
        private System.Windows.Forms.Label m_proxyIPLabel;
        private System.Windows.Forms.TextBox m_packageName;
        private System.Windows.Forms.Label m_packageNameLabel;
    }
}
