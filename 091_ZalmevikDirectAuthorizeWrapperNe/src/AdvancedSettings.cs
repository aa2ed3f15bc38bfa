/*
 * Runs an advanced TCP/IP settings dialog for either an IPv4 or an IPv6 properties model, chosen
 * by which constructor is called. The IP address, gateway and DNS server lists are each handled by
 * a model object that wraps one ListView and serves as the DataSource of a BindingSource. The
 * designer binds Edit, Remove, Up and Down buttons to those sources, so their Enabled state
 * follows the model's properties. On load each model fills its list. Add and edit buttons open a
 * dialog for the matching address family and pass the accepted result back to the model. OK closes
 * with DialogResult.OK only when at least one IP address exists and no IP address equals a
 * gateway; the caller then reads the edited models through the public properties.
 */
using System;
using System.Net;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    /// <summary>
    /// Advanced Setting Dialog.
    /// </summary>
    public partial class AdvancedSettings : Form
    {
        #region Data
        /// <summary>
        /// Only one of the IPv4 and IPv6 IP models is created, by the matching constructor; the
        /// other stays null. Most handlers choose their IPv4 or IPv6 branch by testing which one is
        /// non-null.
        /// </summary>
        private readonly Ipv4AdvancedSettingsIpModel m_ipv4Model = null;
        private readonly Ipv6AdvancedSettingsIpModel m_ipv6Model = null;
        /// <summary>
        /// The gateway and DNS models are built by both constructors, so the handlers use them
        /// without a null check.
        /// </summary>
        private readonly AdvancedSettingsGatewayModel m_gatewayModel = null;
        private readonly AdvancedSettingsDnsModel m_dnsModel = null;

        /// <summary>
        /// Passed to DnsServerDialog so the DNS dialog knows the address family. Gateway and IP
        /// handlers test which IP model is non-null instead of reading this flag.
        /// </summary>
        private bool m_isIpv4 = false;
        /// <summary>
        /// Copied from the properties model. When false, OK skips the check that no IP address
        /// equals a gateway.
        /// </summary>
        private bool m_isIpSpecified = false;
        
        /// <summary>
        /// Holds the DNS list selection while the IP Settings tab is shown, so it can be restored
        /// when the user returns to the DNS tab.
        /// </summary>
        private int m_dnsSelectedIndex = 0;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The property model.</param>
        public AdvancedSettings(IPv4PropertiesModel model)
        {
            // The ListViews and BindingSources must exist before the models are built around them
            // and bound, so this call comes first.
            InitializeComponent();

            m_ipv4Model = new Ipv4AdvancedSettingsIpModel(m_lvIpAddress, model);
            // Setting the DataSource activates the designer bindings of the IP Add, Edit and
            // Remove buttons' Enabled state to this model.
            m_bindingIp.DataSource = m_ipv4Model;

            // The gateway and DNS models work on the lists held in model.Settings, so the edits
            // made here show up in the caller's settings object.
            m_gatewayModel = new AdvancedSettingsGatewayModel(m_lvGateways, model.Settings.Gateways);
            m_bindingGateway.DataSource = m_gatewayModel;

            m_dnsModel = new AdvancedSettingsDnsModel(m_lvDns, model.Settings.DnsServers);
            m_bingdingDns.DataSource = m_dnsModel;

            // Both constructors end the same way: they record whether an IP is specified and set
            // the address-family flag.
            m_isIpSpecified = model.IsIpSpecified;
            m_isIpv4 = true;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The property model.</param>
        public AdvancedSettings(IPv6PropertiesModel model)
        {
            InitializeComponent();

            // Same setup as the IPv4 constructor, with the IPv6 IP model bound instead. The IPv4
            // model stays null.
            m_ipv6Model = new Ipv6AdvancedSettingsIpModel(m_lvIpAddress, model);
            m_bindingIp.DataSource = m_ipv6Model;

            m_gatewayModel = new AdvancedSettingsGatewayModel(m_lvGateways, model.Settings.Gateways);
            m_bindingGateway.DataSource = m_gatewayModel;

            m_dnsModel = new AdvancedSettingsDnsModel(m_lvDns, model.Settings.DnsServers);
            m_bingdingDns.DataSource = m_dnsModel;

            m_isIpSpecified = model.IsIpSpecified;
            m_isIpv4 = false;
        }

        #region Properties
        /// <summary>
        /// Gets the adv. ipv4 model.
        /// </summary>
        public Ipv4AdvancedSettingsIpModel AdvancedV4IpModel
        {
            // Null when the dialog was built for IPv6. The caller should read the model that
            // matches the constructor it used.
            get { return m_ipv4Model; }
        }

        /// <summary>
        /// Gets the adv. ipv6 model.
        /// </summary>
        public Ipv6AdvancedSettingsIpModel AdvancedV6IpModel
        {
            get { return m_ipv6Model; }
        }

        /// <summary>
        /// Gets the adv. gateway model.
        /// </summary>
        public AdvancedSettingsGatewayModel AdvancedGatewayModel
        {
            get { return m_gatewayModel; }
        }

        /// <summary>
        /// Gets the adv. dns model.
        /// </summary>
        public AdvancedSettingsDnsModel AdvancedDnsServerModel
        {
            get { return m_dnsModel; }
        }
        #endregion

        #region UI Functions

        /// <summary>
        /// Load the form.
        /// </summary>
        private void Main_Load(object sender, EventArgs e)
        {
            // Only the IP model that was created is loaded. The gateway and DNS lists are always
            // loaded.
            if (m_ipv4Model != null)
            {
                m_ipv4Model.LoadData();
            }
            else if (m_ipv6Model != null)
            {
                m_ipv6Model.LoadData();
            }

            m_gatewayModel.LoadData();
            m_dnsModel.LoadData();
        }

        /// <summary>
        /// OK Button.
        /// </summary>
        private void m_btOK_Click(object sender, EventArgs e)
        {
            // Verify the IP validation in IP settings.
            if ((m_ipv4Model != null && m_ipv4Model.IpModels.SortableBindingList.Count == 0)
                || (m_ipv6Model != null && m_ipv6Model.IpModels.SortableBindingList.Count == 0))
            {
                // An empty IP list blocks OK. The dialog stays open with a warning and
                // DialogResult is not set.
                MessageBox.ShowWarning(Resources.WarningMissingIPAddress);
            }
            else
            {
                string warningMessage = null;
                // Reached only when at least one IP address exists. If an IP address equals a
                // gateway, the warning text names the shared address and the dialog stays open.
                if (IsSameIPAndGatewayExisted(out warningMessage))
                {
                    MessageBox.ShowWarning(warningMessage);
                }
                else
                {
                    // DialogResult is set before Close, so ShowDialog returns OK to the caller.
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
        }

        /// <summary>
        /// Cancel Button.
        /// </summary>
        private void m_btCancel_Click(object sender, EventArgs e)
        {
            // The designer gives this button DialogResult.Cancel, so the caller sees Cancel.
            Close();
        }

        /// <summary>
        /// Move DNS Up.
        /// </summary>
        private void m_btUp_Click(object sender, EventArgs e)
        {
            // Focus goes to the DNS list before and after the model reorders its selected entry,
            // so keyboard input returns to the list instead of staying on the button.
            m_lvDns.Focus();
            m_dnsModel.ItemMoveUp();
            m_lvDns.Focus();
        }

        /// <summary>
        /// Move DNS Down.
        /// </summary>
        private void m_btDown_Click(object sender, EventArgs e)
        {
            m_lvDns.Focus();
            m_dnsModel.ItemMoveDown();
            m_lvDns.Focus();
        }

        /// <summary>
        /// Add IP address.
        /// </summary>
        private void m_btIpAdd_Click(object sender, EventArgs e)
        {
            if (m_ipv4Model != null)
            {
                // The dialog gets the current IP list and null as the item. Null marks the add
                // case; the edit handler passes the selected model instead.
                using (IPv4AddressDialog dlg = new IPv4AddressDialog(m_ipv4Model.IpModels.SortableBindingList, null))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // The model receives the IpModel produced by the dialog only when the user
                        // confirmed with OK. Cancel leaves the list unchanged.
                        m_ipv4Model.AddItem(dlg.IpModel);
                    }
                }
            }
            else if (m_ipv6Model != null)
            {
                using (IPv6AddressDialog dlg = new IPv6AddressDialog(m_ipv6Model.IpModels.SortableBindingList, null))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        m_ipv6Model.AddItem(dlg.IpModel);
                    }
                }
            }
        }

        /// <summary>
        /// Edit IP address.
        /// </summary>
        private void m_btIpEdit_Click(object sender, EventArgs e)
        {
            // Warns when the active IP model has no selection, so the edit dialog is never opened
            // with a null item to edit.
            if ((m_ipv4Model != null && m_ipv4Model.SelectedIpModel == null)
                || (m_ipv6Model != null && m_ipv6Model.SelectedIpModel == null))
            {
                MessageBox.ShowWarning(Resources.WarningNoItemSelected);
            }
            else if (m_ipv4Model != null)
            {
                using (IPv4AddressDialog dlg = new IPv4AddressDialog(m_ipv4Model.IpModels.SortableBindingList, m_ipv4Model.SelectedIpModel))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // EditItem gets the dialog's model. Which entry it replaces is decided
                        // inside the IP model.
                        m_ipv4Model.EditItem(dlg.IpModel);
                    }
                }
            }
            else if (m_ipv6Model != null)
            {
                using (IPv6AddressDialog dlg = new IPv6AddressDialog(m_ipv6Model.IpModels.SortableBindingList, m_ipv6Model.SelectedIpModel))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        m_ipv6Model.EditItem(dlg.IpModel);
                    }
                }
            }
        }

        /// <summary>
        /// Remove IP address.
        /// </summary>
        private void m_btIpRemove_Click(object sender, EventArgs e)
        {
            // The first test already covers a missing selection for whichever model exists, so the
            // inner null checks below are reached only with a selected item.
            if ((m_ipv4Model != null && m_ipv4Model.SelectedIpModel == null)
                || (m_ipv6Model != null && m_ipv6Model.SelectedIpModel == null))
            {
                MessageBox.ShowWarning(Resources.WarningNoItemSelected);
            }
            else if (m_ipv4Model != null)
            {
                if (m_ipv4Model.SelectedIpModel == null)
                {
                    MessageBox.ShowWarning(Resources.WarningNoItemSelected);
                }
                else
                {
                    // After removal, focus goes back to the address list so the user can keep
                    // working in it.
                    m_ipv4Model.RemoveItem();
                    m_lvIpAddress.Focus();
                }
            }
            else if (m_ipv6Model != null)
            {
                if (m_ipv6Model.SelectedIpModel == null)
                {
                    MessageBox.ShowWarning(Resources.WarningNoItemSelected);
                }
                else
                {
                    m_ipv6Model.RemoveItem();
                    m_lvIpAddress.Focus();
                }
            }
        }

        /// <summary>
        /// Add a gateway.
        /// </summary>
        private void m_btGatewayAdd_Click(object sender, EventArgs e)
        {
            // The gateway dialog type follows the IP model that exists, not m_isIpv4. Both dialogs
            // feed the same gateway model.
            if (m_ipv4Model != null)
            {
                using (IPv4GatewayDialog dlg = new IPv4GatewayDialog(m_gatewayModel.GatewayModels.SortableBindingList, null))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        m_gatewayModel.AddItem(dlg.GatewayModel);
                    }
                }
            }
            else if (m_ipv6Model != null)
            {
                using (IPv6GatewayDialog dlg = new IPv6GatewayDialog(m_gatewayModel.GatewayModels.SortableBindingList, null))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        m_gatewayModel.AddItem(dlg.GatewayModel);
                    }
                }
            }
        }

        /// <summary>
        /// Edit a gateway.
        /// </summary>
        private void m_btGatewayEdit_Click(object sender, EventArgs e)
        {
            // No dialog opens without a selected gateway.
            if (m_gatewayModel.SelectedGatewayModel == null)
            {
                MessageBox.ShowWarning(Resources.WarningNoItemSelected);
            }
            else
            {
                if (m_ipv4Model != null)
                {
                    using (IPv4GatewayDialog dlg = new IPv4GatewayDialog(m_gatewayModel.GatewayModels.SortableBindingList, m_gatewayModel.SelectedGatewayModel))
                    {
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            m_gatewayModel.EditItem(dlg.GatewayModel);
                        }
                    }
                }
                else if (m_ipv6Model != null)
                {
                    using (IPv6GatewayDialog dlg = new IPv6GatewayDialog(m_gatewayModel.GatewayModels.SortableBindingList, m_gatewayModel.SelectedGatewayModel))
                    {
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            m_gatewayModel.EditItem(dlg.GatewayModel);
                        }
                    }
                }

                // Focus returns to the gateway list whether the edit dialog was confirmed or
                // cancelled.
                m_lvGateways.Focus();
            }
        }

        /// <summary>
        /// Remove a gateway.
        /// </summary>
        private void m_btGatewayRemove_Click(object sender, EventArgs e)
        {
            if (m_gatewayModel.SelectedGatewayModel == null)
            {
                MessageBox.ShowWarning(Resources.WarningNoItemSelected);
            }
            else
            {
                m_gatewayModel.RemoveItem();
                m_lvGateways.Focus();
            }
        }

        /// <summary>
        /// Add DNS server.
        /// </summary>
        private void m_btDnsAdd_Click(object sender, EventArgs e)
        {
            // Unlike IP and gateway adds, one dialog serves both families; m_isIpv4 tells it which
            // kind of address to accept.
            using (DnsServerDialog dlg = new DnsServerDialog(m_isIpv4, m_dnsModel.DnsModels.SortableBindingList, null))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    m_dnsModel.AddItem(dlg.DnsModel);
                }
            }

            // Focus returns to the DNS list even when the add dialog was cancelled.
            m_lvDns.Focus();
        }

        /// <summary>
        /// Edit DNS server.
        /// </summary>
        private void m_btDnsEdit_Click(object sender, EventArgs e)
        {
            if (m_dnsModel.SelectedDnsModel == null)
            {
                MessageBox.ShowWarning(Resources.WarningNoItemSelected);
            }
            else
            {
                // The selected DNS model is passed as the item to edit, and EditItem runs only on
                // OK.
                using (DnsServerDialog dlg = new DnsServerDialog(m_isIpv4, m_dnsModel.DnsModels.SortableBindingList, m_dnsModel.SelectedDnsModel))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        m_dnsModel.EditItem(dlg.DnsModel);
                    }
                }
                
                m_lvDns.Focus();
            }
        }

        /// <summary>
        /// Remove DNS server.
        /// </summary>
        private void m_btDnsRemove_Click(object sender, EventArgs e)
        {
            if (m_dnsModel.SelectedDnsModel == null)
            {
                MessageBox.ShowWarning(Resources.WarningNoItemSelected);
            }
            else
            {
                // Removes the model's selected DNS entry, then focus goes back to the list.
                m_dnsModel.RemoveItem();
                m_lvDns.Focus();
            }
        }

        /// <summary>
        /// Handle the event that selects other tab.
        /// </summary>
        private void m_tabControl_Deselecting(object sender, TabControlCancelEventArgs e)
        {
            // Ip setting.
            if (m_tabControl.SelectedIndex == 0)
            {
                // Check the IP's number.
                if ((m_ipv4Model != null && m_ipv4Model.IpModels.SortableBindingList.Count == 0)
                    || (m_ipv6Model != null && m_ipv6Model.IpModels.SortableBindingList.Count == 0))
                {
                    // Cancelling the event keeps the user on IP Settings while the IP list is
                    // empty, the same rule the OK button applies.
                    e.Cancel = true;
                    MessageBox.ShowWarning(Resources.WarningMissingIPAddress);
                }
                else
                {
                    // Restores the DNS selection saved when the DNS tab was last left. On the
                    // first switch it is index 0. Select puts the focus on the list.
                    m_dnsModel.SetSelectedItem(m_dnsSelectedIndex);
                    m_lvDns.Select();
                }
            }
            else
            {
                // Leaving the DNS tab saves its selected index, so the selection can be restored
                // the next time that tab is entered.
                m_dnsSelectedIndex = m_dnsModel.GetSelectedItemIndex();
            }
        }

        /// <summary>
        /// Check same ip and gateway are not allowed. Return true if so.
        /// </summary>
        private bool IsSameIPAndGatewayExisted(out string warningMessage)
        {
            warningMessage = null;
            // With m_isIpSpecified false, the method returns false without looking at either list.
            if (m_isIpSpecified)
            {
                if (m_ipv4Model != null)
                {
                    // Get ip address.
                    foreach (var ipModel in m_ipv4Model.IpModels.SortableBindingList)
                    {
                        // Each IP address is checked against all gateways. The first IP found that
                        // equals a gateway stops the scan.
                        var isIPAddressExisted = GetIPFromGateways(ipModel.IP, m_gatewayModel.GatewayModels.SortableBindingList);
                        if (isIPAddressExisted != null)
                        {
                            // The warning is filled with the matching address's text, and true
                            // makes OK keep the dialog open.
                            warningMessage = string.Format(Resources.WarningSameIPAndGateway, isIPAddressExisted.ToString());
                            return true;
                        }
                    }
                }
                else if (m_ipv6Model != null)
                {
                    // Get ip address.
                    foreach (var ipModel in m_ipv6Model.IpModels.SortableBindingList)
                    {
                        var isIPAddressExisted = GetIPFromGateways(ipModel.IP, m_gatewayModel.GatewayModels.SortableBindingList);
                        if (isIPAddressExisted != null)
                        {
                            warningMessage = string.Format(Resources.WarningSameIPAndGateway, isIPAddressExisted.ToString());
                            return true;
                        }
                    }
                }
            }

            // Also reached when every IP was checked and none matched a gateway.
            return false;
        }

        /// <summary>
        /// Check whether the ip model is existed among gateway list.
        /// </summary>
        private IPAddress GetIPFromGateways(string ip, Wrapper.Common.SortableBindingList<GatewayModel> gatewayModels)
        {
            // Stays null if the gateway list is empty or no gateway matches, which the caller
            // reads as no conflict.
            IPAddress returnIPAddress = null;
            // Iterates the dialog's own gateway model list. The IP string is converted again on
            // every pass.
            foreach (var gatewayModel in m_gatewayModel.GatewayModels.SortableBindingList)
            {
                var ipAddress = Helplers.ConvertToIPAddress(ip);
                var gatewayAddress = Helplers.ConvertToIPAddress(gatewayModel.Gateway);
                // Compares the parsed addresses with IPAddress.Equals rather than the raw strings,
                // so two spellings of the same address still count as a match.
                if (ipAddress.Equals(gatewayAddress))
                {
                    returnIPAddress = ipAddress;
                    break;
                }
            }

            return returnIPAddress;
        }
        #endregion
    }
}
