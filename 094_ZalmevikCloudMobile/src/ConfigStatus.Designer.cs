namespace Zalmevik.Cloud.Mobile
{
    internal partial class ConfigStatus
    {
        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigStatus));
            this.m_statusLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_serverNameLabel = new System.Windows.Forms.Label();
            this.m_serverName = new System.Windows.Forms.TextBox();
            this.m_customerIdLabel = new System.Windows.Forms.Label();
            this.m_customerId = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_clientToCloudStatusLabel = new System.Windows.Forms.Label();
            this.m_clientToCloudStatus = new System.Windows.Forms.Label();
            this.m_proxyToCloudStatusLabel = new System.Windows.Forms.Label();
            this.m_proxyToCloudStatus = new System.Windows.Forms.Label();
            this.m_proxyExceptionDetailButton = new System.Windows.Forms.Button();
            this.m_updateDisplay = new Zalmevik.Cloud.Mobile.ProxyClient.AutoUpdateDisplay();
            this.m_serviceStatusFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_proxyStatusLabel = new System.Windows.Forms.Label();
            this.m_proxyMayNotBeFoundWarning = new System.Windows.Forms.PictureBox();
            this.m_proxyMayNotBeFoundWarningToolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.m_statusLayout.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.m_serviceStatusFlowLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_proxyMayNotBeFoundWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // m_statusLayout
            // 
            resources.ApplyResources(this.m_statusLayout, "m_statusLayout");
            this.m_statusLayout.Controls.Add(this.m_serverNameLabel, 0, 0);
            this.m_statusLayout.Controls.Add(this.m_serverName, 1, 0);
            this.m_statusLayout.Controls.Add(this.m_customerIdLabel, 0, 1);
            this.m_statusLayout.Controls.Add(this.m_customerId, 1, 1);
            this.m_statusLayout.Controls.Add(this.groupBox1, 0, 5);
            this.m_statusLayout.Controls.Add(this.m_updateDisplay, 0, 6);
            this.m_statusLayout.Controls.Add(this.m_serviceStatusFlowLayoutPanel, 2, 1);
            this.m_statusLayout.Name = "m_statusLayout";
            // 
            // m_serverNameLabel
            // 
            resources.ApplyResources(this.m_serverNameLabel, "m_serverNameLabel");
            this.m_serverNameLabel.Name = "m_serverNameLabel";
            // 
            // m_serverName
            // 
            resources.ApplyResources(this.m_serverName, "m_serverName");
            this.m_serverName.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ServerName", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_serverName.Name = "m_serverName";
            this.m_serverName.ReadOnly = true;
            // 
            // m_customerIdLabel
            // 
            resources.ApplyResources(this.m_customerIdLabel, "m_customerIdLabel");
            this.m_customerIdLabel.Name = "m_customerIdLabel";
            // 
            // m_customerId
            // 
            resources.ApplyResources(this.m_customerId, "m_customerId");
            this.m_customerId.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ProxyId", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_customerId.Name = "m_customerId";
            this.m_customerId.ReadOnly = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.m_statusLayout.SetColumnSpan(this.groupBox1, 2);
            this.groupBox1.Controls.Add(this.tableLayoutPanel1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_clientToCloudStatusLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_clientToCloudStatus, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_proxyToCloudStatusLabel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_proxyToCloudStatus, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_proxyExceptionDetailButton, 1, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_clientToCloudStatusLabel
            // 
            resources.ApplyResources(this.m_clientToCloudStatusLabel, "m_clientToCloudStatusLabel");
            this.m_clientToCloudStatusLabel.Name = "m_clientToCloudStatusLabel";
            // 
            // m_clientToCloudStatus
            // 
            resources.ApplyResources(this.m_clientToCloudStatus, "m_clientToCloudStatus");
            this.m_clientToCloudStatus.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "LastConnectionTime", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_clientToCloudStatus.Name = "m_clientToCloudStatus";
            // 
            // m_proxyToCloudStatusLabel
            // 
            resources.ApplyResources(this.m_proxyToCloudStatusLabel, "m_proxyToCloudStatusLabel");
            this.m_proxyToCloudStatusLabel.Name = "m_proxyToCloudStatusLabel";
            // 
            // m_proxyToCloudStatus
            // 
            resources.ApplyResources(this.m_proxyToCloudStatus, "m_proxyToCloudStatus");
            this.m_proxyToCloudStatus.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "LastConnectionResult", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_proxyToCloudStatus.Name = "m_proxyToCloudStatus";
            // 
            // m_proxyExceptionDetailButton
            // 
            resources.ApplyResources(this.m_proxyExceptionDetailButton, "m_proxyExceptionDetailButton");
            this.m_proxyExceptionDetailButton.Name = "m_proxyExceptionDetailButton";
            this.m_proxyExceptionDetailButton.UseVisualStyleBackColor = true;
            this.m_proxyExceptionDetailButton.Click += new System.EventHandler(this.m_proxyExceptionDetailButton_Click);
            // 
            // m_updateDisplay
            // 
            resources.ApplyResources(this.m_updateDisplay, "m_updateDisplay");
            this.m_statusLayout.SetColumnSpan(this.m_updateDisplay, 2);
            this.m_updateDisplay.Name = "m_updateDisplay";
            // 
            // m_serviceStatusFlowLayoutPanel
            // 
            resources.ApplyResources(this.m_serviceStatusFlowLayoutPanel, "m_serviceStatusFlowLayoutPanel");
            this.m_statusLayout.SetColumnSpan(this.m_serviceStatusFlowLayoutPanel, 2);
            this.m_serviceStatusFlowLayoutPanel.Controls.Add(this.m_proxyStatusLabel);
            this.m_serviceStatusFlowLayoutPanel.Controls.Add(this.m_proxyMayNotBeFoundWarning);
            this.m_serviceStatusFlowLayoutPanel.Name = "m_serviceStatusFlowLayoutPanel";
            // 
            // m_proxyStatusLabel
            // 
            resources.ApplyResources(this.m_proxyStatusLabel, "m_proxyStatusLabel");
            this.m_proxyStatusLabel.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "ProxyStatusMessage", true, System.Windows.Forms.DataSourceUpdateMode.Never));
            this.m_proxyStatusLabel.Name = "m_proxyStatusLabel";
            // 
            // m_proxyMayNotBeFoundWarning
            // 
            resources.ApplyResources(this.m_proxyMayNotBeFoundWarning, "m_proxyMayNotBeFoundWarning");
            this.m_proxyMayNotBeFoundWarning.Name = "m_proxyMayNotBeFoundWarning";
            this.m_proxyMayNotBeFoundWarning.TabStop = false;
            this.m_proxyMayNotBeFoundWarningToolTip.SetToolTip(this.m_proxyMayNotBeFoundWarning, resources.GetString("m_proxyMayNotBeFoundWarning.ToolTip"));
            // 
            // ConfigStatus
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_statusLayout);
            this.DataBindings.Add(new System.Windows.Forms.Binding("IsVisible", this.m_bindingSource, "IsVisible", true));
            this.Name = "ConfigStatus";
            this.Title = "Status";
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.m_statusLayout.ResumeLayout(false);
            this.m_statusLayout.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.m_serviceStatusFlowLayoutPanel.ResumeLayout(false);
            this.m_serviceStatusFlowLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_proxyMayNotBeFoundWarning)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_statusLayout;
        private System.Windows.Forms.Label m_serverNameLabel;
        private System.Windows.Forms.Label m_customerIdLabel;
        private System.Windows.Forms.TextBox m_serverName;
        private System.Windows.Forms.TextBox m_customerId;
        private System.Windows.Forms.Label m_clientToCloudStatus;
        private System.Windows.Forms.Label m_clientToCloudStatusLabel;
        private System.Windows.Forms.Label m_proxyToCloudStatusLabel;
        private System.Windows.Forms.Label m_proxyToCloudStatus;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private ProxyClient.AutoUpdateDisplay m_updateDisplay;
        private System.Windows.Forms.Button m_proxyExceptionDetailButton;
        private System.Windows.Forms.FlowLayoutPanel m_serviceStatusFlowLayoutPanel;
        private System.Windows.Forms.Label m_proxyStatusLabel;
        private System.Windows.Forms.PictureBox m_proxyMayNotBeFoundWarning;
        private System.Windows.Forms.ToolTip m_proxyMayNotBeFoundWarningToolTip;
    }
}
