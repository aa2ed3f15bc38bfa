namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    partial class AdvancedSettings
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_tpIpSettings = new System.Windows.Forms.TabPage();
            this.m_gbGateway = new System.Windows.Forms.GroupBox();
            this.m_btGatewayAdd = new System.Windows.Forms.Button();
            this.m_btGatewayEdit = new System.Windows.Forms.Button();
            this.m_btGatewayRemove = new System.Windows.Forms.Button();
            this.m_lvGateways = new System.Windows.Forms.ListView();
            this.m_gbAddress = new System.Windows.Forms.GroupBox();
            this.m_btIpAdd = new System.Windows.Forms.Button();
            this.m_bindingIp = new System.Windows.Forms.BindingSource(this.components);
            this.m_btIpEdit = new System.Windows.Forms.Button();
            this.m_btIpRemove = new System.Windows.Forms.Button();
            this.m_lvIpAddress = new System.Windows.Forms.ListView();
            this.m_tpDns = new System.Windows.Forms.TabPage();
            this.m_lvDns = new System.Windows.Forms.ListView();
            this.m_btDnsAdd = new System.Windows.Forms.Button();
            this.m_btDnsEdit = new System.Windows.Forms.Button();
            this.m_btDnsRemove = new System.Windows.Forms.Button();
            this.m_btDown = new System.Windows.Forms.Button();
            this.m_btUp = new System.Windows.Forms.Button();
            this.m_lbDns = new System.Windows.Forms.Label();
            this.m_btCancel = new System.Windows.Forms.Button();
            this.m_btOK = new System.Windows.Forms.Button();
            this.m_bindingGateway = new System.Windows.Forms.BindingSource(this.components);
            this.m_bingdingDns = new System.Windows.Forms.BindingSource(this.components);
            this.m_tabControl.SuspendLayout();
            this.m_tpIpSettings.SuspendLayout();
            this.m_gbGateway.SuspendLayout();
            this.m_gbAddress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingIp)).BeginInit();
            this.m_tpDns.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingGateway)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_bingdingDns)).BeginInit();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            this.m_tabControl.Controls.Add(this.m_tpIpSettings);
            this.m_tabControl.Controls.Add(this.m_tpDns);
            this.m_tabControl.Location = new System.Drawing.Point(12, 12);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(372, 405);
            this.m_tabControl.TabIndex = 0;
            this.m_tabControl.Deselecting += new System.Windows.Forms.TabControlCancelEventHandler(this.m_tabControl_Deselecting);
            // 
            // m_tpIpSettings
            // 
            this.m_tpIpSettings.Controls.Add(this.m_gbGateway);
            this.m_tpIpSettings.Controls.Add(this.m_gbAddress);
            this.m_tpIpSettings.Location = new System.Drawing.Point(4, 22);
            this.m_tpIpSettings.Name = "m_tpIpSettings";
            this.m_tpIpSettings.Padding = new System.Windows.Forms.Padding(3);
            this.m_tpIpSettings.Size = new System.Drawing.Size(364, 379);
            this.m_tpIpSettings.TabIndex = 0;
            this.m_tpIpSettings.Text = "IP Settings";
            this.m_tpIpSettings.UseVisualStyleBackColor = true;
            // 
            // m_gbGateway
            // 
            this.m_gbGateway.Controls.Add(this.m_btGatewayAdd);
            this.m_gbGateway.Controls.Add(this.m_btGatewayEdit);
            this.m_gbGateway.Controls.Add(this.m_btGatewayRemove);
            this.m_gbGateway.Controls.Add(this.m_lvGateways);
            this.m_gbGateway.Location = new System.Drawing.Point(7, 166);
            this.m_gbGateway.Name = "m_gbGateway";
            this.m_gbGateway.Size = new System.Drawing.Size(351, 153);
            this.m_gbGateway.TabIndex = 5;
            this.m_gbGateway.TabStop = false;
            this.m_gbGateway.Text = "De&fault gateways:";
            // 
            // m_btGatewayAdd
            // 
            this.m_btGatewayAdd.Location = new System.Drawing.Point(108, 124);
            this.m_btGatewayAdd.Name = "m_btGatewayAdd";
            this.m_btGatewayAdd.Size = new System.Drawing.Size(75, 23);
            this.m_btGatewayAdd.TabIndex = 7;
            this.m_btGatewayAdd.Text = "A&dd...";
            this.m_btGatewayAdd.UseVisualStyleBackColor = true;
            this.m_btGatewayAdd.Click += new System.EventHandler(this.m_btGatewayAdd_Click);
            // 
            // m_btGatewayEdit
            // 
            this.m_btGatewayEdit.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingGateway, "GatewayEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btGatewayEdit.Location = new System.Drawing.Point(189, 124);
            this.m_btGatewayEdit.Name = "m_btGatewayEdit";
            this.m_btGatewayEdit.Size = new System.Drawing.Size(75, 23);
            this.m_btGatewayEdit.TabIndex = 8;
            this.m_btGatewayEdit.Text = "Edi&t...";
            this.m_btGatewayEdit.UseVisualStyleBackColor = true;
            this.m_btGatewayEdit.Click += new System.EventHandler(this.m_btGatewayEdit_Click);
            // 
            // m_btGatewayRemove
            // 
            this.m_btGatewayRemove.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingGateway, "GatewayEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btGatewayRemove.Location = new System.Drawing.Point(270, 124);
            this.m_btGatewayRemove.Name = "m_btGatewayRemove";
            this.m_btGatewayRemove.Size = new System.Drawing.Size(75, 23);
            this.m_btGatewayRemove.TabIndex = 9;
            this.m_btGatewayRemove.Text = "Re&move";
            this.m_btGatewayRemove.UseVisualStyleBackColor = true;
            this.m_btGatewayRemove.Click += new System.EventHandler(this.m_btGatewayRemove_Click);
            // 
            // m_lvGateways
            // 
            this.m_lvGateways.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_lvGateways.Location = new System.Drawing.Point(7, 20);
            this.m_lvGateways.MultiSelect = false;
            this.m_lvGateways.Name = "m_lvGateways";
            this.m_lvGateways.Size = new System.Drawing.Size(338, 98);
            this.m_lvGateways.TabIndex = 6;
            this.m_lvGateways.UseCompatibleStateImageBehavior = false;
            this.m_lvGateways.View = System.Windows.Forms.View.Details;
            // 
            // m_gbAddress
            // 
            this.m_gbAddress.Controls.Add(this.m_btIpAdd);
            this.m_gbAddress.Controls.Add(this.m_btIpEdit);
            this.m_gbAddress.Controls.Add(this.m_btIpRemove);
            this.m_gbAddress.Controls.Add(this.m_lvIpAddress);
            this.m_gbAddress.Location = new System.Drawing.Point(7, 7);
            this.m_gbAddress.Name = "m_gbAddress";
            this.m_gbAddress.Size = new System.Drawing.Size(351, 153);
            this.m_gbAddress.TabIndex = 0;
            this.m_gbAddress.TabStop = false;
            this.m_gbAddress.Text = "IP add&resses";
            // 
            // m_btIpAdd
            // 
            this.m_btIpAdd.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingIp, "IpEnableAddButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btIpAdd.Location = new System.Drawing.Point(108, 124);
            this.m_btIpAdd.Name = "m_btIpAdd";
            this.m_btIpAdd.Size = new System.Drawing.Size(75, 23);
            this.m_btIpAdd.TabIndex = 2;
            this.m_btIpAdd.Text = "&Add...";
            this.m_btIpAdd.UseVisualStyleBackColor = true;
            this.m_btIpAdd.Click += new System.EventHandler(this.m_btIpAdd_Click);
            // 
            // m_btIpEdit
            // 
            this.m_btIpEdit.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingIp, "IpEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btIpEdit.Location = new System.Drawing.Point(189, 124);
            this.m_btIpEdit.Name = "m_btIpEdit";
            this.m_btIpEdit.Size = new System.Drawing.Size(75, 23);
            this.m_btIpEdit.TabIndex = 3;
            this.m_btIpEdit.Text = "&Edit...";
            this.m_btIpEdit.UseVisualStyleBackColor = true;
            this.m_btIpEdit.Click += new System.EventHandler(this.m_btIpEdit_Click);
            // 
            // m_btIpRemove
            // 
            this.m_btIpRemove.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingIp, "IpEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btIpRemove.Location = new System.Drawing.Point(270, 124);
            this.m_btIpRemove.Name = "m_btIpRemove";
            this.m_btIpRemove.Size = new System.Drawing.Size(75, 23);
            this.m_btIpRemove.TabIndex = 4;
            this.m_btIpRemove.Text = "Remo&ve";
            this.m_btIpRemove.UseVisualStyleBackColor = true;
            this.m_btIpRemove.Click += new System.EventHandler(this.m_btIpRemove_Click);
            // 
            // m_lvIpAddress
            // 
            this.m_lvIpAddress.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_lvIpAddress.Location = new System.Drawing.Point(7, 20);
            this.m_lvIpAddress.MultiSelect = false;
            this.m_lvIpAddress.Name = "m_lvIpAddress";
            this.m_lvIpAddress.Size = new System.Drawing.Size(338, 98);
            this.m_lvIpAddress.TabIndex = 1;
            this.m_lvIpAddress.UseCompatibleStateImageBehavior = false;
            this.m_lvIpAddress.View = System.Windows.Forms.View.Details;
            // 
            // m_tpDns
            // 
            this.m_tpDns.Controls.Add(this.m_lvDns);
            this.m_tpDns.Controls.Add(this.m_btDnsAdd);
            this.m_tpDns.Controls.Add(this.m_btDnsEdit);
            this.m_tpDns.Controls.Add(this.m_btDnsRemove);
            this.m_tpDns.Controls.Add(this.m_btDown);
            this.m_tpDns.Controls.Add(this.m_btUp);
            this.m_tpDns.Controls.Add(this.m_lbDns);
            this.m_tpDns.Location = new System.Drawing.Point(4, 22);
            this.m_tpDns.Name = "m_tpDns";
            this.m_tpDns.Padding = new System.Windows.Forms.Padding(3);
            this.m_tpDns.Size = new System.Drawing.Size(364, 379);
            this.m_tpDns.TabIndex = 1;
            this.m_tpDns.Text = "DNS";
            this.m_tpDns.UseVisualStyleBackColor = true;
            // 
            // m_lvDns
            // 
            this.m_lvDns.FullRowSelect = true;
            this.m_lvDns.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.m_lvDns.HideSelection = false;
            this.m_lvDns.Location = new System.Drawing.Point(15, 33);
            this.m_lvDns.MultiSelect = false;
            this.m_lvDns.Name = "m_lvDns";
            this.m_lvDns.Size = new System.Drawing.Size(287, 94);
            this.m_lvDns.TabIndex = 1;
            this.m_lvDns.UseCompatibleStateImageBehavior = false;
            this.m_lvDns.View = System.Windows.Forms.View.Details;
            // 
            // m_btDnsAdd
            // 
            this.m_btDnsAdd.Location = new System.Drawing.Point(65, 133);
            this.m_btDnsAdd.Name = "m_btDnsAdd";
            this.m_btDnsAdd.Size = new System.Drawing.Size(75, 23);
            this.m_btDnsAdd.TabIndex = 2;
            this.m_btDnsAdd.Text = "&Add...";
            this.m_btDnsAdd.UseVisualStyleBackColor = true;
            this.m_btDnsAdd.Click += new System.EventHandler(this.m_btDnsAdd_Click);
            // 
            // m_btDnsEdit
            // 
            this.m_btDnsEdit.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bingdingDns, "DnsEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btDnsEdit.Location = new System.Drawing.Point(146, 133);
            this.m_btDnsEdit.Name = "m_btDnsEdit";
            this.m_btDnsEdit.Size = new System.Drawing.Size(75, 23);
            this.m_btDnsEdit.TabIndex = 3;
            this.m_btDnsEdit.Text = "Edi&t...";
            this.m_btDnsEdit.UseVisualStyleBackColor = true;
            this.m_btDnsEdit.Click += new System.EventHandler(this.m_btDnsEdit_Click);
            // 
            // m_btDnsRemove
            // 
            this.m_btDnsRemove.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bingdingDns, "DnsEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btDnsRemove.Location = new System.Drawing.Point(227, 133);
            this.m_btDnsRemove.Name = "m_btDnsRemove";
            this.m_btDnsRemove.Size = new System.Drawing.Size(75, 23);
            this.m_btDnsRemove.TabIndex = 4;
            this.m_btDnsRemove.Text = "Re&move";
            this.m_btDnsRemove.UseVisualStyleBackColor = true;
            this.m_btDnsRemove.Click += new System.EventHandler(this.m_btDnsRemove_Click);
            // 
            // m_btDown
            // 
            this.m_btDown.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bingdingDns, "DnsEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btDown.Location = new System.Drawing.Point(308, 90);
            this.m_btDown.Name = "m_btDown";
            this.m_btDown.Size = new System.Drawing.Size(50, 23);
            this.m_btDown.TabIndex = 6;
            this.m_btDown.Text = "&Down";
            this.m_btDown.UseVisualStyleBackColor = true;
            this.m_btDown.Click += new System.EventHandler(this.m_btDown_Click);
            // 
            // m_btUp
            // 
            this.m_btUp.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bingdingDns, "DnsEnableButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_btUp.Location = new System.Drawing.Point(308, 50);
            this.m_btUp.Name = "m_btUp";
            this.m_btUp.Size = new System.Drawing.Size(50, 23);
            this.m_btUp.TabIndex = 5;
            this.m_btUp.Text = "&Up";
            this.m_btUp.UseVisualStyleBackColor = true;
            this.m_btUp.Click += new System.EventHandler(this.m_btUp_Click);
            // 
            // m_lbDns
            // 
            this.m_lbDns.Location = new System.Drawing.Point(12, 12);
            this.m_lbDns.Name = "m_lbDns";
            this.m_lbDns.Size = new System.Drawing.Size(346, 17);
            this.m_lbDns.TabIndex = 0;
            this.m_lbDns.Text = "D&NS server addresses, in order of use:";
            // 
            // m_btCancel
            // 
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Location = new System.Drawing.Point(309, 423);
            this.m_btCancel.Name = "m_btCancel";
            this.m_btCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btCancel.TabIndex = 11;
            this.m_btCancel.Text = "Cancel";
            this.m_btCancel.UseVisualStyleBackColor = true;
            this.m_btCancel.Click += new System.EventHandler(this.m_btCancel_Click);
            // 
            // m_btOK
            // 
            this.m_btOK.Location = new System.Drawing.Point(228, 423);
            this.m_btOK.Name = "m_btOK";
            this.m_btOK.Size = new System.Drawing.Size(75, 23);
            this.m_btOK.TabIndex = 10;
            this.m_btOK.Text = "OK";
            this.m_btOK.UseVisualStyleBackColor = true;
            this.m_btOK.Click += new System.EventHandler(this.m_btOK_Click);
            // 
            // AdvancedSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.ClientSize = new System.Drawing.Size(396, 458);
            this.Controls.Add(this.m_btOK);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedSettings";
            this.ShowIcon = false;
            this.Text = "Advanced TCP/IP Settings";
            this.Load += new System.EventHandler(this.Main_Load);
            this.m_tabControl.ResumeLayout(false);
            this.m_tpIpSettings.ResumeLayout(false);
            this.m_gbGateway.ResumeLayout(false);
            this.m_gbAddress.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingIp)).EndInit();
            this.m_tpDns.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingGateway)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_bingdingDns)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_tpIpSettings;
        private System.Windows.Forms.TabPage m_tpDns;
        private System.Windows.Forms.Button m_btCancel;
        private System.Windows.Forms.Button m_btOK;
        private System.Windows.Forms.GroupBox m_gbAddress;
        private System.Windows.Forms.Button m_btIpAdd;
        private System.Windows.Forms.Button m_btIpEdit;
        private System.Windows.Forms.Button m_btIpRemove;
        private System.Windows.Forms.ListView m_lvIpAddress;
        private System.Windows.Forms.GroupBox m_gbGateway;
        private System.Windows.Forms.Button m_btGatewayAdd;
        private System.Windows.Forms.Button m_btGatewayEdit;
        private System.Windows.Forms.Button m_btGatewayRemove;
        private System.Windows.Forms.ListView m_lvGateways;
        private System.Windows.Forms.Label m_lbDns;
        private System.Windows.Forms.Button m_btUp;
        private System.Windows.Forms.Button m_btDown;
        private System.Windows.Forms.Button m_btDnsAdd;
        private System.Windows.Forms.Button m_btDnsEdit;
        private System.Windows.Forms.Button m_btDnsRemove;
        private System.Windows.Forms.BindingSource m_bindingIp;
        private System.Windows.Forms.BindingSource m_bindingGateway;
        private System.Windows.Forms.BindingSource m_bingdingDns;
        private System.Windows.Forms.ListView m_lvDns;
    }
}
