/*
 * Wizard page for associating the agent with an installation listed by the shared ConfigModel. The
 * model fills the list on load, decides IsValid and validates on Next; an installation error makes
 * the page hide itself and step the wizard forward.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.WinAgent.Config
{
	public class InstallationPage : WizardPage
	{
		private readonly ConfigModel m_model;

		private System.Windows.Forms.TableLayoutPanel m_mainLayout;
		private System.Windows.Forms.Label m_descLabel;
		private System.Windows.Forms.Label m_installationLabel;
		private System.Windows.Forms.BindingSource m_bindingSource;
        private Zalmevik.DirectAudit.Common.Controls.InstallationList m_installationList;
		private System.ComponentModel.IContainer components = null;

		// prevent compiler injecting an implicit constructor.
		private InstallationPage()
		{
			InitializeComponent();
		}

		internal InstallationPage(ConfigModel model)
			: this()
		{
			m_model = model;
			m_bindingSource.DataSource = m_model;
			m_model.PropertyChanged += new PropertyChangedEventHandler(ModelPropertyChanged);
		}

		public override bool IsValid
		{
			get
			{
				return m_model.IsInstallationPageValid;
			}
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			m_model.InitInstallationPage(m_installationList);
            // UpdateVisible yields false here, so the page is hidden before the wizard is moved
            // past it.
            if (m_model.HasInstallationError)
            {
                UpdateVisible();
                ((Zalmevik.WinAgent.Config.Wizard)Wizard).StepNext();
            }

		}

		public override void OnNext(object sender, Wizard.WizardEventArgs e)
		{
			// With an installation error, validation is skipped and Next is never cancelled;
			// otherwise a failed check keeps the user on this page.
			if (!m_model.HasInstallationError && !m_model.ValidateInstallationPage())
			{
				e.Cancel = true;
			}
			base.OnNext(sender, e);
		}

		public void UpdateVisible()
		{
			// Shown only when DirectAudit is installed, no SecuredInstallation value is set and
			// there is no installation error.
			this.Visible = m_model.IsDirectAuditInstalled && string.IsNullOrEmpty(AgentSettings.SecuredInstallation) && !m_model.HasInstallationError;
		}

		private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the validity property is forwarded, matched case-insensitively, so other model
			// changes don't refresh page state.
			if (string.Equals(e.PropertyName, "IsInstallationPageValid", System.StringComparison.OrdinalIgnoreCase))
			{
				StateChangedHandler(sender, e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallationPage));
            this.m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_descLabel = new System.Windows.Forms.Label();
            this.m_installationLabel = new System.Windows.Forms.Label();
            this.m_installationList = new Zalmevik.DirectAudit.Common.Controls.InstallationList();
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.m_mainLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // panel2
            // 
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_mainLayout);
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // m_mainLayout
            // 
            resources.ApplyResources(this.m_mainLayout, "m_mainLayout");
            this.m_mainLayout.Controls.Add(this.m_descLabel, 0, 0);
            this.m_mainLayout.Controls.Add(this.m_installationLabel, 0, 1);
            this.m_mainLayout.Controls.Add(this.m_installationList, 0, 2);
            this.m_mainLayout.Name = "m_mainLayout";
            // 
            // m_descLabel
            // 
            resources.ApplyResources(this.m_descLabel, "m_descLabel");
            this.m_descLabel.Name = "m_descLabel";
            // 
            // m_installationLabel
            // 
            resources.ApplyResources(this.m_installationLabel, "m_installationLabel");
            this.m_installationLabel.Name = "m_installationLabel";
            // 
            // m_installationList
            // 
            resources.ApplyResources(this.m_installationList, "m_installationList");
            this.m_installationList.Name = "m_installationList";
            // 
            // InstallationPage
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Specify an Installation for DirectAudit Agent.";
            this.Name = "InstallationPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Title = "Associate with DirectAudit Installation";
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainLayout.ResumeLayout(false);
            this.m_mainLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);
		}
#endregion
	}
}
