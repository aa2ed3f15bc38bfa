/*
 * Edits one firewall proxy setting, an IP address and a port, which the policy holds as a single
 * encoded string of key/value pairs. LoadData finds that string and fills the two text boxes.
 * ValidateData checks whichever boxes are enabled. ApplyData encodes both values back and hands
 * them to the context as the enabled value, and edits in either box raise the panel's change
 * notification.
 */
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginFirewallProxyPanel : PluginEnablePanel
    {
        /// <summary>
        /// These pair keys are written by ApplyData and matched by LoadData, so they must stay
        /// identical for a saved value to load back.
        /// </summary>
        private readonly string IP_ADRESS_KEY = "IpAddress";
        private readonly string PORT_KEY = "Port";

        public PluginFirewallProxyPanel()
        {
            InitializeComponent();
        }

        internal override void LoadData(PolicyContext context)
        {
            int index = 0;
            string encoded = null;
            // Reads indexed values until one is null or not a string, keeping only the last. For
            // example, with "a" and "b" stored and nothing after them, encoded ends as "b".
            while (true)
            {
                string value = context.GetValue(index++) as string;
                if (value == null)
                    break;
                encoded = value;
            }
            // When no value is stored, both boxes keep their current text.
            if (string.IsNullOrEmpty(encoded))
                return;
            var decoded = PluginListItemDialog.DecodeValues(encoded);
            // Keys other than the two known ones are ignored, and a repeated key leaves the later
            // value in the box.
            foreach (var item in decoded)
            {
                if (item.Key == IP_ADRESS_KEY)
                {
                    m_ip.Text = item.Value;
                }
                else if (item.Key == PORT_KEY)
                {
                    m_port.Text = item.Value;
                }
            }
        }

        /// <summary>
        /// Only enabled boxes are checked, the IP box before the port box. Each box is tested for
        /// emptiness before format, and the first failure focuses that box, shows its message and
        /// returns false.
        /// </summary>
        internal override bool ValidateData(PolicyContext context)
        {
            if (m_ip.Enabled && m_ip.Text.Length == 0)
            {
                m_ip.Focus();
                MessageBox.ShowError(Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_IP_EMPTY);
                return false;
            }
            else if (m_ip.Enabled && !Validator.IsValidIpAddress(m_ip.Text))
            {
                m_ip.Focus();
                MessageBox.ShowError(Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_IPADDRESS_INVALID);
                return false;
            }

            if (m_port.Enabled && m_port.Text.Length == 0)
            {
                m_port.Focus();
                MessageBox.ShowError(Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_EMPTY);
                return false;
            }
            else if (m_port.Enabled && !PluginListItemDialog.IsValidPort(m_port.Text))
            {
                m_port.Focus();
                MessageBox.ShowError(Resources.POLICY_FIREWALL_IPTABLES_VALIDATE_PORT_INVALID);
                return false;
            }

            return true;
        }

        internal override void ApplyData(PolicyContext context)
        {
            var values = new List<object>();
            var pairArray = new List<KeyValuePair<string, string>>();
            pairArray.Add(new KeyValuePair<string, string>(IP_ADRESS_KEY, m_ip.Text));
            pairArray.Add(new KeyValuePair<string, string>(PORT_KEY, m_port.Text));
            // Both pairs go into one string, passed as a single-element array, which is the shape
            // LoadData reads back.
            values.Add(PluginListItemDialog.EncodeValues(pairArray));
            context.SetEnabled(values.ToArray());
        }

        private void ValueChanged(object sender, System.EventArgs e)
        {
            // The designer wires this to TextChanged on both text boxes, so every text edit is
            // reported through OnChanged.
            OnChanged(sender, e);
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
