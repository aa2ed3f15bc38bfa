using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile
{
    partial class ConfigProxy
    {
        private IContainer components;
        private TableLayoutPanel m_regLayout;
        private Label m_serviceStatusLabel;
        private Button m_startServiceButton;
        private Button m_stopServiceButton;
        private Label m_registeredLabel;
        private Button m_registerButton;
        private TextBox m_updateInterval;
        private Label m_updateIntervalMinutesLabel;
        private TableLayoutPanel m_servicePanel;
        private FlowLayoutPanel m_updateIntervalPanel;
        private CheckBox m_autoUpdateOption;
        private Label m_updateIntervalLabel;
        private Label m_updateIntervalDesc;
        private TableLayoutPanel m_webProxyPanel;
        private Label m_addressLabel;
        private TextBox m_address;
        private Label m_portLabel;
        private NumericUpDown m_port;
        private CheckBox m_webProxyOption;
        private Button m_viewLogButton;
        private Label m_checkUserIntervalDesc;
        private FlowLayoutPanel m_checkUserIntervalPanel;
        private TextBox m_checkUserInterval;
        private Label m_checkUserIntervalMinutesLabel;
        private Label m_checkUserIntervalLabel;
        private CheckBox m_allowLogPollsToCloud;
        private Button m_credentials;
        private Button m_schedule;
        private CheckBox m_cbEnableStrongEncryption;
        private ToolTip ToolTip;

        /// <summary>
        /// Disposes resources used by the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(ConfigProxy));
            m_regLayout = new TableLayoutPanel();
            m_cbEnableStrongEncryption = new CheckBox();
            m_registeredLabel = new Label();
            m_registerButton = new Button();
            m_servicePanel = new TableLayoutPanel();
            m_serviceStatusLabel = new Label();
            m_startServiceButton = new Button();
            m_stopServiceButton = new Button();
            m_viewLogButton = new Button();
            m_updateIntervalLabel = new Label();
            m_updateIntervalDesc = new Label();
            m_updateIntervalPanel = new FlowLayoutPanel();
            m_updateInterval = new TextBox();
            m_updateIntervalMinutesLabel = new Label();
            m_autoUpdateOption = new CheckBox();
            m_webProxyOption = new CheckBox();
            m_webProxyPanel = new TableLayoutPanel();
            m_addressLabel = new Label();
            m_address = new TextBox();
            m_portLabel = new Label();
            m_port = new NumericUpDown();
            m_credentials = new Button();
            m_checkUserIntervalDesc = new Label();
            m_checkUserIntervalPanel = new FlowLayoutPanel();
            m_checkUserInterval = new TextBox();
            m_checkUserIntervalMinutesLabel = new Label();
            m_checkUserIntervalLabel = new Label();
            m_allowLogPollsToCloud = new CheckBox();
            m_schedule = new Button();
            ToolTip = new ToolTip(components);
            ((ISupportInitialize)m_bindingSource).BeginInit();
            m_regLayout.SuspendLayout();
            m_servicePanel.SuspendLayout();
            m_updateIntervalPanel.SuspendLayout();
            m_webProxyPanel.SuspendLayout();
            ((ISupportInitialize)m_port).BeginInit();
            m_checkUserIntervalPanel.SuspendLayout();
            SuspendLayout();
            //
            // m_regLayout
            //
            resources.ApplyResources(m_regLayout, "m_regLayout");
            m_regLayout.Controls.Add(m_cbEnableStrongEncryption, 0, 1);
            m_regLayout.Controls.Add(m_registeredLabel, 0, 0);
            m_regLayout.Controls.Add(m_registerButton, 1, 0);
            m_regLayout.Controls.Add(m_servicePanel, 0, 2);
            m_regLayout.Name = "m_regLayout";
            //
            // m_cbEnableStrongEncryption
            //
            resources.ApplyResources(m_cbEnableStrongEncryption, "m_cbEnableStrongEncryption");
            m_cbEnableStrongEncryption.Name = "m_cbEnableStrongEncryption";
            ToolTip.SetToolTip(m_cbEnableStrongEncryption, resources.GetString("m_cbEnableStrongEncryption.ToolTip"));
            m_cbEnableStrongEncryption.UseVisualStyleBackColor = true;
            m_cbEnableStrongEncryption.CheckedChanged += m_cbEnableStrongEncryption_CheckedChanged;
            //
            // m_registeredLabel
            //
            resources.ApplyResources(m_registeredLabel, "m_registeredLabel");
            m_registeredLabel.DataBindings.Add(new Binding("Text", m_bindingSource, "RegistrationMessage", true, DataSourceUpdateMode.Never));
            m_registeredLabel.Name = "m_registeredLabel";
            //
            // m_registerButton
            //
            resources.ApplyResources(m_registerButton, "m_registerButton");
            m_registerButton.Name = "m_registerButton";
            m_registerButton.UseVisualStyleBackColor = true;
            m_registerButton.Click += RegisterButtonClick;
            //
            // m_servicePanel
            //
            resources.ApplyResources(m_servicePanel, "m_servicePanel");
            m_regLayout.SetColumnSpan(m_servicePanel, 2);
            m_servicePanel.Controls.Add(m_serviceStatusLabel, 0, 0);
            m_servicePanel.Controls.Add(m_startServiceButton, 1, 0);
            m_servicePanel.Controls.Add(m_stopServiceButton, 2, 0);
            m_servicePanel.Controls.Add(m_viewLogButton, 2, 1);
            m_servicePanel.Controls.Add(m_updateIntervalLabel, 0, 2);
            m_servicePanel.Controls.Add(m_updateIntervalDesc, 0, 3);
            m_servicePanel.Controls.Add(m_updateIntervalPanel, 0, 4);
            m_servicePanel.Controls.Add(m_autoUpdateOption, 0, 8);
            m_servicePanel.Controls.Add(m_webProxyOption, 0, 9);
            m_servicePanel.Controls.Add(m_webProxyPanel, 0, 10);
            m_servicePanel.Controls.Add(m_checkUserIntervalDesc, 0, 6);
            m_servicePanel.Controls.Add(m_checkUserIntervalPanel, 0, 7);
            m_servicePanel.Controls.Add(m_checkUserIntervalLabel, 0, 5);
            m_servicePanel.Controls.Add(m_allowLogPollsToCloud, 0, 1);
            m_servicePanel.Controls.Add(m_schedule, 2, 8);
            m_servicePanel.DataBindings.Add(new Binding("Visible", m_bindingSource, "IsInstalled", true, DataSourceUpdateMode.OnPropertyChanged));
            m_servicePanel.Name = "m_servicePanel";
            //
            // m_serviceStatusLabel
            //
            resources.ApplyResources(m_serviceStatusLabel, "m_serviceStatusLabel");
            m_serviceStatusLabel.DataBindings.Add(new Binding("Text", m_bindingSource, "StatusMessage", true, DataSourceUpdateMode.OnPropertyChanged));
            m_serviceStatusLabel.Name = "m_serviceStatusLabel";
            //
            // m_startServiceButton
            //
            m_startServiceButton.DataBindings.Add(new Binding("Enabled", m_bindingSource, "CanStartService", true, DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(m_startServiceButton, "m_startServiceButton");
            m_startServiceButton.Name = "m_startServiceButton";
            m_startServiceButton.UseVisualStyleBackColor = true;
            m_startServiceButton.Click += StartServiceButtonClick;
            //
            // m_stopServiceButton
            //
            m_stopServiceButton.DataBindings.Add(new Binding("Enabled", m_bindingSource, "CanStopService", true, DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(m_stopServiceButton, "m_stopServiceButton");
            m_stopServiceButton.Name = "m_stopServiceButton";
            m_stopServiceButton.UseVisualStyleBackColor = true;
            m_stopServiceButton.Click += StopServiceButtonClick;
            //
            // m_viewLogButton
            //
            resources.ApplyResources(m_viewLogButton, "m_viewLogButton");
            m_viewLogButton.Name = "m_viewLogButton";
            m_viewLogButton.UseVisualStyleBackColor = true;
            m_viewLogButton.Click += ViewLogButtonClick;
            //
            // m_updateIntervalLabel
            //
            resources.ApplyResources(m_updateIntervalLabel, "m_updateIntervalLabel");
            m_updateIntervalLabel.Name = "m_updateIntervalLabel";
            //
            // m_updateIntervalDesc
            //
            resources.ApplyResources(m_updateIntervalDesc, "m_updateIntervalDesc");
            m_servicePanel.SetColumnSpan(m_updateIntervalDesc, 3);
            m_updateIntervalDesc.Name = "m_updateIntervalDesc";
            //
            // m_updateIntervalPanel
            //
            resources.ApplyResources(m_updateIntervalPanel, "m_updateIntervalPanel");
            m_servicePanel.SetColumnSpan(m_updateIntervalPanel, 3);
            m_updateIntervalPanel.Controls.Add(m_updateInterval);
            m_updateIntervalPanel.Controls.Add(m_updateIntervalMinutesLabel);
            m_updateIntervalPanel.Name = "m_updateIntervalPanel";
            //
            // m_updateInterval
            //
            resources.ApplyResources(m_updateInterval, "m_updateInterval");
            m_updateInterval.DataBindings.Add(new Binding("Text", m_bindingSource, "SettingsUpdateInterval", true, DataSourceUpdateMode.OnPropertyChanged));
            m_updateInterval.Name = "m_updateInterval";
            m_updateInterval.KeyPress += NumericalFieldKeyPress;
            m_updateInterval.Leave += NumericalFieldLeave;
            //
            // m_updateIntervalMinutesLabel
            //
            resources.ApplyResources(m_updateIntervalMinutesLabel, "m_updateIntervalMinutesLabel");
            m_updateIntervalMinutesLabel.Name = "m_updateIntervalMinutesLabel";
            //
            // m_autoUpdateOption
            //
            resources.ApplyResources(m_autoUpdateOption, "m_autoUpdateOption");
            m_servicePanel.SetColumnSpan(m_autoUpdateOption, 2);
            m_autoUpdateOption.DataBindings.Add(new Binding("Checked", m_bindingSource, "IsAutoUpdateEnabled", true, DataSourceUpdateMode.OnPropertyChanged));
            m_autoUpdateOption.Name = "m_autoUpdateOption";
            m_autoUpdateOption.UseVisualStyleBackColor = true;
            //
            // m_webProxyOption
            //
            resources.ApplyResources(m_webProxyOption, "m_webProxyOption");
            m_servicePanel.SetColumnSpan(m_webProxyOption, 3);
            m_webProxyOption.DataBindings.Add(new Binding("Checked", m_bindingSource, "UseManualWebProxy", true, DataSourceUpdateMode.OnPropertyChanged));
            m_webProxyOption.Name = "m_webProxyOption";
            m_webProxyOption.UseVisualStyleBackColor = true;
            //
            // m_webProxyPanel
            //
            resources.ApplyResources(m_webProxyPanel, "m_webProxyPanel");
            m_servicePanel.SetColumnSpan(m_webProxyPanel, 3);
            m_webProxyPanel.Controls.Add(m_addressLabel, 0, 0);
            m_webProxyPanel.Controls.Add(m_address, 1, 0);
            m_webProxyPanel.Controls.Add(m_portLabel, 2, 0);
            m_webProxyPanel.Controls.Add(m_port, 3, 0);
            m_webProxyPanel.Controls.Add(m_credentials, 0, 1);
            m_webProxyPanel.DataBindings.Add(new Binding("Enabled", m_bindingSource, "UseManualWebProxy", true, DataSourceUpdateMode.Never));
            m_webProxyPanel.Name = "m_webProxyPanel";
            //
            // m_addressLabel
            //
            resources.ApplyResources(m_addressLabel, "m_addressLabel");
            m_addressLabel.Name = "m_addressLabel";
            //
            // m_address
            //
            resources.ApplyResources(m_address, "m_address");
            m_address.DataBindings.Add(new Binding("Text", m_bindingSource, "WebProxyAddress", true, DataSourceUpdateMode.OnPropertyChanged));
            m_address.Name = "m_address";
            //
            // m_portLabel
            //
            resources.ApplyResources(m_portLabel, "m_portLabel");
            m_portLabel.Name = "m_portLabel";
            //
            // m_port
            //
            m_port.DataBindings.Add(new Binding("Text", m_bindingSource, "WebProxyPort", true, DataSourceUpdateMode.OnPropertyChanged));
            resources.ApplyResources(m_port, "m_port");
            m_port.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            m_port.Name = "m_port";
            m_port.KeyPress += EscapeKeyPress;
            m_port.Leave += CheckPortLeave;
            //
            // m_credentials
            //
            resources.ApplyResources(m_credentials, "m_credentials");
            m_credentials.Name = "m_credentials";
            m_credentials.UseVisualStyleBackColor = true;
            m_credentials.Click += m_credentials_Click;
            //
            // m_checkUserIntervalDesc
            //
            resources.ApplyResources(m_checkUserIntervalDesc, "m_checkUserIntervalDesc");
            m_servicePanel.SetColumnSpan(m_checkUserIntervalDesc, 3);
            m_checkUserIntervalDesc.Name = "m_checkUserIntervalDesc";
            //
            // m_checkUserIntervalPanel
            //
            resources.ApplyResources(m_checkUserIntervalPanel, "m_checkUserIntervalPanel");
            m_checkUserIntervalPanel.Controls.Add(m_checkUserInterval);
            m_checkUserIntervalPanel.Controls.Add(m_checkUserIntervalMinutesLabel);
            m_checkUserIntervalPanel.Name = "m_checkUserIntervalPanel";
            //
            // m_checkUserInterval
            //
            resources.ApplyResources(m_checkUserInterval, "m_checkUserInterval");
            m_checkUserInterval.DataBindings.Add(new Binding("Text", m_bindingSource, "CheckUserInterval", true, DataSourceUpdateMode.OnPropertyChanged));
            m_checkUserInterval.Name = "m_checkUserInterval";
            m_checkUserInterval.KeyPress += NumericalFieldKeyPress;
            m_checkUserInterval.Leave += CheckUserNumericalFieldLeave;
            //
            // m_checkUserIntervalMinutesLabel
            //
            resources.ApplyResources(m_checkUserIntervalMinutesLabel, "m_checkUserIntervalMinutesLabel");
            m_checkUserIntervalMinutesLabel.Name = "m_checkUserIntervalMinutesLabel";
            //
            // m_checkUserIntervalLabel
            //
            resources.ApplyResources(m_checkUserIntervalLabel, "m_checkUserIntervalLabel");
            m_servicePanel.SetColumnSpan(m_checkUserIntervalLabel, 2);
            m_checkUserIntervalLabel.Name = "m_checkUserIntervalLabel";
            //
            // m_allowLogPollsToCloud
            //
            resources.ApplyResources(m_allowLogPollsToCloud, "m_allowLogPollsToCloud");
            m_servicePanel.SetColumnSpan(m_allowLogPollsToCloud, 2);
            m_allowLogPollsToCloud.DataBindings.Add(new Binding("Checked", m_bindingSource, "AllowLogPollsToCloud", true, DataSourceUpdateMode.OnPropertyChanged));
            m_allowLogPollsToCloud.Name = "m_allowLogPollsToCloud";
            m_allowLogPollsToCloud.UseVisualStyleBackColor = true;
            //
            // m_schedule
            //
            m_schedule.DataBindings.Add(new Binding("Enabled", m_bindingSource, "IsAutoUpdateEnabled", true, DataSourceUpdateMode.Never));
            resources.ApplyResources(m_schedule, "m_schedule");
            m_schedule.Name = "m_schedule";
            m_schedule.UseVisualStyleBackColor = true;
            m_schedule.Click += m_schedule_Click;
            //
            // ToolTip
            //
            ToolTip.IsBalloon = true;
            //
            // ConfigProxy
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_regLayout);
            DataBindings.Add(new Binding("IsVisible", m_bindingSource, "IsVisible", true));
            Name = "ConfigProxy";
            Title = "Connector";
            ((ISupportInitialize)m_bindingSource).EndInit();
            m_regLayout.ResumeLayout(false);
            m_regLayout.PerformLayout();
            m_servicePanel.ResumeLayout(false);
            m_servicePanel.PerformLayout();
            m_updateIntervalPanel.ResumeLayout(false);
            m_updateIntervalPanel.PerformLayout();
            m_webProxyPanel.ResumeLayout(false);
            m_webProxyPanel.PerformLayout();
            ((ISupportInitialize)m_port).EndInit();
            m_checkUserIntervalPanel.ResumeLayout(false);
            m_checkUserIntervalPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
