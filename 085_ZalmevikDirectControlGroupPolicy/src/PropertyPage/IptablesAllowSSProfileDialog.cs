/*
 * Defines a list-item dialog for an allow rule with host name, port, port location and network
 * interface fields. The constructor builds the controls. It then binds three of them as list
 * columns and all four to named values through the base class's RegisterColumn and Register. When
 * ValidateData runs, host and port are checked in order, and the first failure focuses its field,
 * shows an error and returns false.
 */
using System;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Only host and port are validated here; port location and network interface come from
    /// drop-down lists and are not checked.
    /// </summary>
    public class IptablesAllowSSProfileDialog : PluginListItemDialog
    {
        /// <summary>
        /// Value names handed to Register, one for each bound control.
        /// </summary>
        private const string VALUE_HOST_NAME = "HostName";
        private const string VALUE_PORT = "Port";
        private const string VALUE_PORT_LOCATION = "PortLocation";
        private const string VALUE_NETWORK_INTERFACE = "NetworkInterface";

        // Port Location Selection to store inside GPO
        private static readonly string[] PORT_LOCATION_SELECTION =
        {
            "*",
            "local",
            "remote"
        };

        /// <summary>
        /// Has three entries, the same count as the items InitializeComponent loads into
        /// m_networkInterface, and is passed with that combo to Register.
        /// </summary>
        private static readonly string[] NETWORK_INTERFACE_SELECTION =
        {
            "*",
            "wifi",
            "data"
        };

        public IptablesAllowSSProfileDialog()
        {
            // Must run first, because it creates m_hostName, m_port and the combos, which stay
            // null until then.
            InitializeComponent();

            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_HOSTNAME, m_hostName);
            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_PORT, m_port);
            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_ALLOW_COLUMN_PORTLOCATION, m_portLocation);

            // The network interface is registered as a value but has no RegisterColumn call, so it
            // is not one of the three columns.
            Register(VALUE_HOST_NAME, m_hostName);
            Register(VALUE_PORT, m_port);
            Register(VALUE_PORT_LOCATION, PORT_LOCATION_SELECTION, m_portLocation);
            Register(VALUE_NETWORK_INTERFACE, NETWORK_INTERFACE_SELECTION, m_networkInterface);
        }

        /// <summary>
        /// Host "*" and port "*" pass as wildcards even where the helper checks would reject them.
        /// </summary>
        protected override Boolean ValidateData()
        {
            /* Validate host name or ip address? */
            if (m_hostName.Text.Length == 0)
            {
                Focus(m_hostName);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_HOSTNAME_EMPTY);
                return false;
            }

            /* Validate the host name or ip is valid */
            if (!IsValidDomainNameOrIP(m_hostName.Text) &&
                !m_hostName.Text.Equals("*"))
            {
                Focus(m_hostName);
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

            // The range check gets the trimmed text but the wildcard test compares the raw text,
            // so " * " is accepted only if IsValidPortRange accepts "*".
            if (!IsValidPortRange(m_port.Text.Trim()) && !m_port.Text.Equals("*"))
            {
                Focus(m_port);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_INVALID);
                return false;
            }
            return true;
        }

        protected override void Dispose(Boolean disposing)
        {
            // components is disposed only when called with disposing true and it is not null; base
            // disposal runs in every case.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IptablesAllowSSProfileDialog));
            this.m_port = new System.Windows.Forms.TextBox();
            this.m_portLabel = new System.Windows.Forms.Label();
            this.m_hostName = new System.Windows.Forms.TextBox();
            this.m_hostNameLabel = new System.Windows.Forms.Label();
            this.m_portLocation = new System.Windows.Forms.ComboBox();
            this.m_portLocationLabel = new System.Windows.Forms.Label();
            this.m_networkInterface = new System.Windows.Forms.ComboBox();
            this.m_networkInterfaceLabel = new System.Windows.Forms.Label();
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
            // m_hostName
            // 
            resources.ApplyResources(this.m_hostName, "m_hostName");
            this.m_hostName.Name = "m_hostName";
            // 
            // m_hostNameLabel
            // 
            resources.ApplyResources(this.m_hostNameLabel, "m_hostNameLabel");
            this.m_hostNameLabel.Name = "m_hostNameLabel";
            // 
            // m_portLocation
            // 
            this.m_portLocation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_portLocation.FormattingEnabled = true;
            this.m_portLocation.Items.AddRange(new object[] {
            resources.GetString("m_portLocation.Items"),
            resources.GetString("m_portLocation.Items1"),
            resources.GetString("m_portLocation.Items2")});
            resources.ApplyResources(this.m_portLocation, "m_portLocation");
            this.m_portLocation.Name = "m_portLocation";
            // 
            // m_portLocationLabel
            // 
            resources.ApplyResources(this.m_portLocationLabel, "m_portLocationLabel");
            this.m_portLocationLabel.Name = "m_portLocationLabel";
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
            // IptablesAllowSSProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_networkInterface);
            this.Controls.Add(this.m_networkInterfaceLabel);
            this.Controls.Add(this.m_portLocationLabel);
            this.Controls.Add(this.m_portLocation);
            this.Controls.Add(this.m_port);
            this.Controls.Add(this.m_portLabel);
            this.Controls.Add(this.m_hostName);
            this.Controls.Add(this.m_hostNameLabel);
            this.Name = "IptablesAllowSSProfileDialog";
            this.Controls.SetChildIndex(this.m_hostNameLabel, 0);
            this.Controls.SetChildIndex(this.m_hostName, 0);
            this.Controls.SetChildIndex(this.m_portLabel, 0);
            this.Controls.SetChildIndex(this.m_port, 0);
            this.Controls.SetChildIndex(this.m_portLocation, 0);
            this.Controls.SetChildIndex(this.m_portLocationLabel, 0);
            this.Controls.SetChildIndex(this.m_networkInterfaceLabel, 0);
            this.Controls.SetChildIndex(this.m_networkInterface, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox m_port;
        private System.Windows.Forms.TextBox m_hostName;
        private System.Windows.Forms.Label m_portLabel;
        private System.Windows.Forms.Label m_hostNameLabel;
        private System.Windows.Forms.ComboBox m_portLocation;
        private System.Windows.Forms.Label m_portLocationLabel;
        private System.Windows.Forms.ComboBox m_networkInterface;
        private System.Windows.Forms.Label m_networkInterfaceLabel;
    }
}
