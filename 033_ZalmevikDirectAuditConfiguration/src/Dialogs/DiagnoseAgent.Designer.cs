namespace Zalmevik.DirectAudit.Configuration.Dialogs {
	partial class DiagnoseAgent {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox m_resultTextBox;

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiagnoseAgent));
			this.m_resultTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// m_resultTextBox
			// 
			this.m_resultTextBox.BackColor = System.Drawing.Color.White;
			resources.ApplyResources(this.m_resultTextBox, "m_resultTextBox");
			this.m_resultTextBox.Name = "m_resultTextBox";
			this.m_resultTextBox.ReadOnly = true;
			// 
			// DiagnoseAgent
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_resultTextBox);
			this.Name = "DiagnoseAgent";
			this.Load += new System.EventHandler(this.ViewCollectorDiagnostics_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DiagnoseAgent_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DiagnoseAgent_HelpRequested);
			this.Icon = Zalmevik.DirectAudit.Configuration.Properties.Resources.agent_control_panel;
		}
	}
}
