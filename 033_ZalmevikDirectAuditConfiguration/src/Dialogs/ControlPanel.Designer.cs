using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Configuration.Dialogs {
	partial class ControlPanel {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabControl1;
		[SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
		protected System.Windows.Forms.TabPage m_generalPage;
		protected System.Windows.Forms.TabPage m_advancedPage;
		private System.Windows.Forms.Button m_closeButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button m_saveButton;
		private System.Windows.Forms.Label m_configureText;
		private System.Windows.Forms.Label label14;
		private Zalmevik.DirectAudit.Configuration.Controls.ServicePanel m_servicePanel;
		private System.Windows.Forms.Timer m_timer;
		private System.Windows.Forms.Button m_logButton;
		private System.Windows.Forms.Button m_optionsButton;
		private System.Windows.Forms.Button m_diagnoseButton;
		private System.Windows.Forms.Label m_verLabel;

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlPanel));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.m_generalPage = new System.Windows.Forms.TabPage();
			this.m_servicePanel = new Zalmevik.DirectAudit.Configuration.Controls.ServicePanel();
			this.m_advancedPage = new System.Windows.Forms.TabPage();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.m_optionsButton = new System.Windows.Forms.Button();
			this.m_logButton = new System.Windows.Forms.Button();
			this.label14 = new System.Windows.Forms.Label();
			this.m_saveButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_diagnoseButton = new System.Windows.Forms.Button();
			this.m_configureText = new System.Windows.Forms.Label();
			this.m_closeButton = new System.Windows.Forms.Button();
			this.m_timer = new System.Windows.Forms.Timer(this.components);
			this.m_verLabel = new System.Windows.Forms.Label();
			this.tabControl1.SuspendLayout();
			this.m_generalPage.SuspendLayout();
			this.m_advancedPage.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.m_generalPage);
			this.tabControl1.Controls.Add(this.m_advancedPage);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// m_generalPage
			// 
			this.m_generalPage.Controls.Add(this.m_servicePanel);
			resources.ApplyResources(this.m_generalPage, "m_generalPage");
			this.m_generalPage.Name = "m_generalPage";
			this.m_generalPage.UseVisualStyleBackColor = true;
			// 
			// m_servicePanel
			// 
			resources.ApplyResources(this.m_servicePanel, "m_servicePanel");
			this.m_servicePanel.Name = "m_servicePanel";
			this.m_servicePanel.ServiceName = null;
			// 
			// m_advancedPage
			// 
			this.m_advancedPage.Controls.Add(this.groupBox2);
			this.m_advancedPage.Controls.Add(this.groupBox1);
			resources.ApplyResources(this.m_advancedPage, "m_advancedPage");
			this.m_advancedPage.Name = "m_advancedPage";
			this.m_advancedPage.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.m_optionsButton);
			this.groupBox2.Controls.Add(this.m_logButton);
			this.groupBox2.Controls.Add(this.label14);
			this.groupBox2.Controls.Add(this.m_saveButton);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// m_optionsButton
			// 
			resources.ApplyResources(this.m_optionsButton, "m_optionsButton");
			this.m_optionsButton.Name = "m_optionsButton";
			this.m_optionsButton.UseVisualStyleBackColor = true;
			this.m_optionsButton.Click += new System.EventHandler(this.m_OptionsButton_Click);
			// 
			// m_logButton
			// 
			resources.ApplyResources(this.m_logButton, "m_logButton");
			this.m_logButton.Name = "m_logButton";
			this.m_logButton.UseVisualStyleBackColor = true;
			this.m_logButton.Click += new System.EventHandler(this.m_logButton_Click);
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// m_saveButton
			// 
			resources.ApplyResources(this.m_saveButton, "m_saveButton");
			this.m_saveButton.Name = "m_saveButton";
			this.m_saveButton.UseVisualStyleBackColor = true;
			this.m_saveButton.Click += new System.EventHandler(this.m_saveButton_Click);
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.m_diagnoseButton);
			this.groupBox1.Controls.Add(this.m_configureText);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// m_diagnoseButton
			// 
			resources.ApplyResources(this.m_diagnoseButton, "m_diagnoseButton");
			this.m_diagnoseButton.Name = "m_diagnoseButton";
			this.m_diagnoseButton.UseVisualStyleBackColor = true;
			this.m_diagnoseButton.Click += new System.EventHandler(this.m_diagnoseButton_Click);
			// 
			// m_configureText
			// 
			resources.ApplyResources(this.m_configureText, "m_configureText");
			this.m_configureText.Name = "m_configureText";
			// 
			// m_closeButton
			// 
			resources.ApplyResources(this.m_closeButton, "m_closeButton");
			this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_closeButton.Name = "m_closeButton";
			this.m_closeButton.UseVisualStyleBackColor = true;
			this.m_closeButton.Click += new System.EventHandler(this.m_closeButton_Click);
			// 
			// m_timer
			// 
			this.m_timer.Tick += new System.EventHandler(this.m_timer_Tick);
			// 
			// m_verLabel
			// 
			resources.ApplyResources(this.m_verLabel, "m_verLabel");
			this.m_verLabel.Name = "m_verLabel";
			// 
			// ControlPanel
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_closeButton);
			this.Controls.Add(this.m_verLabel);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "ControlPanel";
			this.Load += new System.EventHandler(this.ControlPanel_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CollectorControlPanel_FormClosed);
			this.tabControl1.ResumeLayout(false);
			this.m_generalPage.ResumeLayout(false);
			this.m_advancedPage.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
