namespace Zalmevik.WinAgent.Config
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class Wizard : global::Zalmevik.Garratia.Windows.Wizard.Wizard
	{
		private readonly ConfigModel m_model;
		private ZonePage m_zonePage;
		private ZonelessPage m_zonelessPage;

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

		private Wizard()
		{
			InitializeComponent();
			Title = Properties.Resources.TITLE_WIZARD;
		}

		internal Wizard(ConfigModel model) : this()
		{
			m_model = model;
			m_model.PropertyChanged += ModelPropertyChanged;

			m_zonePage = new ZonePage(model);
			m_zonelessPage = new ZonelessPage(model);

			var wizardPages = new List<global::Zalmevik.Garratia.Windows.Wizard.WizardPage>();
			wizardPages.Add(new WelcomePage(Properties.Resources.TITLE_WIZARD, Properties.Resources.WIZARD_DESCRIPTION));
			wizardPages.Add(new InstallationPage(model));
			wizardPages.Add(m_zonePage);
			wizardPages.Add(m_zonelessPage);
			wizardPages.Add(new ProgressPage(model));
			wizardPages.Add(new FinalPage(model));
			wizardPages.Aggregate((p1, p2) => p1.NextPage = p2);

			m_model.Initialize();

			// Update visible of individual wizard page
			foreach (var page in wizardPages)
			{
				var installPage = page as InstallationPage;
				var zonePage = page as ZonePage;
				var zonelessPage = page as ZonelessPage;
				if (installPage != null)
				{
					installPage.UpdateVisible();
				}
				if (zonePage != null)
				{
					zonePage.UpdateVisible();
				}
				if (zonelessPage != null)
				{
					zonelessPage.UpdateVisible();
				}
			}

			FirstWizardPage = wizardPages.First(page => page.Visible);

			Finish += WizardFinish;
			Cancel += WizardCancel;
			Next += WizardNext;

			ExistError = m_model.HasError;
			HasWizardActionDone = m_model.HasWizardDone;
		}

		// Since Zone Page will skip if skipjoinzone, so interim page should go next.
		internal void StepNext()
		{
			base.StepNext();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			m_model.StopLoadingZone();
			base.OnClosing(e);
		}

		private void ModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (string.Equals(e.PropertyName, "HasError", StringComparison.OrdinalIgnoreCase))
			{
				ExistError = m_model.HasError;
				Refresh();
			}
			else if (string.Equals(e.PropertyName, "HasWizardDone", StringComparison.OrdinalIgnoreCase))
			{
				HasWizardActionDone = m_model.HasWizardDone;
				Refresh();
			}
		}

		private void WizardCancel(object sender, WizardEventArgs args)
		{
			m_model?.Cancel();
			Close();
		}

		private void WizardFinish(object sender, WizardEventArgs args)
		{
			Close();
		}

		private void WizardNext(object sender, WizardEventArgs args)
		{
			// Need to update visibility for Zoneless page when go to next,
			// because by default the user set the membership zone, which will set the visible to false.
			if (args.WizardPage == m_zonePage)
			{
				m_zonelessPage.UpdateVisible();
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
			((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// m_headerDescription
			// 
			this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
			// 
			// m_headerTitle
			// 
			this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
			// 
			// m_headerIcon
			// 
			this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
			// 
			// Wizard
			// 
			resources.ApplyResources(this, "$this");
			this.Name = "SetupWizard";
			this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
			this.ResumeLayout(false);
		}
	}

	#endregion
}
