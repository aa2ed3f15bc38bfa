namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
	partial class ExchangeSSToOneProfileDialog
	{
		/// <summary> 
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// 清理所有正在使用的资源。
		/// </summary>
		/// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows 窗体设计器生成的代码

		/// <summary> 
		/// 设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeSSToOneProfileDialog));
            this.m_vibrateAlways = new System.Windows.Forms.RadioButton();
            this.m_virbrateWhenSilent = new System.Windows.Forms.RadioButton();
            this.m_peakDayLabel = new System.Windows.Forms.Label();
            this.m_sun = new System.Windows.Forms.CheckBox();
            this.m_mon = new System.Windows.Forms.CheckBox();
            this.m_tue = new System.Windows.Forms.CheckBox();
            this.m_wed = new System.Windows.Forms.CheckBox();
            this.m_thu = new System.Windows.Forms.CheckBox();
            this.m_fri = new System.Windows.Forms.CheckBox();
            this.m_sat = new System.Windows.Forms.CheckBox();
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_generalPage = new System.Windows.Forms.TabPage();
            this.m_layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_panel1 = new System.Windows.Forms.Panel();
            this.m_signature = new Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.PluginRichTextBox();
            this.m_default = new System.Windows.Forms.CheckBox();
            this.m_notificationPanel = new System.Windows.Forms.Panel();
            this.m_addSignature = new System.Windows.Forms.CheckBox();
            this.m_notify = new System.Windows.Forms.CheckBox();
            this.m_smartcard = new System.Windows.Forms.CheckBox();
            this.m_upn = new System.Windows.Forms.CheckBox();
            this.m_domainLabel = new System.Windows.Forms.Label();
            this.m_domain = new System.Windows.Forms.TextBox();
            this.m_usernameLabel = new System.Windows.Forms.Label();
            this.m_username = new System.Windows.Forms.TextBox();
            this.m_syncOptions = new System.Windows.Forms.TabPage();
            this.m_contacts = new System.Windows.Forms.CheckBox();
            this.m_calendar = new System.Windows.Forms.CheckBox();
            this.m_retrievalSizeLabel = new System.Windows.Forms.Label();
            this.m_retrievalSize = new System.Windows.Forms.ComboBox();
            this.m_mailDaysSyncLabel = new System.Windows.Forms.Label();
            this.m_mailDaysSync = new System.Windows.Forms.ComboBox();
            this.m_calDaysSyncLabel = new System.Windows.Forms.Label();
            this.m_calDaysSync = new System.Windows.Forms.ComboBox();
            this.m_syncPage = new System.Windows.Forms.TabPage();
            this.m_peakStartLabel = new System.Windows.Forms.Label();
            this.m_peakStart = new System.Windows.Forms.DateTimePicker();
            this.m_peakEndLabel = new System.Windows.Forms.Label();
            this.m_peakEnd = new System.Windows.Forms.DateTimePicker();
            this.m_peakLabel = new System.Windows.Forms.Label();
            this.m_peak = new System.Windows.Forms.ComboBox();
            this.m_offpeakLabel = new System.Windows.Forms.Label();
            this.m_offpeak = new System.Windows.Forms.ComboBox();
            this.m_roamingLabel = new System.Windows.Forms.Label();
            this.m_roaming = new System.Windows.Forms.ComboBox();
            this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.m_tabControl.SuspendLayout();
            this.m_generalPage.SuspendLayout();
            this.m_layout.SuspendLayout();
            this.m_panel1.SuspendLayout();
            this.m_notificationPanel.SuspendLayout();
            this.m_syncOptions.SuspendLayout();
            this.m_syncPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_vibrateAlways
            // 
            resources.ApplyResources(this.m_vibrateAlways, "m_vibrateAlways");
            this.m_vibrateAlways.Name = "m_vibrateAlways";
            this.m_vibrateAlways.UseVisualStyleBackColor = true;
            // 
            // m_virbrateWhenSilent
            // 
            resources.ApplyResources(this.m_virbrateWhenSilent, "m_virbrateWhenSilent");
            this.m_virbrateWhenSilent.Name = "m_virbrateWhenSilent";
            this.m_virbrateWhenSilent.UseVisualStyleBackColor = true;
            // 
            // m_peakDayLabel
            // 
            resources.ApplyResources(this.m_peakDayLabel, "m_peakDayLabel");
            this.m_peakDayLabel.Name = "m_peakDayLabel";
            // 
            // m_sun
            // 
            resources.ApplyResources(this.m_sun, "m_sun");
            this.m_sun.Name = "m_sun";
            this.m_sun.UseVisualStyleBackColor = true;
            // 
            // m_mon
            // 
            resources.ApplyResources(this.m_mon, "m_mon");
            this.m_mon.Name = "m_mon";
            this.m_mon.UseVisualStyleBackColor = true;
            // 
            // m_tue
            // 
            resources.ApplyResources(this.m_tue, "m_tue");
            this.m_tue.Name = "m_tue";
            this.m_tue.UseVisualStyleBackColor = true;
            // 
            // m_wed
            // 
            resources.ApplyResources(this.m_wed, "m_wed");
            this.m_wed.Name = "m_wed";
            this.m_wed.UseVisualStyleBackColor = true;
            // 
            // m_thu
            // 
            resources.ApplyResources(this.m_thu, "m_thu");
            this.m_thu.Name = "m_thu";
            this.m_thu.UseVisualStyleBackColor = true;
            // 
            // m_fri
            // 
            resources.ApplyResources(this.m_fri, "m_fri");
            this.m_fri.Name = "m_fri";
            this.m_fri.UseVisualStyleBackColor = true;
            // 
            // m_sat
            // 
            resources.ApplyResources(this.m_sat, "m_sat");
            this.m_sat.Name = "m_sat";
            this.m_sat.UseVisualStyleBackColor = true;
            // 
            // m_tabControl
            // 
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Controls.Add(this.m_generalPage);
            this.m_tabControl.Controls.Add(this.m_syncOptions);
            this.m_tabControl.Controls.Add(this.m_syncPage);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // m_generalPage
            // 
            this.m_generalPage.Controls.Add(this.m_layout);
            this.m_generalPage.Controls.Add(this.m_upn);
            this.m_generalPage.Controls.Add(this.m_domainLabel);
            this.m_generalPage.Controls.Add(this.m_domain);
            this.m_generalPage.Controls.Add(this.m_usernameLabel);
            this.m_generalPage.Controls.Add(this.m_username);
            resources.ApplyResources(this.m_generalPage, "m_generalPage");
            this.m_generalPage.Name = "m_generalPage";
            this.m_generalPage.UseVisualStyleBackColor = true;
            // 
            // m_layout
            // 
            resources.ApplyResources(this.m_layout, "m_layout");
            this.m_layout.Controls.Add(this.m_panel1, 0, 1);
            this.m_layout.Controls.Add(this.m_smartcard, 0, 0);
            this.m_layout.Name = "m_layout";
            // 
            // m_panel1
            // 
            resources.ApplyResources(this.m_panel1, "m_panel1");
            this.m_panel1.Controls.Add(this.m_signature);
            this.m_panel1.Controls.Add(this.m_default);
            this.m_panel1.Controls.Add(this.m_notificationPanel);
            this.m_panel1.Controls.Add(this.m_addSignature);
            this.m_panel1.Controls.Add(this.m_notify);
            this.m_panel1.Name = "m_panel1";
            // 
            // m_signature
            // 
            this.m_signature.AcceptsTab = true;
            resources.ApplyResources(this.m_signature, "m_signature");
            this.m_signature.Name = "m_signature";
            // 
            // m_default
            // 
            resources.ApplyResources(this.m_default, "m_default");
            this.m_default.Name = "m_default";
            this.m_default.UseVisualStyleBackColor = true;
            // 
            // m_notificationPanel
            // 
            this.m_notificationPanel.Controls.Add(this.m_vibrateAlways);
            this.m_notificationPanel.Controls.Add(this.m_virbrateWhenSilent);
            resources.ApplyResources(this.m_notificationPanel, "m_notificationPanel");
            this.m_notificationPanel.Name = "m_notificationPanel";
            // 
            // m_addSignature
            // 
            resources.ApplyResources(this.m_addSignature, "m_addSignature");
            this.m_addSignature.Name = "m_addSignature";
            this.m_addSignature.UseVisualStyleBackColor = true;
            this.m_addSignature.CheckedChanged += new System.EventHandler(this.Signature_CheckedChanged);
            // 
            // m_notify
            // 
            resources.ApplyResources(this.m_notify, "m_notify");
            this.m_notify.Name = "m_notify";
            this.m_notify.UseVisualStyleBackColor = true;
            this.m_notify.CheckedChanged += new System.EventHandler(this.Notify_CheckedChanged);
            // 
            // m_smartcard
            // 
            resources.ApplyResources(this.m_smartcard, "m_smartcard");
            this.m_smartcard.Name = "m_smartcard";
            this.m_smartcard.UseVisualStyleBackColor = true;
            // 
            // m_upn
            // 
            resources.ApplyResources(this.m_upn, "m_upn");
            this.m_upn.Name = "m_upn";
            this.m_upn.UseVisualStyleBackColor = true;
            // 
            // m_domainLabel
            // 
            resources.ApplyResources(this.m_domainLabel, "m_domainLabel");
            this.m_domainLabel.Name = "m_domainLabel";
            // 
            // m_domain
            // 
            resources.ApplyResources(this.m_domain, "m_domain");
            this.m_domain.Name = "m_domain";
            // 
            // m_usernameLabel
            // 
            resources.ApplyResources(this.m_usernameLabel, "m_usernameLabel");
            this.m_usernameLabel.Name = "m_usernameLabel";
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            // 
            // m_syncOptions
            // 
            this.m_syncOptions.Controls.Add(this.m_contacts);
            this.m_syncOptions.Controls.Add(this.m_calendar);
            this.m_syncOptions.Controls.Add(this.m_retrievalSizeLabel);
            this.m_syncOptions.Controls.Add(this.m_retrievalSize);
            this.m_syncOptions.Controls.Add(this.m_mailDaysSyncLabel);
            this.m_syncOptions.Controls.Add(this.m_mailDaysSync);
            this.m_syncOptions.Controls.Add(this.m_calDaysSyncLabel);
            this.m_syncOptions.Controls.Add(this.m_calDaysSync);
            resources.ApplyResources(this.m_syncOptions, "m_syncOptions");
            this.m_syncOptions.Name = "m_syncOptions";
            this.m_syncOptions.UseVisualStyleBackColor = true;
            // 
            // m_contacts
            // 
            resources.ApplyResources(this.m_contacts, "m_contacts");
            this.m_contacts.Name = "m_contacts";
            this.m_contacts.UseVisualStyleBackColor = true;
            // 
            // m_calendar
            // 
            resources.ApplyResources(this.m_calendar, "m_calendar");
            this.m_calendar.Name = "m_calendar";
            this.m_calendar.UseVisualStyleBackColor = true;
            // 
            // m_retrievalSizeLabel
            // 
            resources.ApplyResources(this.m_retrievalSizeLabel, "m_retrievalSizeLabel");
            this.m_retrievalSizeLabel.Name = "m_retrievalSizeLabel";
            // 
            // m_retrievalSize
            // 
            resources.ApplyResources(this.m_retrievalSize, "m_retrievalSize");
            this.m_retrievalSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_retrievalSize.FormattingEnabled = true;
            this.m_retrievalSize.Items.AddRange(new object[] {
            resources.GetString("m_retrievalSize.Items"),
            resources.GetString("m_retrievalSize.Items1"),
            resources.GetString("m_retrievalSize.Items2"),
            resources.GetString("m_retrievalSize.Items3"),
            resources.GetString("m_retrievalSize.Items4"),
            resources.GetString("m_retrievalSize.Items5"),
            resources.GetString("m_retrievalSize.Items6"),
            resources.GetString("m_retrievalSize.Items7"),
            resources.GetString("m_retrievalSize.Items8"),
            resources.GetString("m_retrievalSize.Items9")});
            this.m_retrievalSize.Name = "m_retrievalSize";
            this.m_toolTip.SetToolTip(this.m_retrievalSize, resources.GetString("m_retrievalSize.ToolTip"));
            // 
            // m_mailDaysSyncLabel
            // 
            resources.ApplyResources(this.m_mailDaysSyncLabel, "m_mailDaysSyncLabel");
            this.m_mailDaysSyncLabel.Name = "m_mailDaysSyncLabel";
            // 
            // m_mailDaysSync
            // 
            resources.ApplyResources(this.m_mailDaysSync, "m_mailDaysSync");
            this.m_mailDaysSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_mailDaysSync.FormattingEnabled = true;
            this.m_mailDaysSync.Items.AddRange(new object[] {
            resources.GetString("m_mailDaysSync.Items"),
            resources.GetString("m_mailDaysSync.Items1"),
            resources.GetString("m_mailDaysSync.Items2"),
            resources.GetString("m_mailDaysSync.Items3"),
            resources.GetString("m_mailDaysSync.Items4")});
            this.m_mailDaysSync.Name = "m_mailDaysSync";
            // 
            // m_calDaysSyncLabel
            // 
            resources.ApplyResources(this.m_calDaysSyncLabel, "m_calDaysSyncLabel");
            this.m_calDaysSyncLabel.Name = "m_calDaysSyncLabel";
            // 
            // m_calDaysSync
            // 
            resources.ApplyResources(this.m_calDaysSync, "m_calDaysSync");
            this.m_calDaysSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_calDaysSync.FormattingEnabled = true;
            this.m_calDaysSync.Items.AddRange(new object[] {
            resources.GetString("m_calDaysSync.Items"),
            resources.GetString("m_calDaysSync.Items1"),
            resources.GetString("m_calDaysSync.Items2"),
            resources.GetString("m_calDaysSync.Items3"),
            resources.GetString("m_calDaysSync.Items4")});
            this.m_calDaysSync.Name = "m_calDaysSync";
            this.m_toolTip.SetToolTip(this.m_calDaysSync, resources.GetString("m_calDaysSync.ToolTip"));
            // 
            // m_syncPage
            // 
            this.m_syncPage.Controls.Add(this.m_peakDayLabel);
            this.m_syncPage.Controls.Add(this.m_mon);
            this.m_syncPage.Controls.Add(this.m_tue);
            this.m_syncPage.Controls.Add(this.m_wed);
            this.m_syncPage.Controls.Add(this.m_thu);
            this.m_syncPage.Controls.Add(this.m_fri);
            this.m_syncPage.Controls.Add(this.m_sat);
            this.m_syncPage.Controls.Add(this.m_sun);
            this.m_syncPage.Controls.Add(this.m_peakStartLabel);
            this.m_syncPage.Controls.Add(this.m_peakStart);
            this.m_syncPage.Controls.Add(this.m_peakEndLabel);
            this.m_syncPage.Controls.Add(this.m_peakEnd);
            this.m_syncPage.Controls.Add(this.m_peakLabel);
            this.m_syncPage.Controls.Add(this.m_peak);
            this.m_syncPage.Controls.Add(this.m_offpeakLabel);
            this.m_syncPage.Controls.Add(this.m_offpeak);
            this.m_syncPage.Controls.Add(this.m_roamingLabel);
            this.m_syncPage.Controls.Add(this.m_roaming);
            resources.ApplyResources(this.m_syncPage, "m_syncPage");
            this.m_syncPage.Name = "m_syncPage";
            this.m_syncPage.UseVisualStyleBackColor = true;
            // 
            // m_peakStartLabel
            // 
            resources.ApplyResources(this.m_peakStartLabel, "m_peakStartLabel");
            this.m_peakStartLabel.Name = "m_peakStartLabel";
            // 
            // m_peakStart
            // 
            this.m_peakStart.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.m_peakStart, "m_peakStart");
            this.m_peakStart.Name = "m_peakStart";
            this.m_peakStart.ShowUpDown = true;
            // 
            // m_peakEndLabel
            // 
            resources.ApplyResources(this.m_peakEndLabel, "m_peakEndLabel");
            this.m_peakEndLabel.Name = "m_peakEndLabel";
            // 
            // m_peakEnd
            // 
            this.m_peakEnd.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.m_peakEnd, "m_peakEnd");
            this.m_peakEnd.Name = "m_peakEnd";
            this.m_peakEnd.ShowUpDown = true;
            // 
            // m_peakLabel
            // 
            resources.ApplyResources(this.m_peakLabel, "m_peakLabel");
            this.m_peakLabel.Name = "m_peakLabel";
            // 
            // m_peak
            // 
            this.m_peak.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_peak.FormattingEnabled = true;
            this.m_peak.Items.AddRange(new object[] {
            resources.GetString("m_peak.Items"),
            resources.GetString("m_peak.Items1"),
            resources.GetString("m_peak.Items2"),
            resources.GetString("m_peak.Items3"),
            resources.GetString("m_peak.Items4"),
            resources.GetString("m_peak.Items5"),
            resources.GetString("m_peak.Items6"),
            resources.GetString("m_peak.Items7")});
            resources.ApplyResources(this.m_peak, "m_peak");
            this.m_peak.Name = "m_peak";
            // 
            // m_offpeakLabel
            // 
            resources.ApplyResources(this.m_offpeakLabel, "m_offpeakLabel");
            this.m_offpeakLabel.Name = "m_offpeakLabel";
            // 
            // m_offpeak
            // 
            this.m_offpeak.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_offpeak.FormattingEnabled = true;
            this.m_offpeak.Items.AddRange(new object[] {
            resources.GetString("m_offpeak.Items"),
            resources.GetString("m_offpeak.Items1"),
            resources.GetString("m_offpeak.Items2"),
            resources.GetString("m_offpeak.Items3"),
            resources.GetString("m_offpeak.Items4"),
            resources.GetString("m_offpeak.Items5"),
            resources.GetString("m_offpeak.Items6"),
            resources.GetString("m_offpeak.Items7")});
            resources.ApplyResources(this.m_offpeak, "m_offpeak");
            this.m_offpeak.Name = "m_offpeak";
            // 
            // m_roamingLabel
            // 
            resources.ApplyResources(this.m_roamingLabel, "m_roamingLabel");
            this.m_roamingLabel.Name = "m_roamingLabel";
            // 
            // m_roaming
            // 
            this.m_roaming.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_roaming.FormattingEnabled = true;
            this.m_roaming.Items.AddRange(new object[] {
            resources.GetString("m_roaming.Items"),
            resources.GetString("m_roaming.Items1")});
            resources.ApplyResources(this.m_roaming, "m_roaming");
            this.m_roaming.Name = "m_roaming";
            // 
            // ExchangeSSToOneProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_tabControl);
            this.Name = "ExchangeSSToOneProfileDialog";
            this.Controls.SetChildIndex(this.m_tabControl, 0);
            this.m_tabControl.ResumeLayout(false);
            this.m_generalPage.ResumeLayout(false);
            this.m_generalPage.PerformLayout();
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.m_panel1.ResumeLayout(false);
            this.m_panel1.PerformLayout();
            this.m_notificationPanel.ResumeLayout(false);
            this.m_notificationPanel.PerformLayout();
            this.m_syncOptions.ResumeLayout(false);
            this.m_syncOptions.PerformLayout();
            this.m_syncPage.ResumeLayout(false);
            this.m_syncPage.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        private System.Windows.Forms.RadioButton m_vibrateAlways;
        private System.Windows.Forms.RadioButton m_virbrateWhenSilent;
        private System.Windows.Forms.Label m_peakDayLabel;
        private System.Windows.Forms.CheckBox m_sun;
        private System.Windows.Forms.CheckBox m_mon;
        private System.Windows.Forms.CheckBox m_tue;
        private System.Windows.Forms.CheckBox m_wed;
        private System.Windows.Forms.CheckBox m_thu;
        private System.Windows.Forms.CheckBox m_fri;
        private System.Windows.Forms.CheckBox m_sat;
        private System.Windows.Forms.TabControl m_tabControl;
        private System.Windows.Forms.TabPage m_syncPage;
        private System.Windows.Forms.DateTimePicker m_peakEnd;
        private System.Windows.Forms.DateTimePicker m_peakStart;
        private System.Windows.Forms.Label m_peakEndLabel;
        private System.Windows.Forms.Label m_peakStartLabel;
        private System.Windows.Forms.ComboBox m_peak;
        private System.Windows.Forms.Label m_peakLabel;
        private System.Windows.Forms.ComboBox m_roaming;
        private System.Windows.Forms.ComboBox m_offpeak;
        private System.Windows.Forms.Label m_roamingLabel;
        private System.Windows.Forms.Label m_offpeakLabel;
        private System.Windows.Forms.TabPage m_generalPage;
        private System.Windows.Forms.CheckBox m_default;
        private Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.PluginRichTextBox m_signature;
        private System.Windows.Forms.Panel m_notificationPanel;
        private System.Windows.Forms.CheckBox m_addSignature;
        private System.Windows.Forms.CheckBox m_notify;
        private System.Windows.Forms.TabPage m_syncOptions;
        private System.Windows.Forms.Label m_retrievalSizeLabel;
        private System.Windows.Forms.ComboBox m_retrievalSize;
        private System.Windows.Forms.Label m_mailDaysSyncLabel;
        private System.Windows.Forms.ComboBox m_mailDaysSync;
        private System.Windows.Forms.Label m_calDaysSyncLabel;
        private System.Windows.Forms.ComboBox m_calDaysSync;
        private System.Windows.Forms.CheckBox m_contacts;
        private System.Windows.Forms.CheckBox m_calendar;
        private System.Windows.Forms.CheckBox m_upn;
        private System.Windows.Forms.Label m_domainLabel;
        private System.Windows.Forms.TextBox m_domain;
        private System.Windows.Forms.Label m_usernameLabel;
        private System.Windows.Forms.TextBox m_username;
        private System.Windows.Forms.CheckBox m_smartcard;
        private System.Windows.Forms.TableLayoutPanel m_layout;
        private System.Windows.Forms.Panel m_panel1;
        private System.Windows.Forms.ToolTip m_toolTip;
	}
}
