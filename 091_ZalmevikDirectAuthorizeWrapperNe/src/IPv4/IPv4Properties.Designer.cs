using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cfw = Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Wrapper.Common;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App.IPv4
{
    public class IPv4Properties : Form
    {
        /// <summary>
        /// 设计器部件
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 构造函数设置Ipv4Properties窗体
        /// </summary>        
        public IPv4Properties(Common.IAdapter adapter)
        {
            InitializeComponent();

            m_adapter = adapter;
            m_originialSettings = IPv4Settings.Clone(adapter.Ipv4Settings);
            m_model = new IPv4PropertiesModel(adapter.Ipv4Settings);

            // Bind events
            m_model.PropertyChanged += ModelPropertyChanged;

            // Bind model data
            m_bindingSource.DataSource = m_model;
        }
        /// <summary>
        /// IPv4PropertiesModel
        /// </summary>
        public IPv4PropertiesModel IPv4PropertiesModel
        {
            get
            {
                return m_model;
            }
            set
            {
                m_model = value;
            }
        }
        /// <summary>
        /// 功能:退出IPv4配置
        /// 参数：
        ///     sender:作为该事件的触发源的对象
        ///     e：设置事件数据的参数
        /// 返回值：void
        /// </summary>
        private void m_btCancel_Click(object sender, EventArgs e)
        {
            //Cancel changes
            Close();
        }

        /// <summary>
        /// 编辑IPv4
        /// 参数：
        ///    sender：引发该事件的对象
        ///    e:包含属性名的对象
        /// </summary>
        private void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //IP auto obtain was selected
            if (m_model.IsPropertyMatched(e.PropertyName, () => m_model.IsIpAutomaticObtained))
            {
                if (m_model.IsIpAutomaticObtained)
                {
                    //Clear ip addresses from model
                    m_model.IpAddress = String.Empty;
                    m_model.SubnetMask = String.Empty;
                    m_model.Gateway = String.Empty;

                    //Clear ip addresses form settings
                    m_model.Settings.AddressesClear();
                }
            }//Dns auto obtain was selected
            else if (m_model.IsPropertyMatched(e.PropertyName, () => m_model.IsDnsAutomaticObtained))
            {
                if (m_model.IsDnsAutomaticObtained)
                {
                    //Clear dns addresses from model
                    m_model.PreferredDns = String.Empty;
                    m_model.AlternateDns = String.Empty;

                    //Clear dns addresses from settings
                    m_model.Settings.DnsServersClear();
                }
            }
        }
        /// <summary>
        /// 弹出IPv4高级配置窗口
        /// 参数：
        ///    sender：引发该事件的对象
        ///    e:包含属性名的对象
        /// </summary>
        private void m_btAdvanced_Click(object sender, EventArgs e)
        {
            ShowAdvancedSettingsDialog();
        }
        /// <summary>
        /// 功能：IP设置参数保存
        /// 参数：
        ///   sender：引发该事件的对象
        ///   e:包含属性名的对象
        /// </summary>
        private void m_btOK_Click(object sender, EventArgs e)
        {
            string message;
            DialogResult dialogResult = DialogResult.None;
            // Validate the IP adderss, subnet mask, gateway and dns server
            if (!m_model.Validate(out message))
            {
                Cfw.Windows.MessageBox.ShowWarning(this, message);
                return;
            }
            // If just ip or subnet mask got blank value,
            // we should not remove the entire group of settings.
            if (m_model.IsIPOrNetMaskMissing(out message))
            {
                Cfw.Windows.MessageBox.ShowWarning(this, message);
                return;
            }
            //Check if IP address and subnetmask is correct
            if (m_model.ValidateIpSubnetMask(out message))
            {
                Cfw.Windows.MessageBox.ShowWarning(this, message);
                return;
            }
            CheckSettingsData();
            if (m_model.IsSameIPAndGatewayExisted(out message))
            {
                Cfw.Windows.MessageBox.ShowWarning(this, message);
                return;
            }
            //Check if IP address and gateway is at different network segment
            if (!m_model.IsSameNetworkSegment(out message))
            {
                dialogResult = Cfw.Windows.MessageBox.ShowWarningQuestion(this, message);
            }
            if (dialogResult == DialogResult.Yes || dialogResult == DialogResult.None)
            {
                // Get all adapters
                Common.Adapters adapters = new Common.Adapters();
                IEnumerable<Common.IAdapter> allAdapters = adapters.GetAdapters();
                //Check if IP address was assigned to different adapters
                if (m_model.IsSameIPInDifferentAdapter(m_adapter.Id, allAdapters, out message))
                {
                    Cfw.Windows.MessageBox.ShowWarning(this, message);
                    return;
                }
                try
                {
                    if (m_model.Settings.CompareTo(m_originialSettings) != 0)
                    {
                        List<System.Net.IPAddress> gateways = new List<System.Net.IPAddress>(m_model.Settings.Gateways);
                        if (m_model.IsIpAutomaticObtained)
                        {
                            foreach (System.Net.IPAddress gateway in m_adapter.Ipv4Settings.AutoGateways)
                            {
                                if (gateways.Contains(gateway))
                                {
                                    gateways.Remove(gateway);
                                }
                            }
                        }
                        try
                        {
                            if (m_model.Settings.Addresses.Length == 0 && m_model.Settings.Netmasks.Length == 0)
                            {
                                m_adapter.AutoObtainIpv4Address(gateways.ToArray());
                            }
                            else
                            {
                                //Check if gateway was assigned to different adapters
                                if (m_model.IsMultiGatewaysInDifferentAdapter(m_adapter.Id, allAdapters, out message))
                                {
                                    DialogResult result = Cfw.Windows.MessageBox.ShowWarningQuestion(this, message);
                                    if (result == DialogResult.No)
                                    {
                                        return;
                                    }
                                }
                                m_adapter.SetIpv4Addresses(m_model.Settings.Addresses, m_model.Settings.Netmasks, gateways.ToArray());
                            }
                            if (m_model.Settings.DnsServers.Length == 0)
                            {
                                m_adapter.AutoObtainIpv4Dns();
                            }
                            else
                            {
                                m_adapter.SetIpv4DnsServers(m_model.Settings.DnsServers);
                            }
                        }
                        catch (Exception exception)
                        {
                            App.Helpers.Helplers.LogFailureEvent(DzWrappersAuditTrail.OpTypeAdapter.UpdateSettings, m_adapter.Name, exception.Message);
                            throw;
                        }
                        App.Helpers.Helplers.LogSuccessEvent(DzWrappersAuditTrail.OpTypeAdapter.UpdateSettings, m_adapter.Name);
                    }
                    Close();
                }
                catch (Exception err)
                {
                    Cfw.Log.Error(Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties.Resources.ErrorFailedSaveIPSettingsFormat, err.Message, err);
                    Cfw.Windows.MessageBox.ShowError(err.Message);
                }
            }
        }

        /// <summary>
        /// 功能：弹出高级配置
        /// </summary>
        private void ShowAdvancedSettingsDialog()
        {
            string message;
            //Validate the IP adderss, subnet mask, gateway and dns server
            if (!m_model.Validate(out message))
            {
                Cfw.Windows.MessageBox.ShowWarning(this, message);
                return;
            }
            //Only if the settings were not changed there is no need to check
            if (!m_model.IsIpAutomaticObtained || !m_model.IsDnsAutomaticObtained)
            {
                CheckSettingsData();
            }
            using (AdvancedSettings advancedSettings = new AdvancedSettings(m_model))
            {
                advancedSettings.StartPosition = FormStartPosition.CenterParent;
                if (advancedSettings.ShowDialog() == DialogResult.OK)
                {
                    // The ip address are listed one by one
                    List<System.Net.IPAddress> ipAddresses = new List<System.Net.IPAddress>();
                    List<System.Net.IPAddress> netMasks = new List<System.Net.IPAddress>();
                    if ((advancedSettings.AdvancedV4IpModel != null) && (advancedSettings.AdvancedV4IpModel.IpModels != null))
                    {
                        for (int index = 0; index < advancedSettings.AdvancedV4IpModel.IpModels.SortableBindingList.Count; ++index)
                        {
                            if (index > 0)
                            {
                                ipAddresses.Add(App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedV4IpModel.IpModels.SortableBindingList[index].IP));
                                netMasks.Add(App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedV4IpModel.IpModels.SortableBindingList[index].Mask));
                            }
                        }
                    }
                    if ((advancedSettings.AdvancedV4IpModel != null) && (advancedSettings.AdvancedV4IpModel.IpModel != null))
                    {
                        if (!advancedSettings.AdvancedV4IpModel.IpModel.IP.Equals(Constants.DHCP_ENABLED_VALUE, StringComparison.OrdinalIgnoreCase))
                        {
                            System.Net.IPAddress addr = App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedV4IpModel.IpModel.IP);
                            System.Net.IPAddress mask = App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedV4IpModel.IpModel.Mask);
                            m_model.IpAddress = addr.ToString();
                            m_model.SubnetMask = mask.ToString();
                            ipAddresses.Insert(0, addr);
                            netMasks.Insert(0, mask);
                        }
                    }
                    else
                    {
                        m_model.IpAddress = string.Empty;
                        m_model.SubnetMask = string.Empty;
                    }
                    m_model.Settings.Addresses = ipAddresses.ToArray();
                    m_model.Settings.Netmasks = netMasks.ToArray();

                    // The gateways are listed one by one
                    List<System.Net.IPAddress> gateWays = new List<System.Net.IPAddress>();
                    if ((advancedSettings.AdvancedGatewayModel != null) && (advancedSettings.AdvancedGatewayModel.GatewayModels != null))
                    {
                        for (int index = 0; index < advancedSettings.AdvancedGatewayModel.GatewayModels.SortableBindingList.Count; ++index)
                        {
                            if (index > 0)
                            {
                                gateWays.Add(App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedGatewayModel.GatewayModels.SortableBindingList[index].Gateway));
                            }
                        }
                    }
                    if ((advancedSettings.AdvancedGatewayModel != null) && (advancedSettings.AdvancedGatewayModel.GatewayModel != null))
                    {
                        System.Net.IPAddress gateway = App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedGatewayModel.GatewayModel.Gateway);
                        m_model.Gateway = gateway.ToString();
                        gateWays.Insert(0, gateway);
                    }
                    else
                    {
                        m_model.Gateway = string.Empty;
                    }
                    m_model.Settings.Gateways = gateWays.ToArray();

                    // The dns servers are listed one by one
                    List<System.Net.IPAddress> dnsServers = new List<System.Net.IPAddress>();
                    if ((advancedSettings.AdvancedDnsServerModel != null) && (advancedSettings.AdvancedDnsServerModel.DnsModels != null))
                    {
                        for (int index = 0; index < advancedSettings.AdvancedDnsServerModel.DnsModels.SortableBindingList.Count; ++index)
                        {
                            if (index > 1)
                            {
                                dnsServers.Add(App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedDnsServerModel.DnsModels.SortableBindingList[index].Dns));
                            }
                        }
                    }
                    if ((advancedSettings.AdvancedDnsServerModel != null) && (advancedSettings.AdvancedDnsServerModel.AlternateDnsModel != null))
                    {
                        System.Net.IPAddress alternateDns = App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedDnsServerModel.AlternateDnsModel.Dns);
                        m_model.AlternateDns = alternateDns.ToString();
                        dnsServers.Insert(0, alternateDns);
                    }
                    else
                    {
                        m_model.AlternateDns = string.Empty;
                    }
                    if ((advancedSettings.AdvancedDnsServerModel != null) && (advancedSettings.AdvancedDnsServerModel.PreferredDnsModel != null))
                    {
                        System.Net.IPAddress preferredDns = App.Helpers.Helplers.ConvertToIPAddress(advancedSettings.AdvancedDnsServerModel.PreferredDnsModel.Dns);
                        m_model.PreferredDns = preferredDns.ToString();
                        dnsServers.Insert(0, preferredDns);
                    }
                    else
                    {
                        m_model.PreferredDns = string.Empty;
                    }
                    m_model.Settings.DnsServers = dnsServers.ToArray();
                }
            }
        }
        /// <summary>
        /// 功能：检验数据
        /// </summary>
        private void CheckSettingsData()
        {
            //Get IP list from view
            m_model.Settings.Addresses = App.Helpers.Helplers.UpdateIPAddresses(new string[] { m_model.IpAddress }, m_model.Settings.Addresses);
            m_model.Settings.Netmasks = App.Helpers.Helplers.UpdateIPAddresses(new string[] { m_model.SubnetMask }, m_model.Settings.Netmasks);
            m_model.Settings.Gateways = App.Helpers.Helplers.UpdateIPAddresses(new string[] { m_model.Gateway }, m_model.Settings.Gateways);
            m_model.Settings.DnsServers = App.Helpers.Helplers.UpdateIPAddresses(new string[] { m_model.PreferredDns, m_model.AlternateDns }, m_model.Settings.DnsServers);
            //Set pages param
            RefreshPropertiesPage();
        }
        /// <summary>
        /// 功能：刷新屏幕
        /// </summary>
        private void RefreshPropertiesPage()
        {
            if (String.IsNullOrEmpty(m_model.IpAddress) && m_model.Settings.Addresses.Length != 0)
            {
                m_model.IpAddress = m_model.Settings.Addresses[0].ToString();
                m_model.SubnetMask = m_model.Settings.Netmasks[0].ToString();
            }
            if (String.IsNullOrEmpty(m_model.Gateway) && m_model.Settings.Gateways.Length != 0)
            {
                m_model.Gateway = m_model.Settings.Gateways[0].ToString();
            }
            if (String.IsNullOrEmpty(m_model.PreferredDns))
            {
                if (m_model.Settings.DnsServers.Length > 1)
                {
                    m_model.PreferredDns = m_model.Settings.DnsServers[0].ToString();
                    m_model.AlternateDns = m_model.Settings.DnsServers[1].ToString();
                }
                else if (m_model.Settings.DnsServers.Length != 0)
                {
                    m_model.PreferredDns = m_model.Settings.DnsServers[0].ToString();
                    m_model.AlternateDns = String.Empty;
                }
            }
            else if (String.IsNullOrEmpty(m_model.AlternateDns) && m_model.Settings.DnsServers.Length > 1)
            {
                m_model.AlternateDns = m_model.Settings.DnsServers[1].ToString();
            }
        }
        /// <summary>
        /// 释放资源
        /// 参数：
        ///     disposing：true则丢弃托管资源，反之丢弃非托管资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 窗口设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_btOK = new System.Windows.Forms.Button();
            this.m_btCancel = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_gbSpecifiedDns = new System.Windows.Forms.GroupBox();
            this.m_tbAlternateDns = new System.Windows.Forms.TextBox();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.m_tbPreferredDns = new System.Windows.Forms.TextBox();
            this.m_lbAlternateDns = new System.Windows.Forms.Label();
            this.m_lbPreferredDns = new System.Windows.Forms.Label();
            this.m_rbtSpecifiedDns = new System.Windows.Forms.RadioButton();
            this.m_rbtAutoDns = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_gbSpecifiedIp = new System.Windows.Forms.GroupBox();
            this.m_tbDefaultGateway = new System.Windows.Forms.TextBox();
            this.m_tbSubnetMask = new System.Windows.Forms.TextBox();
            this.m_tbIpAddress = new System.Windows.Forms.TextBox();
            this.m_lbDefaultGateway = new System.Windows.Forms.Label();
            this.m_lbSubnetMask = new System.Windows.Forms.Label();
            this.m_lbIpAddress = new System.Windows.Forms.Label();
            this.m_rbtSpecifiedIp = new System.Windows.Forms.RadioButton();
            this.m_rbtAutoIP = new System.Windows.Forms.RadioButton();
            this.m_btAdvanced = new System.Windows.Forms.Button();
            this.m_lbDescription = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.m_gbSpecifiedDns.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.panel1.SuspendLayout();
            this.m_gbSpecifiedIp.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btOK
            // 
            this.m_btOK.Location = new System.Drawing.Point(228, 387);
            this.m_btOK.Name = "m_btOK";
            this.m_btOK.Size = new System.Drawing.Size(75, 23);
            this.m_btOK.TabIndex = 16;
            this.m_btOK.Text = "OK";
            this.m_btOK.UseVisualStyleBackColor = true;
            this.m_btOK.Click += new System.EventHandler(this.m_btOK_Click);
            // 
            // m_btCancel
            // 
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Location = new System.Drawing.Point(309, 387);
            this.m_btCancel.Name = "m_btCancel";
            this.m_btCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btCancel.TabIndex = 17;
            this.m_btCancel.Text = "Cancel";
            this.m_btCancel.UseVisualStyleBackColor = true;
            this.m_btCancel.Click += new System.EventHandler(this.m_btCancel_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(372, 369);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.panel2);
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Controls.Add(this.m_btAdvanced);
            this.tabPage1.Controls.Add(this.m_lbDescription);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(364, 343);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.m_gbSpecifiedDns);
            this.panel2.Controls.Add(this.m_rbtAutoDns);
            this.panel2.Location = new System.Drawing.Point(15, 194);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(343, 110);
            this.panel2.TabIndex = 17;
            // 
            // m_gbSpecifiedDns
            // 
            this.m_gbSpecifiedDns.Controls.Add(this.m_tbAlternateDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_tbPreferredDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_lbAlternateDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_lbPreferredDns);
            this.m_gbSpecifiedDns.Controls.Add(this.m_rbtSpecifiedDns);
            this.m_gbSpecifiedDns.Location = new System.Drawing.Point(3, 33);
            this.m_gbSpecifiedDns.Name = "m_gbSpecifiedDns";
            this.m_gbSpecifiedDns.Size = new System.Drawing.Size(338, 74);
            this.m_gbSpecifiedDns.TabIndex = 4;
            this.m_gbSpecifiedDns.TabStop = false;
            this.m_gbSpecifiedDns.Text = "                                                                      ";
            // 
            // m_tbAlternateDns
            // 
            this.m_tbAlternateDns.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "AlternateDns", true));
            this.m_tbAlternateDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbAlternateDns.Location = new System.Drawing.Point(125, 45);
            this.m_tbAlternateDns.Name = "m_tbAlternateDns";
            this.m_tbAlternateDns.Size = new System.Drawing.Size(202, 20);
            this.m_tbAlternateDns.TabIndex = 14;
            // 
            // m_tbPreferredDns
            // 
            this.m_tbPreferredDns.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "PreferredDns", true));
            this.m_tbPreferredDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbPreferredDns.Location = new System.Drawing.Point(125, 21);
            this.m_tbPreferredDns.Name = "m_tbPreferredDns";
            this.m_tbPreferredDns.Size = new System.Drawing.Size(202, 20);
            this.m_tbPreferredDns.TabIndex = 12;
            // 
            // m_lbAlternateDns
            // 
            this.m_lbAlternateDns.AutoSize = true;
            this.m_lbAlternateDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbAlternateDns.Location = new System.Drawing.Point(8, 48);
            this.m_lbAlternateDns.Name = "m_lbAlternateDns";
            this.m_lbAlternateDns.Size = new System.Drawing.Size(110, 13);
            this.m_lbAlternateDns.TabIndex = 13;
            this.m_lbAlternateDns.Text = "&Alternate DNS server:";
            // 
            // m_lbPreferredDns
            // 
            this.m_lbPreferredDns.AutoSize = true;
            this.m_lbPreferredDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbPreferredDns.Location = new System.Drawing.Point(8, 24);
            this.m_lbPreferredDns.Name = "m_lbPreferredDns";
            this.m_lbPreferredDns.Size = new System.Drawing.Size(111, 13);
            this.m_lbPreferredDns.TabIndex = 11;
            this.m_lbPreferredDns.Text = "&Preferred DNS server:";
            // 
            // m_rbtSpecifiedDns
            // 
            this.m_rbtSpecifiedDns.AutoSize = true;
            this.m_rbtSpecifiedDns.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsDnsSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtSpecifiedDns.Location = new System.Drawing.Point(8, -2);
            this.m_rbtSpecifiedDns.Name = "m_rbtSpecifiedDns";
            this.m_rbtSpecifiedDns.Size = new System.Drawing.Size(218, 17);
            this.m_rbtSpecifiedDns.TabIndex = 10;
            this.m_rbtSpecifiedDns.TabStop = true;
            this.m_rbtSpecifiedDns.Text = "Us&e the following DNS server addresses:";
            this.m_rbtSpecifiedDns.UseVisualStyleBackColor = true;
            // 
            // m_rbtAutoDns
            // 
            this.m_rbtAutoDns.AutoSize = true;
            this.m_rbtAutoDns.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsDnsAutomaticObtained", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtAutoDns.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsEnableDnsAutomatic", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtAutoDns.Location = new System.Drawing.Point(11, 9);
            this.m_rbtAutoDns.Name = "m_rbtAutoDns";
            this.m_rbtAutoDns.Size = new System.Drawing.Size(218, 17);
            this.m_rbtAutoDns.TabIndex = 9;
            this.m_rbtAutoDns.TabStop = true;
            this.m_rbtAutoDns.Text = "O&btain DNS server address automatically";
            this.m_rbtAutoDns.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_gbSpecifiedIp);
            this.panel1.Controls.Add(this.m_rbtAutoIP);
            this.panel1.Location = new System.Drawing.Point(15, 63);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(343, 128);
            this.panel1.TabIndex = 16;
            // 
            // m_gbSpecifiedIp
            // 
            this.m_gbSpecifiedIp.Controls.Add(this.m_tbDefaultGateway);
            this.m_gbSpecifiedIp.Controls.Add(this.m_tbSubnetMask);
            this.m_gbSpecifiedIp.Controls.Add(this.m_tbIpAddress);
            this.m_gbSpecifiedIp.Controls.Add(this.m_lbDefaultGateway);
            this.m_gbSpecifiedIp.Controls.Add(this.m_lbSubnetMask);
            this.m_gbSpecifiedIp.Controls.Add(this.m_lbIpAddress);
            this.m_gbSpecifiedIp.Controls.Add(this.m_rbtSpecifiedIp);
            this.m_gbSpecifiedIp.Location = new System.Drawing.Point(2, 26);
            this.m_gbSpecifiedIp.Name = "m_gbSpecifiedIp";
            this.m_gbSpecifiedIp.Size = new System.Drawing.Size(338, 99);
            this.m_gbSpecifiedIp.TabIndex = 2;
            this.m_gbSpecifiedIp.TabStop = false;
            this.m_gbSpecifiedIp.Text = "                                                   ";
            // 
            // m_tbDefaultGateway
            // 
            this.m_tbDefaultGateway.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Gateway", true));
            this.m_tbDefaultGateway.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbDefaultGateway.Location = new System.Drawing.Point(126, 69);
            this.m_tbDefaultGateway.Name = "m_tbDefaultGateway";
            this.m_tbDefaultGateway.Size = new System.Drawing.Size(202, 20);
            this.m_tbDefaultGateway.TabIndex = 8;
            // 
            // m_tbSubnetMask
            // 
            this.m_tbSubnetMask.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "SubnetMask", true));
            this.m_tbSubnetMask.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbSubnetMask.Location = new System.Drawing.Point(126, 45);
            this.m_tbSubnetMask.Name = "m_tbSubnetMask";
            this.m_tbSubnetMask.Size = new System.Drawing.Size(202, 20);
            this.m_tbSubnetMask.TabIndex = 6;
            // 
            // m_tbIpAddress
            // 
            this.m_tbIpAddress.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "IpAddress", true));
            this.m_tbIpAddress.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_tbIpAddress.Location = new System.Drawing.Point(126, 21);
            this.m_tbIpAddress.Name = "m_tbIpAddress";
            this.m_tbIpAddress.Size = new System.Drawing.Size(202, 20);
            this.m_tbIpAddress.TabIndex = 4;
            // 
            // m_lbDefaultGateway
            // 
            this.m_lbDefaultGateway.AutoSize = true;
            this.m_lbDefaultGateway.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbDefaultGateway.Location = new System.Drawing.Point(8, 72);
            this.m_lbDefaultGateway.Name = "m_lbDefaultGateway";
            this.m_lbDefaultGateway.Size = new System.Drawing.Size(87, 13);
            this.m_lbDefaultGateway.TabIndex = 7;
            this.m_lbDefaultGateway.Text = "&Default gateway:";
            // 
            // m_lbSubnetMask
            // 
            this.m_lbSubnetMask.AutoSize = true;
            this.m_lbSubnetMask.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbSubnetMask.Location = new System.Drawing.Point(8, 48);
            this.m_lbSubnetMask.Name = "m_lbSubnetMask";
            this.m_lbSubnetMask.Size = new System.Drawing.Size(72, 13);
            this.m_lbSubnetMask.TabIndex = 5;
            this.m_lbSubnetMask.Text = "S&ubnet mask:";
            // 
            // m_lbIpAddress
            // 
            this.m_lbIpAddress.AutoSize = true;
            this.m_lbIpAddress.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_lbIpAddress.Location = new System.Drawing.Point(8, 24);
            this.m_lbIpAddress.Name = "m_lbIpAddress";
            this.m_lbIpAddress.Size = new System.Drawing.Size(60, 13);
            this.m_lbIpAddress.TabIndex = 3;
            this.m_lbIpAddress.Text = "&IP address:";
            // 
            // m_rbtSpecifiedIp
            // 
            this.m_rbtSpecifiedIp.AutoSize = true;
            this.m_rbtSpecifiedIp.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsIpSpecified", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtSpecifiedIp.Location = new System.Drawing.Point(8, -2);
            this.m_rbtSpecifiedIp.Name = "m_rbtSpecifiedIp";
            this.m_rbtSpecifiedIp.Size = new System.Drawing.Size(162, 17);
            this.m_rbtSpecifiedIp.TabIndex = 2;
            this.m_rbtSpecifiedIp.TabStop = true;
            this.m_rbtSpecifiedIp.Text = "U&se the following IP address:";
            this.m_rbtSpecifiedIp.UseVisualStyleBackColor = true;
            // 
            // m_rbtAutoIP
            // 
            this.m_rbtAutoIP.AutoSize = true;
            this.m_rbtAutoIP.DataBindings.Add(new System.Windows.Forms.Binding("Checked", this.m_bindingSource, "IsIpAutomaticObtained", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.m_rbtAutoIP.Location = new System.Drawing.Point(10, 2);
            this.m_rbtAutoIP.Name = "m_rbtAutoIP";
            this.m_rbtAutoIP.Size = new System.Drawing.Size(188, 17);
            this.m_rbtAutoIP.TabIndex = 1;
            this.m_rbtAutoIP.TabStop = true;
            this.m_rbtAutoIP.Text = "&Obtain an IP address automatically";
            this.m_rbtAutoIP.UseVisualStyleBackColor = true;
            // 
            // m_btAdvanced
            // 
            this.m_btAdvanced.Location = new System.Drawing.Point(277, 310);
            this.m_btAdvanced.Name = "m_btAdvanced";
            this.m_btAdvanced.Size = new System.Drawing.Size(75, 23);
            this.m_btAdvanced.TabIndex = 15;
            this.m_btAdvanced.Text = "Ad&vanced...";
            this.m_btAdvanced.UseVisualStyleBackColor = true;
            this.m_btAdvanced.Click += new System.EventHandler(this.m_btAdvanced_Click);
            // 
            // m_lbDescription
            // 
            this.m_lbDescription.Location = new System.Drawing.Point(12, 12);
            this.m_lbDescription.Name = "m_lbDescription";
            this.m_lbDescription.Size = new System.Drawing.Size(346, 48);
            this.m_lbDescription.TabIndex = 0;
            this.m_lbDescription.Text = "You can get IP settings assigned automatically if your network supports this capa" +
    "bility. Otherwise, you need to ask your network administrator for the appropria" +
    "te IP settings.";
            // 
            // IPv4Properties
            // 
            this.AcceptButton = this.m_btOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.ClientSize = new System.Drawing.Size(396, 422);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPv4Properties";
            this.Text = "Internet Protocol Version 4 (TCP/IPv4) Properties";
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.m_gbSpecifiedDns.ResumeLayout(false);
            this.m_gbSpecifiedDns.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.m_gbSpecifiedIp.ResumeLayout(false);
            this.m_gbSpecifiedIp.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private Common.IAdapter m_adapter;
        private IPv4PropertiesModel m_model;
        private Common.IIpv4Settings m_originialSettings;
        private System.Windows.Forms.Button m_btOK;
        private System.Windows.Forms.Button m_btCancel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Label m_lbDescription;
        private System.Windows.Forms.GroupBox m_gbSpecifiedIp;
        private System.Windows.Forms.RadioButton m_rbtSpecifiedIp;
        private System.Windows.Forms.RadioButton m_rbtAutoIP;
        private System.Windows.Forms.Button m_btAdvanced;
        private System.Windows.Forms.GroupBox m_gbSpecifiedDns;
        private System.Windows.Forms.TextBox m_tbAlternateDns;
        private System.Windows.Forms.TextBox m_tbPreferredDns;
        private System.Windows.Forms.Label m_lbAlternateDns;
        private System.Windows.Forms.Label m_lbPreferredDns;
        private System.Windows.Forms.RadioButton m_rbtSpecifiedDns;
        private System.Windows.Forms.RadioButton m_rbtAutoDns;
        private System.Windows.Forms.TextBox m_tbDefaultGateway;
        private System.Windows.Forms.TextBox m_tbSubnetMask;
        private System.Windows.Forms.TextBox m_tbIpAddress;
        private System.Windows.Forms.Label m_lbDefaultGateway;
        private System.Windows.Forms.Label m_lbSubnetMask;
        private System.Windows.Forms.Label m_lbIpAddress;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.BindingSource m_bindingSource;
    }
}
