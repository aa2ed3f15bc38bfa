/*
 * Shows the wizard's closing page, whose title, summary and closing text come from the shared
 * ConfigModel each time the page becomes active, with an error notification when the model reports
 * a failure.
 */
using System.Windows.Forms;

using Zalmevik.Garratia.Windows.Wizard;
using Zalmevik.WinAgent.Config.Properties;

namespace Zalmevik.WinAgent.Config
{
	public class FinalPage : WizardFinalPage
	{
		private readonly ConfigModel m_model;
		private System.ComponentModel.IContainer components = null;

		// prevent compiler injecting an implicit constructor.
		private FinalPage()
		{
			InitializeComponent();
		}

		internal FinalPage(ConfigModel model)
			: this()
		{
			pictureBox1.BackgroundImage = Resources.WizardWelcomePageBannerBitmap;
			m_model = model;

			// Runs after InitializeComponent through this(), so it overrides the designer's
			// OptionVisible = true.
			OptionVisible = false;

			// Setup the Finish / Cancel text
			FinalDescription = Resources.FINAL_PAGE_FINISH;
		}

		protected override void OnPageActive(object sender, Wizard.WizardEventArgs e)
		{
			base.OnPageActive(sender, e);

			Title = m_model.FinishTitle;
			Summary = m_model.FinishDescription;
			// A failed run swaps the finish text set in the constructor for the cancel text.
			FinalDescription = m_model.HasError ? Resources.FINAL_PAGE_CANCEL : Resources.FINAL_PAGE_FINISH;

			if (m_model.HasInitializationError || m_model.HasError)
			{
				ShowErrorNotification();
			}

			// Clears the back link each time the page is shown.
			PreviousPage = null;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinalPage));
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.m_headerPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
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
            // 
            // m_headerIcon
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_mainPanel
            // 
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // FinalPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.m_helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "FinalPage";
            this.OptionVisible = true;
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel3.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);

		}
#endregion
	}
}
