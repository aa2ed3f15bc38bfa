namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    partial class VpnProfileDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VpnProfileDialog));
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_generalPage = new System.Windows.Forms.TabPage();
            this.m_safariDomains = new System.Windows.Forms.TextBox();
            this.m_listPanel = new System.Windows.Forms.Panel();
            this.m_list = new System.Windows.Forms.ListView();
            this.m_domain = new System.Windows.Forms.ColumnHeader();
            this.m_add = new System.Windows.Forms.Button();
            this.m_remove = new System.Windows.Forms.Button();
            this.m_edit = new System.Windows.Forms.Button();
            this.m_valueLabel = new System.Windows.Forms.Label();
            this.m_autoConnect = new System.Windows.Forms.CheckBox();
            this.m_vpnTypeText = new System.Windows.Forms.TextBox();
            this.m_vpnTypeLabel = new System.Windows.Forms.Label();
            this.m_vpnType = new System.Windows.Forms.ComboBox();
            this.m_vpnUUID = new System.Windows.Forms.TextBox();
            this.m_appVpn = new System.Windows.Forms.RadioButton();
            this.m_deviceVpn = new System.Windows.Forms.RadioButton();
            this.m_host = new System.Windows.Forms.TextBox();
            this.m_hostLabel = new System.Windows.Forms.Label();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_securityPage = new System.Windows.Forms.TabPage();
            this.m_vpnTypeControl = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.PluginTabControl(this.components);
            this.m_pptpPage = new System.Windows.Forms.TabPage();
            this.m_pptpUserAuthenPanel = new System.Windows.Forms.Panel();
            this.m_authPassword = new System.Windows.Forms.RadioButton();
            this.m_authSecurId = new System.Windows.Forms.RadioButton();
            this.m_sendAllTraffic = new System.Windows.Forms.CheckBox();
            this.m_encrypt = new System.Windows.Forms.ComboBox();
            this.m_encryptLabel = new System.Windows.Forms.Label();
            this.m_authLabel = new System.Windows.Forms.Label();
            this.m_ipsecPage = new System.Windows.Forms.TabPage();
            this.m_ipsecPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_ipsecAuthPanel = new System.Windows.Forms.Panel();
            this.m_ipsecAuthLabel = new System.Windows.Forms.Label();
            this.m_ipsecAuth = new System.Windows.Forms.ComboBox();
            this.m_ipsecCertificatePanel = new System.Windows.Forms.Panel();
            this.m_ipsecPromptForPIN = new System.Windows.Forms.CheckBox();
            this.m_ipsecSharedSecretPanel = new System.Windows.Forms.Panel();
            this.m_ipsecPromptForPassword = new System.Windows.Forms.CheckBox();
            this.m_ipsecSharedSecret = new System.Windows.Forms.TextBox();
            this.m_ipsecHybridAuthentication = new System.Windows.Forms.CheckBox();
            this.m_ipsecSharedSecretLabel = new System.Windows.Forms.Label();
            this.m_ipsecGroupName = new System.Windows.Forms.TextBox();
            this.m_ipsecGroupNameLabel = new System.Windows.Forms.Label();
            this.m_otherTab = new System.Windows.Forms.TabPage();
            this.m_vpnUserAuthenPanel = new System.Windows.Forms.Panel();
            this.m_otherAuthenticationCertificate = new System.Windows.Forms.RadioButton();
            this.m_otherAuthenticationPassword = new System.Windows.Forms.RadioButton();
            this.m_otherAuthenticationTypeLabel = new System.Windows.Forms.Label();
            this.m_connectionType = new System.Windows.Forms.ComboBox();
            this.m_otherConnectionTypeLabel = new System.Windows.Forms.Label();
            this.m_otherPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_sonicWallPanel = new System.Windows.Forms.Panel();
            this.m_sonicWallLogin = new System.Windows.Forms.TextBox();
            this.m_sonicWallLoginLabel = new System.Windows.Forms.Label();
            this.m_anyConnectPanel = new System.Windows.Forms.Panel();
            this.m_anyConnectGroupLabel = new System.Windows.Forms.Label();
            this.m_anyConnectGroup = new System.Windows.Forms.TextBox();
            this.m_juniperPanel = new System.Windows.Forms.Panel();
            this.m_juniperRole = new System.Windows.Forms.TextBox();
            this.m_juniperRealm = new System.Windows.Forms.TextBox();
            this.m_juniperRoleLabel = new System.Windows.Forms.Label();
            this.m_juniperRealmLabel = new System.Windows.Forms.Label();
            this.m_proxyPage = new System.Windows.Forms.TabPage();
            this.m_proxyPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_proxyAutoPanel = new System.Windows.Forms.Panel();
            this.m_proxyUrlLabel = new System.Windows.Forms.Label();
            this.m_proxyUrl = new System.Windows.Forms.TextBox();
            this.m_proxyManualPanel = new System.Windows.Forms.Panel();
            this.m_proxyPort = new EnhancedNumericUpDown();
            this.m_proxyHost = new System.Windows.Forms.TextBox();
            this.m_proxyPassword = new System.Windows.Forms.TextBox();
            this.m_proxyPasswordLabel = new System.Windows.Forms.Label();
            this.m_proxyUserName = new System.Windows.Forms.TextBox();
            this.m_proxyUserNameLabel = new System.Windows.Forms.Label();
            this.m_proxyPortLabel = new System.Windows.Forms.Label();
            this.m_proxyHostLabel = new System.Windows.Forms.Label();
            this.m_proxy = new System.Windows.Forms.ComboBox();
            this.m_proxyLabel = new System.Windows.Forms.Label();
            this.m_tabControl.SuspendLayout();
            this.m_generalPage.SuspendLayout();
            this.m_listPanel.SuspendLayout();
            this.m_securityPage.SuspendLayout();
            this.m_vpnTypeControl.SuspendLayout();
            this.m_pptpPage.SuspendLayout();
            this.m_pptpUserAuthenPanel.SuspendLayout();
            this.m_ipsecPage.SuspendLayout();
            this.m_ipsecPanel.SuspendLayout();
            this.m_ipsecAuthPanel.SuspendLayout();
            this.m_ipsecCertificatePanel.SuspendLayout();
            this.m_ipsecSharedSecretPanel.SuspendLayout();
            this.m_otherTab.SuspendLayout();
            this.m_vpnUserAuthenPanel.SuspendLayout();
            this.m_otherPanel.SuspendLayout();
            this.m_sonicWallPanel.SuspendLayout();
            this.m_anyConnectPanel.SuspendLayout();
            this.m_juniperPanel.SuspendLayout();
            this.m_proxyPage.SuspendLayout();
            this.m_proxyPanel.SuspendLayout();
            this.m_proxyAutoPanel.SuspendLayout();
            this.m_proxyManualPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_proxyPort)).BeginInit();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Controls.Add(this.m_generalPage);
            this.m_tabControl.Controls.Add(this.m_securityPage);
            this.m_tabControl.Controls.Add(this.m_proxyPage);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.m_safariDomains);
            this.m_generalPage.Controls.Add(this.m_listPanel);
            this.m_generalPage.Controls.Add(this.m_autoConnect);
            this.m_generalPage.Controls.Add(this.m_vpnTypeText);
            this.m_generalPage.Controls.Add(this.m_vpnTypeLabel);
            this.m_generalPage.Controls.Add(this.m_vpnType);
            this.m_generalPage.Controls.Add(this.m_vpnUUID);
            this.m_generalPage.Controls.Add(this.m_appVpn);
            this.m_generalPage.Controls.Add(this.m_deviceVpn);
            this.m_generalPage.Controls.Add(this.m_host);
            this.m_generalPage.Controls.Add(this.m_hostLabel);
            this.m_generalPage.Controls.Add(this.m_name);
            this.m_generalPage.Controls.Add(this.m_nameLabel);
            resources.ApplyResources(this.m_generalPage, "m_generalPage");
            this.m_generalPage.Name = "m_generalPage";
            this.m_generalPage.UseVisualStyleBackColor = true;
            // 
            // m_safariDomains
            // 
            resources.ApplyResources(this.m_safariDomains, "m_safariDomains");
            this.m_safariDomains.Name = "m_safariDomains";
            // 
            // m_listPanel
            // 
            resources.ApplyResources(this.m_listPanel, "m_listPanel");
            this.m_listPanel.Controls.Add(this.m_list);
            this.m_listPanel.Controls.Add(this.m_add);
            this.m_listPanel.Controls.Add(this.m_remove);
            this.m_listPanel.Controls.Add(this.m_edit);
            this.m_listPanel.Controls.Add(this.m_valueLabel);
            this.m_listPanel.Name = "m_listPanel";
            // 
            // m_list
            // 
            resources.ApplyResources(this.m_list, "m_list");
            this.m_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_domain});
            this.m_list.FullRowSelect = true;
            this.m_list.HideSelection = false;
            this.m_list.Name = "m_list";
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = System.Windows.Forms.View.Details;
            this.m_list.SelectedIndexChanged += new System.EventHandler(this.List_SelectedIndexChanged);
            this.m_list.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.List_MouseDoubleClick);
            // 
            // m_domain
            // 
            resources.ApplyResources(this.m_domain, "m_domain");
            // 
            // m_add
            // 
            resources.ApplyResources(this.m_add, "m_add");
            this.m_add.Name = "m_add";
            this.m_add.UseVisualStyleBackColor = true;
            this.m_add.Click += new System.EventHandler(this.OnAdd_Click);
            // 
            // m_remove
            // 
            resources.ApplyResources(this.m_remove, "m_remove");
            this.m_remove.Name = "m_remove";
            this.m_remove.UseVisualStyleBackColor = true;
            this.m_remove.Click += new System.EventHandler(this.OnRemove_Click);
            // 
            // m_edit
            // 
            resources.ApplyResources(this.m_edit, "m_edit");
            this.m_edit.Name = "m_edit";
            this.m_edit.UseVisualStyleBackColor = true;
            this.m_edit.Click += new System.EventHandler(this.OnEdit_Click);
            // 
            // m_valueLabel
            // 
            resources.ApplyResources(this.m_valueLabel, "m_valueLabel");
            this.m_valueLabel.Name = "m_valueLabel";
            // 
            // m_autoConnect
            // 
            resources.ApplyResources(this.m_autoConnect, "m_autoConnect");
            this.m_autoConnect.Name = "m_autoConnect";
            this.m_autoConnect.UseVisualStyleBackColor = true;
            // 
            // m_vpnTypeText
            // 
            resources.ApplyResources(this.m_vpnTypeText, "m_vpnTypeText");
            this.m_vpnTypeText.Name = "m_vpnTypeText";
            this.m_vpnTypeText.ReadOnly = true;
            // 
            // m_vpnTypeLabel
            // 
            resources.ApplyResources(this.m_vpnTypeLabel, "m_vpnTypeLabel");
            this.m_vpnTypeLabel.Name = "m_vpnTypeLabel";
            // 
            // m_vpnType
            // 
            this.m_vpnType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_vpnType.FormattingEnabled = true;
            this.m_vpnType.Items.AddRange(new object[] {
            resources.GetString("m_vpnType.Items"),
            resources.GetString("m_vpnType.Items1"),
            resources.GetString("m_vpnType.Items2")});
            resources.ApplyResources(this.m_vpnType, "m_vpnType");
            this.m_vpnType.Name = "m_vpnType";
            this.m_vpnType.SelectedIndexChanged += new System.EventHandler(this.m_vpnType_SelectedIndexChanged);
            // 
            // m_vpnUUID
            // 
            resources.ApplyResources(this.m_vpnUUID, "m_vpnUUID");
            this.m_vpnUUID.Name = "m_vpnUUID";
            // 
            // m_appVpn
            // 
            resources.ApplyResources(this.m_appVpn, "m_appVpn");
            this.m_appVpn.Name = "m_appVpn";
            this.m_appVpn.UseVisualStyleBackColor = true;
            this.m_appVpn.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // m_deviceVpn
            // 
            resources.ApplyResources(this.m_deviceVpn, "m_deviceVpn");
            this.m_deviceVpn.Checked = true;
            this.m_deviceVpn.Name = "m_deviceVpn";
            this.m_deviceVpn.TabStop = true;
            this.m_deviceVpn.UseVisualStyleBackColor = true;
            // 
            // m_host
            // 
            resources.ApplyResources(this.m_host, "m_host");
            this.m_host.Name = "m_host";
            // 
            // m_hostLabel
            // 
            resources.ApplyResources(this.m_hostLabel, "m_hostLabel");
            this.m_hostLabel.Name = "m_hostLabel";
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
            this.m_nameLabel.Name = "m_nameLabel";
            // 
            // m_securityPage
            // 
            this.m_securityPage.Controls.Add(this.m_vpnTypeControl);
            resources.ApplyResources(this.m_securityPage, "m_securityPage");
            this.m_securityPage.Name = "m_securityPage";
            this.m_securityPage.UseVisualStyleBackColor = true;
            // 
            // m_vpnTypeControl
            // 
            resources.ApplyResources(this.m_vpnTypeControl, "m_vpnTypeControl");
            this.m_vpnTypeControl.Controls.Add(this.m_pptpPage);
            this.m_vpnTypeControl.Controls.Add(this.m_ipsecPage);
            this.m_vpnTypeControl.Controls.Add(this.m_otherTab);
            this.m_vpnTypeControl.Name = "m_vpnTypeControl";
            this.m_vpnTypeControl.SelectedIndex = 0;
            this.m_vpnTypeControl.TabStop = false;
            // 
            // m_pptpPage
            // 
            this.m_pptpPage.Controls.Add(this.m_pptpUserAuthenPanel);
            this.m_pptpPage.Controls.Add(this.m_sendAllTraffic);
            this.m_pptpPage.Controls.Add(this.m_encrypt);
            this.m_pptpPage.Controls.Add(this.m_encryptLabel);
            this.m_pptpPage.Controls.Add(this.m_authLabel);
            resources.ApplyResources(this.m_pptpPage, "m_pptpPage");
            this.m_pptpPage.Name = "m_pptpPage";
            this.m_pptpPage.UseVisualStyleBackColor = true;
            // 
            // m_pptpUserAuthenPanel
            // 
            this.m_pptpUserAuthenPanel.Controls.Add(this.m_authPassword);
            this.m_pptpUserAuthenPanel.Controls.Add(this.m_authSecurId);
            resources.ApplyResources(this.m_pptpUserAuthenPanel, "m_pptpUserAuthenPanel");
            this.m_pptpUserAuthenPanel.Name = "m_pptpUserAuthenPanel";
            // 
            // m_authPassword
            // 
            resources.ApplyResources(this.m_authPassword, "m_authPassword");
            this.m_authPassword.Checked = true;
            this.m_authPassword.Name = "m_authPassword";
            this.m_authPassword.TabStop = true;
            this.m_authPassword.UseVisualStyleBackColor = true;
            // 
            // m_authSecurId
            // 
            resources.ApplyResources(this.m_authSecurId, "m_authSecurId");
            this.m_authSecurId.Name = "m_authSecurId";
            this.m_authSecurId.TabStop = true;
            this.m_authSecurId.UseVisualStyleBackColor = true;
            // 
            // m_sendAllTraffic
            // 
            resources.ApplyResources(this.m_sendAllTraffic, "m_sendAllTraffic");
            this.m_sendAllTraffic.Name = "m_sendAllTraffic";
            this.m_sendAllTraffic.UseVisualStyleBackColor = true;
            // 
            // m_encrypt
            // 
            this.m_encrypt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_encrypt.FormattingEnabled = true;
            this.m_encrypt.Items.AddRange(new object[] {
            resources.GetString("m_encrypt.Items"),
            resources.GetString("m_encrypt.Items1"),
            resources.GetString("m_encrypt.Items2")});
            resources.ApplyResources(this.m_encrypt, "m_encrypt");
            this.m_encrypt.Name = "m_encrypt";
            // 
            // m_encryptLabel
            // 
            resources.ApplyResources(this.m_encryptLabel, "m_encryptLabel");
            this.m_encryptLabel.Name = "m_encryptLabel";
            // 
            // m_authLabel
            // 
            resources.ApplyResources(this.m_authLabel, "m_authLabel");
            this.m_authLabel.Name = "m_authLabel";
            // 
            // m_ipsecPage
            // 
            this.m_ipsecPage.Controls.Add(this.m_ipsecPanel);
            resources.ApplyResources(this.m_ipsecPage, "m_ipsecPage");
            this.m_ipsecPage.Name = "m_ipsecPage";
            this.m_ipsecPage.UseVisualStyleBackColor = true;
            // 
            // m_ipsecPanel
            // 
            resources.ApplyResources(this.m_ipsecPanel, "m_ipsecPanel");
            this.m_ipsecPanel.Controls.Add(this.m_ipsecAuthPanel, 0, 0);
            this.m_ipsecPanel.Controls.Add(this.m_ipsecCertificatePanel, 0, 2);
            this.m_ipsecPanel.Controls.Add(this.m_ipsecSharedSecretPanel, 0, 2);
            this.m_ipsecPanel.Name = "m_ipsecPanel";
            // 
            // m_ipsecAuthPanel
            // 
            this.m_ipsecAuthPanel.Controls.Add(this.m_ipsecAuthLabel);
            this.m_ipsecAuthPanel.Controls.Add(this.m_ipsecAuth);
            resources.ApplyResources(this.m_ipsecAuthPanel, "m_ipsecAuthPanel");
            this.m_ipsecAuthPanel.Name = "m_ipsecAuthPanel";
            // 
            // m_ipsecAuthLabel
            // 
            resources.ApplyResources(this.m_ipsecAuthLabel, "m_ipsecAuthLabel");
            this.m_ipsecAuthLabel.Name = "m_ipsecAuthLabel";
            // 
            // m_ipsecAuth
            // 
            this.m_ipsecAuth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_ipsecAuth.FormattingEnabled = true;
            this.m_ipsecAuth.Items.AddRange(new object[] {
            resources.GetString("m_ipsecAuth.Items"),
            resources.GetString("m_ipsecAuth.Items1")});
            resources.ApplyResources(this.m_ipsecAuth, "m_ipsecAuth");
            this.m_ipsecAuth.Name = "m_ipsecAuth";
            this.m_ipsecAuth.SelectedIndexChanged += new System.EventHandler(this.m_ipsecAuth_SelectedIndexChanged);
            // 
            // m_ipsecCertificatePanel
            // 
            this.m_ipsecCertificatePanel.Controls.Add(this.m_ipsecPromptForPIN);
            resources.ApplyResources(this.m_ipsecCertificatePanel, "m_ipsecCertificatePanel");
            this.m_ipsecCertificatePanel.Name = "m_ipsecCertificatePanel";
            // 
            // m_ipsecPromptForPIN
            // 
            resources.ApplyResources(this.m_ipsecPromptForPIN, "m_ipsecPromptForPIN");
            this.m_ipsecPromptForPIN.Name = "m_ipsecPromptForPIN";
            this.m_ipsecPromptForPIN.UseVisualStyleBackColor = true;
            // 
            // m_ipsecSharedSecretPanel
            // 
            this.m_ipsecSharedSecretPanel.Controls.Add(this.m_ipsecPromptForPassword);
            this.m_ipsecSharedSecretPanel.Controls.Add(this.m_ipsecSharedSecret);
            this.m_ipsecSharedSecretPanel.Controls.Add(this.m_ipsecHybridAuthentication);
            this.m_ipsecSharedSecretPanel.Controls.Add(this.m_ipsecSharedSecretLabel);
            this.m_ipsecSharedSecretPanel.Controls.Add(this.m_ipsecGroupName);
            this.m_ipsecSharedSecretPanel.Controls.Add(this.m_ipsecGroupNameLabel);
            resources.ApplyResources(this.m_ipsecSharedSecretPanel, "m_ipsecSharedSecretPanel");
            this.m_ipsecSharedSecretPanel.Name = "m_ipsecSharedSecretPanel";
            // 
            // m_ipsecPromptForPassword
            // 
            resources.ApplyResources(this.m_ipsecPromptForPassword, "m_ipsecPromptForPassword");
            this.m_ipsecPromptForPassword.Name = "m_ipsecPromptForPassword";
            this.m_ipsecPromptForPassword.UseVisualStyleBackColor = true;
            // 
            // m_ipsecSharedSecret
            // 
            resources.ApplyResources(this.m_ipsecSharedSecret, "m_ipsecSharedSecret");
            this.m_ipsecSharedSecret.Name = "m_ipsecSharedSecret";
            this.m_ipsecSharedSecret.UseSystemPasswordChar = true;
            // 
            // m_ipsecHybridAuthentication
            // 
            resources.ApplyResources(this.m_ipsecHybridAuthentication, "m_ipsecHybridAuthentication");
            this.m_ipsecHybridAuthentication.Name = "m_ipsecHybridAuthentication";
            this.m_ipsecHybridAuthentication.UseVisualStyleBackColor = true;
            // 
            // m_ipsecSharedSecretLabel
            // 
            resources.ApplyResources(this.m_ipsecSharedSecretLabel, "m_ipsecSharedSecretLabel");
            this.m_ipsecSharedSecretLabel.Name = "m_ipsecSharedSecretLabel";
            // 
            // m_ipsecGroupName
            // 
            resources.ApplyResources(this.m_ipsecGroupName, "m_ipsecGroupName");
            this.m_ipsecGroupName.Name = "m_ipsecGroupName";
            this.m_ipsecGroupName.TextChanged += new System.EventHandler(this.m_ipsecGroupName_TextChanged);
            // 
            // m_ipsecGroupNameLabel
            // 
            resources.ApplyResources(this.m_ipsecGroupNameLabel, "m_ipsecGroupNameLabel");
            this.m_ipsecGroupNameLabel.Name = "m_ipsecGroupNameLabel";
            // 
            // m_otherTab
            // 
            this.m_otherTab.Controls.Add(this.m_vpnUserAuthenPanel);
            this.m_otherTab.Controls.Add(this.m_otherAuthenticationTypeLabel);
            this.m_otherTab.Controls.Add(this.m_connectionType);
            this.m_otherTab.Controls.Add(this.m_otherConnectionTypeLabel);
            this.m_otherTab.Controls.Add(this.m_otherPanel);
            resources.ApplyResources(this.m_otherTab, "m_otherTab");
            this.m_otherTab.Name = "m_otherTab";
            this.m_otherTab.UseVisualStyleBackColor = true;
            // 
            // m_vpnUserAuthenPanel
            // 
            this.m_vpnUserAuthenPanel.Controls.Add(this.m_otherAuthenticationCertificate);
            this.m_vpnUserAuthenPanel.Controls.Add(this.m_otherAuthenticationPassword);
            resources.ApplyResources(this.m_vpnUserAuthenPanel, "m_vpnUserAuthenPanel");
            this.m_vpnUserAuthenPanel.Name = "m_vpnUserAuthenPanel";
            // 
            // m_otherAuthenticationCertificate
            // 
            resources.ApplyResources(this.m_otherAuthenticationCertificate, "m_otherAuthenticationCertificate");
            this.m_otherAuthenticationCertificate.Name = "m_otherAuthenticationCertificate";
            this.m_otherAuthenticationCertificate.TabStop = true;
            this.m_otherAuthenticationCertificate.UseVisualStyleBackColor = true;
            // 
            // m_otherAuthenticationPassword
            // 
            resources.ApplyResources(this.m_otherAuthenticationPassword, "m_otherAuthenticationPassword");
            this.m_otherAuthenticationPassword.Name = "m_otherAuthenticationPassword";
            this.m_otherAuthenticationPassword.TabStop = true;
            this.m_otherAuthenticationPassword.UseVisualStyleBackColor = true;
            // 
            // m_otherAuthenticationTypeLabel
            // 
            resources.ApplyResources(this.m_otherAuthenticationTypeLabel, "m_otherAuthenticationTypeLabel");
            this.m_otherAuthenticationTypeLabel.Name = "m_otherAuthenticationTypeLabel";
            // 
            // m_connectionType
            // 
            this.m_connectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_connectionType.FormattingEnabled = true;
            this.m_connectionType.Items.AddRange(new object[] {
            resources.GetString("m_connectionType.Items"),
            resources.GetString("m_connectionType.Items1"),
            resources.GetString("m_connectionType.Items2"),
            resources.GetString("m_connectionType.Items3"),
            resources.GetString("m_connectionType.Items4")});
            resources.ApplyResources(this.m_connectionType, "m_connectionType");
            this.m_connectionType.Name = "m_connectionType";
            this.m_connectionType.SelectedIndexChanged += new System.EventHandler(this.m_connectionType_SelectedIndexChanged);
            // 
            // m_otherConnectionTypeLabel
            // 
            resources.ApplyResources(this.m_otherConnectionTypeLabel, "m_otherConnectionTypeLabel");
            this.m_otherConnectionTypeLabel.Name = "m_otherConnectionTypeLabel";
            // 
            // m_otherPanel
            // 
            resources.ApplyResources(this.m_otherPanel, "m_otherPanel");
            this.m_otherPanel.Controls.Add(this.m_sonicWallPanel, 0, 3);
            this.m_otherPanel.Controls.Add(this.m_anyConnectPanel, 0, 1);
            this.m_otherPanel.Controls.Add(this.m_juniperPanel, 0, 2);
            this.m_otherPanel.Name = "m_otherPanel";
            // 
            // m_sonicWallPanel
            // 
            this.m_sonicWallPanel.Controls.Add(this.m_sonicWallLogin);
            this.m_sonicWallPanel.Controls.Add(this.m_sonicWallLoginLabel);
            resources.ApplyResources(this.m_sonicWallPanel, "m_sonicWallPanel");
            this.m_sonicWallPanel.Name = "m_sonicWallPanel";
            // 
            // m_sonicWallLogin
            // 
            resources.ApplyResources(this.m_sonicWallLogin, "m_sonicWallLogin");
            this.m_sonicWallLogin.Name = "m_sonicWallLogin";
            // 
            // m_sonicWallLoginLabel
            // 
            resources.ApplyResources(this.m_sonicWallLoginLabel, "m_sonicWallLoginLabel");
            this.m_sonicWallLoginLabel.Name = "m_sonicWallLoginLabel";
            // 
            // m_anyConnectPanel
            // 
            this.m_anyConnectPanel.Controls.Add(this.m_anyConnectGroupLabel);
            this.m_anyConnectPanel.Controls.Add(this.m_anyConnectGroup);
            resources.ApplyResources(this.m_anyConnectPanel, "m_anyConnectPanel");
            this.m_anyConnectPanel.Name = "m_anyConnectPanel";
            // 
            // m_anyConnectGroupLabel
            // 
            resources.ApplyResources(this.m_anyConnectGroupLabel, "m_anyConnectGroupLabel");
            this.m_anyConnectGroupLabel.Name = "m_anyConnectGroupLabel";
            // 
            // m_anyConnectGroup
            // 
            resources.ApplyResources(this.m_anyConnectGroup, "m_anyConnectGroup");
            this.m_anyConnectGroup.Name = "m_anyConnectGroup";
            // 
            // m_juniperPanel
            // 
            this.m_juniperPanel.Controls.Add(this.m_juniperRole);
            this.m_juniperPanel.Controls.Add(this.m_juniperRealm);
            this.m_juniperPanel.Controls.Add(this.m_juniperRoleLabel);
            this.m_juniperPanel.Controls.Add(this.m_juniperRealmLabel);
            resources.ApplyResources(this.m_juniperPanel, "m_juniperPanel");
            this.m_juniperPanel.Name = "m_juniperPanel";
            // 
            // m_juniperRole
            // 
            resources.ApplyResources(this.m_juniperRole, "m_juniperRole");
            this.m_juniperRole.Name = "m_juniperRole";
            // 
            // m_juniperRealm
            // 
            resources.ApplyResources(this.m_juniperRealm, "m_juniperRealm");
            this.m_juniperRealm.Name = "m_juniperRealm";
            // 
            // m_juniperRoleLabel
            // 
            resources.ApplyResources(this.m_juniperRoleLabel, "m_juniperRoleLabel");
            this.m_juniperRoleLabel.Name = "m_juniperRoleLabel";
            // 
            // m_juniperRealmLabel
            // 
            resources.ApplyResources(this.m_juniperRealmLabel, "m_juniperRealmLabel");
            this.m_juniperRealmLabel.Name = "m_juniperRealmLabel";
            // 
            // m_proxyPage
            // 
            this.m_proxyPage.Controls.Add(this.m_proxyPanel);
            this.m_proxyPage.Controls.Add(this.m_proxy);
            this.m_proxyPage.Controls.Add(this.m_proxyLabel);
            resources.ApplyResources(this.m_proxyPage, "m_proxyPage");
            this.m_proxyPage.Name = "m_proxyPage";
            this.m_proxyPage.UseVisualStyleBackColor = true;
            // 
            // m_proxyPanel
            // 
            resources.ApplyResources(this.m_proxyPanel, "m_proxyPanel");
            this.m_proxyPanel.Controls.Add(this.m_proxyAutoPanel, 0, 1);
            this.m_proxyPanel.Controls.Add(this.m_proxyManualPanel, 0, 0);
            this.m_proxyPanel.Name = "m_proxyPanel";
            // 
            // m_proxyAutoPanel
            // 
            resources.ApplyResources(this.m_proxyAutoPanel, "m_proxyAutoPanel");
            this.m_proxyAutoPanel.Controls.Add(this.m_proxyUrlLabel);
            this.m_proxyAutoPanel.Controls.Add(this.m_proxyUrl);
            this.m_proxyAutoPanel.Name = "m_proxyAutoPanel";
            // 
            // m_proxyUrlLabel
            // 
            resources.ApplyResources(this.m_proxyUrlLabel, "m_proxyUrlLabel");
            this.m_proxyUrlLabel.Name = "m_proxyUrlLabel";
            // 
            // m_proxyUrl
            // 
            resources.ApplyResources(this.m_proxyUrl, "m_proxyUrl");
            this.m_proxyUrl.Name = "m_proxyUrl";
            // 
            // m_proxyManualPanel
            // 
            resources.ApplyResources(this.m_proxyManualPanel, "m_proxyManualPanel");
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPort);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyHost);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPassword);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPasswordLabel);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyUserName);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyUserNameLabel);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyPortLabel);
            this.m_proxyManualPanel.Controls.Add(this.m_proxyHostLabel);
            this.m_proxyManualPanel.Name = "m_proxyManualPanel";
            // 
            // m_proxyPort
            // 
            resources.ApplyResources(this.m_proxyPort, "m_proxyPort");
            this.m_proxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.m_proxyPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_proxyPort.Name = "m_proxyPort";
            this.m_proxyPort.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // m_proxyHost
            // 
            resources.ApplyResources(this.m_proxyHost, "m_proxyHost");
            this.m_proxyHost.Name = "m_proxyHost";
            // 
            // m_proxyPassword
            // 
            resources.ApplyResources(this.m_proxyPassword, "m_proxyPassword");
            this.m_proxyPassword.Name = "m_proxyPassword";
            // 
            // m_proxyPasswordLabel
            // 
            resources.ApplyResources(this.m_proxyPasswordLabel, "m_proxyPasswordLabel");
            this.m_proxyPasswordLabel.Name = "m_proxyPasswordLabel";
            // 
            // m_proxyUserName
            // 
            resources.ApplyResources(this.m_proxyUserName, "m_proxyUserName");
            this.m_proxyUserName.Name = "m_proxyUserName";
            // 
            // m_proxyUserNameLabel
            // 
            resources.ApplyResources(this.m_proxyUserNameLabel, "m_proxyUserNameLabel");
            this.m_proxyUserNameLabel.Name = "m_proxyUserNameLabel";
            // 
            // m_proxyPortLabel
            // 
            resources.ApplyResources(this.m_proxyPortLabel, "m_proxyPortLabel");
            this.m_proxyPortLabel.Name = "m_proxyPortLabel";
            // 
            // m_proxyHostLabel
            // 
            resources.ApplyResources(this.m_proxyHostLabel, "m_proxyHostLabel");
            this.m_proxyHostLabel.Name = "m_proxyHostLabel";
            // 
            // m_proxy
            // 
            this.m_proxy.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_proxy.FormattingEnabled = true;
            this.m_proxy.Items.AddRange(new object[] {
            resources.GetString("m_proxy.Items"),
            resources.GetString("m_proxy.Items1"),
            resources.GetString("m_proxy.Items2")});
            resources.ApplyResources(this.m_proxy, "m_proxy");
            this.m_proxy.Name = "m_proxy";
            this.m_proxy.SelectedIndexChanged += new System.EventHandler(this.Proxy_SelectedIndexChanged);
            // 
            // m_proxyLabel
            // 
            resources.ApplyResources(this.m_proxyLabel, "m_proxyLabel");
            this.m_proxyLabel.Name = "m_proxyLabel";
            // 
            // VpnProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tabControl);
            this.Name = "VpnProfileDialog";
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.m_tabControl.ResumeLayout(false);
            this.m_generalPage.ResumeLayout(false);
            this.m_generalPage.PerformLayout();
            this.m_listPanel.ResumeLayout(false);
            this.m_listPanel.PerformLayout();
            this.m_securityPage.ResumeLayout(false);
            this.m_vpnTypeControl.ResumeLayout(false);
            this.m_pptpPage.ResumeLayout(false);
            this.m_pptpPage.PerformLayout();
            this.m_pptpUserAuthenPanel.ResumeLayout(false);
            this.m_pptpUserAuthenPanel.PerformLayout();
            this.m_ipsecPage.ResumeLayout(false);
            this.m_ipsecPanel.ResumeLayout(false);
            this.m_ipsecAuthPanel.ResumeLayout(false);
            this.m_ipsecAuthPanel.PerformLayout();
            this.m_ipsecCertificatePanel.ResumeLayout(false);
            this.m_ipsecCertificatePanel.PerformLayout();
            this.m_ipsecSharedSecretPanel.ResumeLayout(false);
            this.m_ipsecSharedSecretPanel.PerformLayout();
            this.m_otherTab.ResumeLayout(false);
            this.m_otherTab.PerformLayout();
            this.m_vpnUserAuthenPanel.ResumeLayout(false);
            this.m_vpnUserAuthenPanel.PerformLayout();
            this.m_otherPanel.ResumeLayout(false);
            this.m_sonicWallPanel.ResumeLayout(false);
            this.m_sonicWallPanel.PerformLayout();
            this.m_anyConnectPanel.ResumeLayout(false);
            this.m_anyConnectPanel.PerformLayout();
            this.m_juniperPanel.ResumeLayout(false);
            this.m_juniperPanel.PerformLayout();
            this.m_proxyPage.ResumeLayout(false);
            this.m_proxyPage.PerformLayout();
            this.m_proxyPanel.ResumeLayout(false);
            this.m_proxyAutoPanel.ResumeLayout(false);
            this.m_proxyAutoPanel.PerformLayout();
            this.m_proxyManualPanel.ResumeLayout(false);
            this.m_proxyManualPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_proxyPort)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl m_tabControl;

        private System.Windows.Forms.TabPage m_generalPage;
        private System.Windows.Forms.TabPage m_proxyPage;

        private System.Windows.Forms.TextBox m_host;
        private System.Windows.Forms.TextBox m_name;
        private System.Windows.Forms.Label m_hostLabel;
        private System.Windows.Forms.Label m_nameLabel;

        private System.Windows.Forms.TextBox m_proxyPassword;
        private System.Windows.Forms.TextBox m_proxyUserName;
        private System.Windows.Forms.TextBox m_proxyHost;
        private System.Windows.Forms.ComboBox m_proxy;

        private System.Windows.Forms.Label m_proxyPortLabel;
        private System.Windows.Forms.Label m_proxyPasswordLabel;
        private System.Windows.Forms.Label m_proxyUserNameLabel;
        private System.Windows.Forms.Label m_proxyHostLabel;
        private System.Windows.Forms.Label m_proxyLabel;

        private System.Windows.Forms.TableLayoutPanel m_proxyPanel;
        private System.Windows.Forms.Panel m_proxyManualPanel;

        private System.Windows.Forms.Panel m_proxyAutoPanel;
        private System.Windows.Forms.Label m_proxyUrlLabel;
        private System.Windows.Forms.TextBox m_proxyUrl;

        // Security
        private System.Windows.Forms.TabPage m_securityPage;
        private PluginTabControl m_vpnTypeControl;

        // PPTP
        private System.Windows.Forms.TabPage m_pptpPage;
        private System.Windows.Forms.CheckBox m_sendAllTraffic;
        private System.Windows.Forms.ComboBox m_encrypt;
        private System.Windows.Forms.Label m_encryptLabel;
        private System.Windows.Forms.RadioButton m_authSecurId;
        private System.Windows.Forms.RadioButton m_authPassword;
        private System.Windows.Forms.Label m_authLabel;
        private System.Windows.Forms.Panel m_pptpUserAuthenPanel;

        // IPSec
        private System.Windows.Forms.TabPage m_ipsecPage;
        private System.Windows.Forms.TableLayoutPanel m_ipsecPanel;
        private System.Windows.Forms.Panel m_ipsecAuthPanel;
        private System.Windows.Forms.Label m_ipsecAuthLabel;
        private System.Windows.Forms.ComboBox m_ipsecAuth;
        private System.Windows.Forms.Panel m_ipsecSharedSecretPanel;
        private System.Windows.Forms.CheckBox m_ipsecPromptForPassword;
        private System.Windows.Forms.TextBox m_ipsecSharedSecret;
        private System.Windows.Forms.CheckBox m_ipsecHybridAuthentication;
        private System.Windows.Forms.Label m_ipsecSharedSecretLabel;
        private System.Windows.Forms.TextBox m_ipsecGroupName;
        private System.Windows.Forms.Label m_ipsecGroupNameLabel;
        private System.Windows.Forms.Panel m_ipsecCertificatePanel;
        private System.Windows.Forms.CheckBox m_ipsecPromptForPIN;

        // Others
        private System.Windows.Forms.TabPage m_otherTab;
        private System.Windows.Forms.ComboBox m_connectionType;
        private System.Windows.Forms.Label m_otherConnectionTypeLabel;
        private System.Windows.Forms.Label m_anyConnectGroupLabel;
        private System.Windows.Forms.TextBox m_anyConnectGroup;
        private System.Windows.Forms.TableLayoutPanel m_otherPanel;
        private System.Windows.Forms.Panel m_anyConnectPanel;
        private System.Windows.Forms.Label m_otherAuthenticationTypeLabel;
        private System.Windows.Forms.RadioButton m_otherAuthenticationCertificate;
        private System.Windows.Forms.RadioButton m_otherAuthenticationPassword;
        private System.Windows.Forms.Panel m_juniperPanel;
        private System.Windows.Forms.TextBox m_juniperRole;
        private System.Windows.Forms.TextBox m_juniperRealm;
        private System.Windows.Forms.Label m_juniperRoleLabel;
        private System.Windows.Forms.Label m_juniperRealmLabel;
        private System.Windows.Forms.Panel m_sonicWallPanel;
        private System.Windows.Forms.TextBox m_sonicWallLogin;
        private System.Windows.Forms.Label m_sonicWallLoginLabel;
        private System.Windows.Forms.Panel m_vpnUserAuthenPanel;

        //General
        private System.Windows.Forms.RadioButton m_appVpn;
        private System.Windows.Forms.RadioButton m_deviceVpn;
        private System.Windows.Forms.TextBox m_vpnUUID;
        private System.Windows.Forms.Label m_vpnTypeLabel;
        private System.Windows.Forms.ComboBox m_vpnType;
        private System.Windows.Forms.TextBox m_vpnTypeText;
        private System.Windows.Forms.CheckBox m_autoConnect;
        private System.Windows.Forms.Panel m_listPanel;
        private System.Windows.Forms.ListView m_list;
        private System.Windows.Forms.ColumnHeader m_domain;
        private System.Windows.Forms.Button m_add;
        private System.Windows.Forms.Button m_remove;
        private System.Windows.Forms.Button m_edit;
        private System.Windows.Forms.Label m_valueLabel;
        private System.Windows.Forms.TextBox m_safariDomains;
        private EnhancedNumericUpDown m_proxyPort;
    }
}
