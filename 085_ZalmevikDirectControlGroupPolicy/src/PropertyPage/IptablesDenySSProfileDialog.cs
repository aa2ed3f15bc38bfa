/*
 * Defines a list-item dialog for a deny rule; it has the allow dialog's layout plus a package name
 * field. The constructor creates the controls, shows host, port and port location as columns, and
 * registers all five fields. The two combos are registered together with their value arrays.
 * ValidateData checks host, port and package name in that order, stopping at the first failure
 * with focus moved to the field and an error shown.
 */
using System;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Port location and network interface are drop-down lists and are not checked in ValidateData.
    /// </summary>
    public class IptablesDenySSProfileDialog : PluginListItemDialog
    {
        private const string VALUE_HOST_NAME = "HostName";
        private const string VALUE_PORT = "Port";
        private const string VALUE_PORT_LOCATION = "PortLocation";
        /// <summary>
        /// Registered as a value but not as a column, like the network interface.
        /// </summary>
        private const string VALUE_PACKAGENAME = "PackageName";
        private const string VALUE_NETWORK_INTERFACE = "NetworkInterface";

        // Port Location Selection to store inside GPO
        private static readonly string[] PORT_LOCATION_SELECTION =
        {
            "*",
            "local",
            "remote"
        };

        // Ip tables interface Selection to store inside GPO
        private static readonly string[] NETWORK_INTERFACE_SELECTION =
        {
            "*",
            "wifi",
            "data"
        };

        public IptablesDenySSProfileDialog()
        {
            // Runs before the Register calls because it creates every control they bind.
            InitializeComponent();

            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_DENY_COLUMN_HOSTNAME, m_hostName);
            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_DENY_COLUMN_PORT, m_port);
            RegisterColumn(Properties.Resources.POLICY_FIREWALL_IPTABLES_DENY_COLUMN_PORTLOCATION, m_portLocation);

            Register(VALUE_HOST_NAME, m_hostName);
            Register(VALUE_PORT, m_port);
            // The value array is passed with its combo; both hold three entries, the combo's
            // loaded from resources in InitializeComponent.
            Register(VALUE_PORT_LOCATION, PORT_LOCATION_SELECTION, m_portLocation);
            Register(VALUE_PACKAGENAME, m_packageName);
            Register(VALUE_NETWORK_INTERFACE, NETWORK_INTERFACE_SELECTION, m_networkInterface);
        }

        protected override Boolean ValidateData()
        {
            /* Validate host name or ip address? */
            if (m_hostName.Text.Length == 0)
            {
                // Empty text is caught first, so the later format check never sees it.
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

            // The range check gets trimmed text while the wildcard test uses raw text, so "*" with
            // spaces around it passes only through IsValidPortRange.
            if (!IsValidPortRange(m_port.Text.Trim()) && !m_port.Text.Equals("*"))
            {
                Focus(m_port);
                MessageBox.ShowError(Properties.Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_INVALID);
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

            // Reached only when every check above passed.
            return true;
        }

        protected override void Dispose(Boolean disposing)
        {
            // Disposes components only on an explicit dispose with a non-null container; base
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IptablesDenySSProfileDialog));
            this.m_port = new System.Windows.Forms.TextBox();
            this.m_portLabel = new System.Windows.Forms.Label();
            this.m_hostName = new System.Windows.Forms.TextBox();
            this.m_hostNameLabel = new System.Windows.Forms.Label();
            this.m_portLocation = new System.Windows.Forms.ComboBox();
            this.m_portLocationLabel = new System.Windows.Forms.Label();
            this.m_networkInterface = new System.Windows.Forms.ComboBox();
            this.m_networkInterfaceLabel = new System.Windows.Forms.Label();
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
            // IptablesDenySSProfileDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_packageName);
            this.Controls.Add(this.m_packageNameLabel);
            this.Controls.Add(this.m_networkInterface);
            this.Controls.Add(this.m_networkInterfaceLabel);
            this.Controls.Add(this.m_portLocationLabel);
            this.Controls.Add(this.m_portLocation);
            this.Controls.Add(this.m_port);
            this.Controls.Add(this.m_portLabel);
            this.Controls.Add(this.m_hostName);
            this.Controls.Add(this.m_hostNameLabel);
            this.Name = "IptablesDenySSProfileDialog";
            this.Controls.SetChildIndex(this.m_hostNameLabel, 0);
            this.Controls.SetChildIndex(this.m_hostName, 0);
            this.Controls.SetChildIndex(this.m_portLabel, 0);
            this.Controls.SetChildIndex(this.m_port, 0);
            this.Controls.SetChildIndex(this.m_portLocation, 0);
            this.Controls.SetChildIndex(this.m_portLocationLabel, 0);
            this.Controls.SetChildIndex(this.m_networkInterfaceLabel, 0);
            this.Controls.SetChildIndex(this.m_networkInterface, 0);
            this.Controls.SetChildIndex(this.m_packageNameLabel, 0);
            this.Controls.SetChildIndex(this.m_packageName, 0);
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
        private System.Windows.Forms.TextBox m_packageName;
        private System.Windows.Forms.Label m_packageNameLabel;
    }
}
