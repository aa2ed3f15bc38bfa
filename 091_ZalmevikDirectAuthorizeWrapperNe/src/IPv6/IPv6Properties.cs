using System;
using System.Net;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers;
using Zalmevik.DirectAuthorize.Wrapper.Network.Common;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;
using Zalmevik.DirectAuthorize.Common;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv6
{
    public partial class IPv6Properties : Form
    {
        public IPv6PropertiesModel IPv6PropertiesModel
        {
            get { return m_model; }          
            set { m_model = value; }
        }
        
        #region Private members
        
        private IAdapter m_adapter;
        private IPv6PropertiesModel m_model;
        /// <summary>
        /// This is the snapshot taken at construction. CompareTo against it decides whether OK
        /// writes anything to the adapter.
        /// </summary>
        private IIpv6Settings m_originialSettings;

        #endregion;

        #region Public members
        /// <summary>
        /// Constructor with adapter object.
        /// </summary>
        /// <param name="adapter">IAdapter object support in order to perform changes to adapter.</param>
        public IPv6Properties(IAdapter adapter)
        {
            // This must run first because it creates m_bindingSource, which the model is bound to
            // below.
            InitializeComponent();

            // The adapter supplies the Id and Name used in the duplicate checks and the audit, and
            // it receives the changes.
            m_adapter = adapter;

            // Clone to new object for reset when cancel this dialog.
            m_originialSettings = IPv6Settings.Clone(adapter.Ipv6Settings);

            // Refresh model module
            m_model = new IPv6PropertiesModel(adapter.Ipv6Settings);
            m_model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ModelPropertyChanged);

            // Bind the source to view controls
            m_bindingSource.DataSource = m_model;
        }

        #endregion

        #region Event handlers


        /// <summary>
        /// Cancels the changes and exits the dialog. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_btCancel_Click(object sender, EventArgs e)
        {
            // Nothing is written to the adapter here. Changes reach it only through the OK
            // handler.
            Close();
        }

        /// <summary>
        /// Whenever the automatically obtain manners is changed, will clears the IPs and DNS list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Is IP automatic obtained
            if (m_model.IsPropertyMatched<bool>(e.PropertyName, () => m_model.IsIpAutomaticObtained))
            {
                // The settings lists are cleared as well as the fields. Otherwise
                // RefreshPropertiesPage, through CheckSettingsData, would fill the empty fields
                // again from the old addresses. Switching back to a fixed address does not restore
                // them.
                if (m_model.IsIpAutomaticObtained)
                {
                    //clear IP and Subnet, default gateway
                    m_model.IpAddress = string.Empty;
                    m_model.SubnetMask = string.Empty;
                    m_model.Gateway = string.Empty;

                    // Clears the ip and gateway settings 
                    m_model.Settings.AddressesClear();
                }
            }
            // Is dns server address automatically obtained
            else if (m_model.IsPropertyMatched<bool>(e.PropertyName, () => m_model.IsDnsAutomaticObtained))
            {
                // The DNS list is cleared for the same reason, so RefreshPropertiesPage does not
                // put the old servers back into the empty fields.
                if (m_model.IsDnsAutomaticObtained)
                {
                    //clear Preferred and Alternate DNS data
                    m_model.PreferredDns = string.Empty;
                    m_model.AlternateDns = string.Empty;
                                      
                    // Clears the dns settings
                    m_model.Settings.DnsServersClear();
                }
            }
        }

        /// <summary>
        /// The handler for Ok button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_btOK_Click(object sender, EventArgs e)
        {
            // Validate whether all input is valid.
            string errorMessage;

            // The check is short-circuited, so the missing-address check runs only when Validate
            // passes. errorMessage holds the text from whichever check failed.
            if (!m_model.Validate(out errorMessage) || m_model.IsIPOrNetMaskMissing(out errorMessage))
            {
                MessageBox.ShowWarning(this, errorMessage);

                return;
            }

            // check settings data
            CheckSettingsData();

            // validate the address or gateway is exist
            Adapters adapters = new Adapters();
            // The adapter list is read once and reused for both duplicate checks, including the
            // gateway question further down.
            IEnumerable<IAdapter> networkAdapters = adapters.GetAdapters(new NetworkType[] { });
           
            // These checks run after CheckSettingsData so they see the fields merged into the
            // settings lists.
            if (m_model.IsSameIPAndGatewayExisted(out errorMessage) || m_model.IsSameIPInDifferentAdapter(m_adapter.Id, networkAdapters, out errorMessage))
            {
                MessageBox.ShowWarning(this, errorMessage);

                return;
            }

            // The outer catch logs the error and keeps the dialog open, so the user can correct
            // the input and press OK again.
            try
            {
                // If change something
                if (m_model.Settings.CompareTo(m_originialSettings) != 0)
                {
                    // Remove some auto gateway which in original adapter settings
                    List<IPAddress> newGateways = new List<IPAddress>(m_model.Settings.Gateways);
                    // Gateways the adapter learned automatically are dropped so they are not
                    // written back as fixed gateways. Each one that matches is removed once, so a
                    // list holding the same address twice still keeps one copy.
                    foreach (var item in m_adapter.Ipv6Settings.AutoGateways)
                    {
                        if (newGateways.Contains(item))
                        {
                            newGateways.Remove(item);
                        }
                    }

                    // Apply the changes to adapter.
                    try
                    {
                        // If address and netmask all null, it means obtained ip address automatically.
                        if (m_model.Settings.Addresses.Length == 0 && m_model.Settings.Netmasks.Length == 0)
                        {
                            // Empty address and prefix lists mean automatic addressing. The
                            // remaining fixed gateways are still passed along.
                            m_adapter.AutoObtainIpv6Address(newGateways.ToArray());
                        }
                        else
                        {
                            // Check if exist the same gateway in different adapters.
                            if (m_model.IsMultiGatewaysInDifferentAdapter(m_adapter.Id, networkAdapters, out errorMessage))                                
                            {
                                // Answering No returns before anything is written to the adapter.
                                // The DNS servers are not applied and no audit entry is made.
                                if (MessageBox.ShowWarningQuestion(this, errorMessage) == DialogResult.No)
                                    return;
                            }

                            // Addresses and Netmasks are parallel arrays. Prefix i belongs to
                            // address i.
                            m_adapter.SetIpv6Addresses(m_model.Settings.Addresses, m_model.Settings.Netmasks, newGateways.ToArray());
                        }
                        
                        // An empty DNS list means the servers are obtained automatically.
                        if (m_model.Settings.DnsServers.Length == 0)
                        {
                            m_adapter.AutoObtainIpv6Dns();
                        }
                        else
                        {
                            m_adapter.SetIpv6DnsServers(m_model.Settings.DnsServers);
                        }
                    }
                    catch (Exception exception)
                    {
                        Helplers.LogFailureEvent(DzWrappersAuditTrail.OpTypeAdapter.Modify, m_adapter.Name, exception.Message);
                        // The audit failure is recorded here, then the exception is rethrown so
                        // the outer catch logs it and shows it.
                        throw;
                    }

                    // Success is audited only when the settings differ from the snapshot.
                    // Unchanged settings close with OK and write nothing.
                    Helplers.LogSuccessEvent(DzWrappersAuditTrail.OpTypeAdapter.Modify, m_adapter.Name);
                }

                DialogResult = DialogResult.OK;

                // Exit the dialog.
                Close();
            }
            catch (Exception ex)
            {
                Log.Error(Resources.ErrorFailedSaveIPSettingsFormat, ex.Message, ex);

                MessageBox.ShowError(ex.Message);                
            }
        }

        /// <summary>
        /// Handles the click event on advanced button. Pop the advanced setting dialog for detail settings of ip and dns.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_btAdvanced_Click(object sender, EventArgs e)
        {
            ShowAdvancedSettingsDialog();
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Validate user's settings and update current model with these valid data
        /// </summary>
        private void ShowAdvancedSettingsDialog()
        {
            string errorMessage;

            // Validate whether all input is valid.
            if (!m_model.Validate(out errorMessage))
            {
                MessageBox.ShowWarning(this, errorMessage);

                return;
            }

            //check settings data
            if ((!m_model.IsIpAutomaticObtained) || (!m_model.IsDnsAutomaticObtained))
            {
                CheckSettingsData();
            }

            // Show the advanced dialog here.
            using (AdvancedSettings advanced = new AdvancedSettings(m_model))                
            {
                advanced.StartPosition = FormStartPosition.CenterParent;

                // If advanced setting is valid, then refresh the settings in general page.
                if (advanced.ShowDialog() == DialogResult.OK)
                {
                    #region IP settings
                    // Refresh the IP list in general page.
                    List<IPAddress> ips = new List<IPAddress>();
                    List<int> prefixes = new List<int>();
                    if (advanced.AdvancedV6IpModel != null && advanced.AdvancedV6IpModel.IpModels != null)
                    {
                        // Skip first 
                        for (int i = 0; i < advanced.AdvancedV6IpModel.IpModels.SortableBindingList.Count; i++)
                        {
                            // Row 0 is skipped because the first address comes from IpModel and is
                            // inserted at the front below.
                            if (i > 0)
                            {
                                // Rows are expected to hold text that IPAddress.Parse and
                                // Int32.Parse accept.
                                ips.Add(IPAddress.Parse(advanced.AdvancedV6IpModel.IpModels.SortableBindingList[i].IP));
                                prefixes.Add(Int32.Parse(advanced.AdvancedV6IpModel.IpModels.SortableBindingList[i].Prefix));
                            }
                        }
                    }
                   
                    // First one will refresh the IP list in general page first. 
                    if (advanced.AdvancedV6IpModel != null && advanced.AdvancedV6IpModel.IpModel != null)
                    {
                        // When the first address holds the automatic-configuration-only value, it
                        // goes neither into the general fields nor into the address list.
                        if (!advanced.AdvancedV6IpModel.IpModel.IP.Equals(Constants.AUTOMATIC_CONFIGURATION_ONLY_VALUE, StringComparison.OrdinalIgnoreCase))
                        {
                            m_model.IpAddress = advanced.AdvancedV6IpModel.IpModel.IP;
                            m_model.SubnetMask = advanced.AdvancedV6IpModel.IpModel.Prefix;

                            ips.Insert(0, IPAddress.Parse(advanced.AdvancedV6IpModel.IpModel.IP));
                            prefixes.Insert(0, Int32.Parse(advanced.AdvancedV6IpModel.IpModel.Prefix));
                        }
                    }
                    else
                    {
                        // The fields are cleared only when there is no first-address model at all.
                        // The automatic-only case above leaves them as they were.
                        m_model.IpAddress = string.Empty;
                        m_model.SubnetMask = string.Empty;
                    }
                    // ips and prefixes are filled in step with each other, so Addresses and
                    // Netmasks keep the same length.
                    m_model.Settings.Addresses = ips.ToArray();
                    m_model.Settings.Netmasks = prefixes.ToArray();
                    #endregion

                    #region Gateways
                    List<IPAddress> gateways = new List<IPAddress>();
                    if (advanced.AdvancedGatewayModel != null && advanced.AdvancedGatewayModel.GatewayModels != null)
                    {
                        // Skip first
                        for (int i = 0; i < advanced.AdvancedGatewayModel.GatewayModels.SortableBindingList.Count; i++)
                        {
                            // Row 0 is skipped because the first gateway comes from GatewayModel
                            // and is inserted at the front below.
                            if (i > 0)
                            {
                                gateways.Add(IPAddress.Parse(advanced.AdvancedGatewayModel.GatewayModels.SortableBindingList[i].Gateway));
                            }
                        }
                    }

                    // First one will refresh the gateway in general page first. 
                    if (advanced.AdvancedGatewayModel != null && advanced.AdvancedGatewayModel.GatewayModel != null)
                    {
                        m_model.Gateway = advanced.AdvancedGatewayModel.GatewayModel.Gateway;

                        gateways.Insert(0, IPAddress.Parse(advanced.AdvancedGatewayModel.GatewayModel.Gateway));
                    }
                    else
                    {
                        m_model.Gateway = string.Empty;
                    }
                    // The gateway from the general page, when present, is always first in the
                    // list.
                    m_model.Settings.Gateways = gateways.ToArray();
                    #endregion

                    #region Dns servers
                    List<IPAddress> dnses = new List<IPAddress>();
                    if (advanced.AdvancedDnsServerModel != null && advanced.AdvancedDnsServerModel.DnsModels != null)
                    {
                        // Skip first two dns servers
                        for (int i = 0; i < advanced.AdvancedDnsServerModel.DnsModels.SortableBindingList.Count; i++)
                        {
                            // The first two rows are skipped because the preferred and alternate
                            // servers are put in front separately below.
                            if (i > 1)
                            {
                                dnses.Add(IPAddress.Parse(advanced.AdvancedDnsServerModel.DnsModels.SortableBindingList[i].Dns));
                            }
                        }
                    }

                    // The alternate one will refresh the alternate dns server field. 
                    if (advanced.AdvancedDnsServerModel != null && advanced.AdvancedDnsServerModel.AlternateDnsModel != null)
                    {
                        m_model.AlternateDns = advanced.AdvancedDnsServerModel.AlternateDnsModel.Dns;

                        dnses.Insert(0, IPAddress.Parse(advanced.AdvancedDnsServerModel.AlternateDnsModel.Dns));
                    }
                    else
                    {
                        m_model.AlternateDns = string.Empty;
                    }

                    if (advanced.AdvancedDnsServerModel != null && advanced.AdvancedDnsServerModel.PreferredDnsModel != null)
                    {
                        m_model.PreferredDns = advanced.AdvancedDnsServerModel.PreferredDnsModel.Dns;

                        // Alternate is inserted at index 0 first and preferred after it, so the
                        // final order is preferred, alternate, then the rest. For example, rows A,
                        // B, C and D give [C, D], then [B, C, D], then [A, B, C, D].
                        dnses.Insert(0, IPAddress.Parse(advanced.AdvancedDnsServerModel.PreferredDnsModel.Dns));
                    }
                    else
                    {
                        m_model.PreferredDns = string.Empty;
                    }
                    m_model.Settings.DnsServers = dnses.ToArray();
                    #endregion
                }
            }
        }

        /// <summary>
        /// Check data in the model and settings, update id changed
        /// </summary>
        private void CheckSettingsData()
        {
            //update ip and gateway settings
            m_model.Settings.Addresses = Helplers.UpdateIPAddresses(new string[] { m_model.IpAddress }, m_model.Settings.Addresses);
            // Prefixes go through their own helper because they are integers, not addresses.
            m_model.Settings.Netmasks = Helplers.UpdateIPv6Prefixes(new string[] { m_model.SubnetMask }, m_model.Settings.Netmasks);
            m_model.Settings.Gateways = Helplers.UpdateIPAddresses(new string[] { m_model.Gateway }, m_model.Settings.Gateways);
            //update dns settings
            m_model.Settings.DnsServers = Helplers.UpdateIPAddresses(new string[] { m_model.PreferredDns, m_model.AlternateDns }, m_model.Settings.DnsServers);
            // This runs after the merge so that empty fields are filled from the first entries in
            // the settings.
            RefreshPropertiesPage();
        }

        /// <summary>
        /// Bind the data refreshing module with properties page module
        /// </summary>
        private void RefreshPropertiesPage()
        {
            #region IP settings
            if (string.IsNullOrEmpty(m_model.IpAddress))
            {
                if (m_model.Settings.Addresses.Length > 0)
                {
                    // The first address release to general page.
                    m_model.IpAddress = m_model.Settings.Addresses[0].ToString();
                    // This relies on Netmasks having an entry wherever Addresses has one.
                    m_model.SubnetMask = m_model.Settings.Netmasks[0].ToString();
                }
            }
            #endregion

            #region Gateway
            if (string.IsNullOrEmpty(m_model.Gateway))
            {
                if (m_model.Settings.Gateways.Length > 0)
                {
                    // The first gateway address release to general page.
                    m_model.Gateway = m_model.Settings.Gateways[0].ToString();
                }
            }
            #endregion

            #region DNS server
            if (string.IsNullOrEmpty(m_model.PreferredDns))
            {
                // With two or more servers both fields are filled. With exactly one, only the
                // preferred field is filled and the alternate is cleared.
                if (m_model.Settings.DnsServers.Length > 1)
                {
                    // Releases the 2 first dns server to property page if they are not exist.
                    m_model.PreferredDns = m_model.Settings.DnsServers[0].ToString();
                    m_model.AlternateDns = m_model.Settings.DnsServers[1].ToString();
                }
                else if (m_model.Settings.DnsServers.Length > 0)
                {
                    //Release the first one to main page
                    m_model.PreferredDns = m_model.Settings.DnsServers[0].ToString();
                    m_model.AlternateDns = string.Empty;
                }

            }
            else if (string.IsNullOrEmpty(m_model.AlternateDns) && m_model.Settings.DnsServers.Length > 1)
            {
                //Release the second one to main page if it's null
                m_model.AlternateDns = m_model.Settings.DnsServers[1].ToString();
            }
            #endregion
        }
        
        #endregion
    }
}
