/*
 * Hosts a chain of WizardPage controls in a page panel above Back, Next and Cancel buttons, and
 * raises events that let pages and subscribers veto each move. The caller sets the starting page
 * through ShowWizard or ShowWizardDialog; on Load, Refresh places that page in the panel and
 * WizardOpened is raised. Next and Back first call the page's own OnNext or OnBack and then the
 * public event, passing one shared WizardEventArgs whose Cancel flag any of them may set. On the
 * last page Next turns into Finish, and ExistError together with HasWizardActionDone decides
 * whether Cancel stays enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
	public class Wizard : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Backing field for ExistError; once set, the last page disables Next and keeps Cancel
        /// enabled.
        /// </summary>
        private bool existError = false;

        private System.Windows.Forms.Panel m_buttonPanel;
		private System.Windows.Forms.Panel m_pagePanel;
		private System.Windows.Forms.GroupBox m_separtor;
		private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Button m_backButton;
		private System.Windows.Forms.Button m_nextButton;
		protected System.Windows.Forms.Label m_headerDescription;
		protected System.Windows.Forms.Label m_headerTitle;
		protected System.Windows.Forms.PictureBox m_headerIcon;
		protected System.Windows.Forms.HelpProvider m_helpProvider;

		/// <summary>
		/// When true and no error is flagged, Cancel is disabled on the last page.
		/// </summary>
		protected bool HasWizardActionDone = false;
		/// <summary>
		/// The page placed in the panel on the next refresh; UpdateCurrentPage uses it without a
		/// null check, so null works only while the panel is empty.
		/// </summary>
		public WizardPage CurrentWizardPage;
        public WizardPage FirstWizardPage;

		public delegate void WizardEventHandler(object sender, WizardEventArgs args);
		public class WizardEventArgs : System.EventArgs 
		{
			public WizardPage WizardPage;
			/// <summary>
			/// Any page or handler that sets this to true stops the step, cancel, finish or close
			/// that raised the event.
			/// </summary>
			public bool Cancel = false;
			public WizardEventArgs(WizardPage wizardPage)
			{
				WizardPage = wizardPage;
			}

            public WizardEventArgs() { }
		};
		

		public event WizardEventHandler Finish;
		public event WizardEventHandler Cancel;
		public event WizardEventHandler Next;
		public event WizardEventHandler Back;

		public event WizardEventHandler WizardOpened;
		public event WizardEventHandler WizardClosed;
		public event WizardEventHandler WizardClosing;		

		public Wizard()
		{
			InitializeComponent();

            // Initialize help provider
            m_helpProvider.HelpNamespace = Help.HelpPath;
            // Every control on the form opens its help at a topic within the shared help file.
            m_helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
        }

		public Wizard(string title) : this()
		{
			Title = title;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				// The header controls leave the control tree when the first page is placed, so
				// the form no longer disposes them itself.
				m_headerIcon.Dispose();
				m_headerTitle.Dispose();
				m_headerDescription.Dispose();
			}
			base.Dispose( disposing );
		}

		public string Title
		{
			get
			{
				return Text;
			}
			set
			{
				Text = value;
			}
		}
	
		public string Header
		{
			get
			{
				return m_headerTitle.Text;
			}
			set
			{
				m_headerTitle.Text = value;
			}
		}

		public string HeaderDescription
		{
			get
			{
				return m_headerDescription.Text;
			}
			set
			{
				m_headerDescription.Text = value;
			}
		}

		public Image HeaderIcon
		{
			get
			{
				return m_headerIcon.Image;
			}
		}

		/// <summary>
		/// Placing the current page before repainting lets callers show page and button changes
		/// with a single call.
		/// </summary>
		public override void Refresh()
		{
			UpdateCurrentPage();
			base.Refresh ();
		}

		public virtual void ShowWizard()
		{
			ShowWizard (true);
		}

		public virtual void ShowWizard(bool isModal)
		{
			ShowWizard(FirstWizardPage, isModal);
		} 

		public virtual void ShowWizard(WizardPage wizardPage, bool isModal)
		{
			// Only the field is set here; the page is placed into the panel when Load calls
			// Refresh.
			CurrentWizardPage = wizardPage;
			if(isModal)
			{
				ShowDialog();
			}
			else
			{
				Show();
			}
		}
	  
		public virtual DialogResult ShowWizardDialog()
		{
			return ShowWizardDialog(FirstWizardPage);
		}

		public virtual DialogResult ShowWizardDialog(WizardPage wizardPage)
		{
			CurrentWizardPage = wizardPage;
			return ShowDialog();

		}

		#region WIN32

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Wizard));
            this.m_buttonPanel = new System.Windows.Forms.Panel();
            this.m_backButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_nextButton = new System.Windows.Forms.Button();
            this.m_pagePanel = new System.Windows.Forms.Panel();
            this.m_headerIcon = new System.Windows.Forms.PictureBox();
            this.m_headerTitle = new System.Windows.Forms.Label();
            this.m_headerDescription = new System.Windows.Forms.Label();
            this.m_separtor = new System.Windows.Forms.GroupBox();
            this.m_helpProvider = new HelpProvider();
            this.m_buttonPanel.SuspendLayout();
            this.m_pagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_buttonPanel
            // 
            this.m_buttonPanel.Controls.Add(this.m_backButton);
            this.m_buttonPanel.Controls.Add(this.m_cancelButton);
            this.m_buttonPanel.Controls.Add(this.m_nextButton);
            resources.ApplyResources(this.m_buttonPanel, "m_buttonPanel");
            this.m_buttonPanel.Name = "m_buttonPanel";
            this.m_helpProvider.SetShowHelp(this.m_buttonPanel, ((bool)(resources.GetObject("m_buttonPanel.ShowHelp"))));
            // 
            // m_backButton
            // 
            resources.ApplyResources(this.m_backButton, "m_backButton");
            this.m_backButton.Name = "m_backButton";
            this.m_helpProvider.SetShowHelp(this.m_backButton, ((bool)(resources.GetObject("m_backButton.ShowHelp"))));
            this.m_backButton.Click += new System.EventHandler(this.BackButtonHandler);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_helpProvider.SetShowHelp(this.m_cancelButton, ((bool)(resources.GetObject("m_cancelButton.ShowHelp"))));
            this.m_cancelButton.Click += new System.EventHandler(this.CancelButtonHandler);
            // 
            // m_nextButton
            // 
            resources.ApplyResources(this.m_nextButton, "m_nextButton");
            this.m_nextButton.Name = "m_nextButton";
            this.m_helpProvider.SetShowHelp(this.m_nextButton, ((bool)(resources.GetObject("m_nextButton.ShowHelp"))));
            this.m_nextButton.Click += new System.EventHandler(this.NextButtonHandler);
            // 
            // m_pagePanel
            // 
            resources.ApplyResources(this.m_pagePanel, "m_pagePanel");
            this.m_pagePanel.Controls.Add(this.m_headerIcon);
            this.m_pagePanel.Controls.Add(this.m_headerTitle);
            this.m_pagePanel.Controls.Add(this.m_headerDescription);
            this.m_pagePanel.Name = "m_pagePanel";
            this.m_helpProvider.SetShowHelp(this.m_pagePanel, ((bool)(resources.GetObject("m_pagePanel.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            resources.ApplyResources(this.m_headerIcon, "m_headerIcon");
            this.m_headerIcon.BackColor = System.Drawing.Color.White;
            this.m_headerIcon.Name = "m_headerIcon";
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            this.m_headerIcon.TabStop = false;
            // 
            // m_headerTitle
            // 
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            this.m_headerTitle.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_headerTitle.Name = "m_headerTitle";
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            this.m_headerDescription.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_headerDescription.Name = "m_headerDescription";
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_separtor
            // 
            resources.ApplyResources(this.m_separtor, "m_separtor");
            this.m_separtor.Name = "m_separtor";
            this.m_helpProvider.SetShowHelp(this.m_separtor, ((bool)(resources.GetObject("m_separtor.ShowHelp"))));
            this.m_separtor.TabStop = false;
            // 
            // Wizard
            // 
            this.AcceptButton = this.m_nextButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_separtor);
            this.Controls.Add(this.m_pagePanel);
            this.Controls.Add(this.m_buttonPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Wizard";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Closed += new System.EventHandler(this.WizardClosedHandler);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WizardClosingHandler);
            this.Load += new System.EventHandler(this.WizardLoadHandler);
            this.m_buttonPanel.ResumeLayout(false);
            this.m_pagePanel.ResumeLayout(false);
            this.m_pagePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion

		protected void StepNext()
		{
			if(CurrentWizardPage != null)
			{
				WizardEventArgs wizardEventArgs =
					new WizardEventArgs(CurrentWizardPage);

				// The page's own handler runs before the public Next subscribers and sees the same
				// args, so a cancel from either one stops the step.
				CurrentWizardPage.OnNext(this, wizardEventArgs);
	
				if(Next!=null) Next(this, wizardEventArgs);

				if(!wizardEventArgs.Cancel)
				{
					// Hidden pages are skipped in the step direction; with no visible page left
					// the current page stays.
					WizardPage nextPage = CurrentWizardPage;
					do
					{
						nextPage = nextPage.NextPage;
					}
					while(nextPage != null && !nextPage.Visible);
					if(nextPage != null)
					{
						CurrentWizardPage = nextPage;
					}
						
					UpdateCurrentPage();
				}
			}
		}

		protected void StepBack()
		{
			if(CurrentWizardPage != null)
			{
				WizardEventArgs wizardEventArgs =
					new WizardEventArgs(CurrentWizardPage);

				CurrentWizardPage.OnBack(this, wizardEventArgs);

				if(Back!=null) Back(this, wizardEventArgs);

				if(!wizardEventArgs.Cancel)
				{
					// Hidden pages are skipped backwards, e.g. with A, B (hidden), C the step goes
					// from C to A; if no visible page lies before, the current page stays but the
					// buttons are still refreshed.
					WizardPage previousPage = CurrentWizardPage;
					do
					{
						previousPage = previousPage.PreviousPage;
					}
					while(previousPage != null && !previousPage.Visible);
					if(previousPage != null)
					{
						CurrentWizardPage = previousPage;
					}
                    UpdateCurrentPage();
				}
			}
		}

		private void SetButtons(bool isLastPage)
		{
			// The back caption is rewritten each time and only the next caption depends on the
			// position.
			m_backButton.Text = "< &Back";
			if (isLastPage)
			{
				m_nextButton.Text = "&Finish";
			}
			else
			{
				m_nextButton.Text = "&Next >";
			}
		}

		private void UpdateButtonStates()
		{
			if (CurrentWizardPage == null)
			{
				SetButtons (true);
				m_backButton.Enabled = false;
			}
			else
			{
				m_backButton.Enabled = (CurrentWizardPage.PreviousPage != null);
				SetButtons (CurrentWizardPage.NextPage == null);		
				// Next stays disabled until the page reports itself valid.
				m_nextButton.Enabled = CurrentWizardPage.IsValid;
			}
            // On the last page, or with no page, the error flag controls Cancel; on other pages
            // Cancel keeps whatever enabled state it had.
            if (CurrentWizardPage == null || CurrentWizardPage.NextPage == null)
            {
                if (!ExistError)
                {
                    m_cancelButton.Enabled = !HasWizardActionDone;
                }
                else 
                {
                    m_nextButton.Enabled = false;
                    m_cancelButton.Enabled = true;
                }
            }
        }

		private void UpdateCurrentPage()
		{
			WizardPage wizardPage = null;

			if(m_pagePanel.Controls.Count > 0)
			{
				wizardPage = m_pagePanel.Controls[0] as WizardPage;
			}

			
			// The first child of the panel is the page on display, so the page is swapped and
			// OnPageActive raised only when the current page has changed, not on every Refresh.
			if (wizardPage != CurrentWizardPage)
			{
				CurrentWizardPage.Wizard = this;
				m_pagePanel.SuspendLayout();
				CurrentWizardPage.Dock = DockStyle.Fill;
				// Clearing first keeps exactly one page in the panel, so the index-0 check above
				// always finds it.
				m_pagePanel.Controls.Clear();
				m_pagePanel.Controls.Add(CurrentWizardPage);
				CurrentWizardPage.Focus();
				m_pagePanel.ResumeLayout();

				WizardEventArgs wizardEventArgs =
					new WizardEventArgs(CurrentWizardPage);
				CurrentWizardPage.OnPageActive(this, wizardEventArgs);
			}

			UpdateButtonStates();
		}
        /// <summary>
        /// Indicate that something wrong happened during the Add/Remove task.
        /// </summary>
        protected bool ExistError
        {
            get { return existError; }
            set { existError = value; }
        }

		private void WizardLoadHandler(object sender, System.EventArgs args)
		{
			Refresh();
            if (WizardOpened != null)
                WizardOpened(this, new WizardEventArgs(CurrentWizardPage));
		}

		private void WizardClosedHandler(object sender, System.EventArgs args)
		{
            if (WizardClosed != null)
                WizardClosed(this, new WizardEventArgs(CurrentWizardPage));
			// Removing the page from the panel means it is not disposed together with the form.
			m_pagePanel.Controls.Clear();
		}

		private void WizardClosingHandler(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			WizardEventArgs wizardEventArgs =
				new WizardEventArgs(CurrentWizardPage);

            if (WizardClosing != null)
                WizardClosing(this, wizardEventArgs);

			// A veto from any WizardClosing subscriber is passed to the form, which then stays
			// open.
			if(wizardEventArgs.Cancel)
			{
				e.Cancel = true;
			}
		}

		private void BackButtonHandler(object sender, System.EventArgs args)
		{
			StepBack();
		}

		private void NextButtonHandler(object sender, System.EventArgs args)
		{
			// The last page has no NextPage, so the same button acts as Finish and calls the
			// overridable FinishButtonHandler.
			if(CurrentWizardPage.NextPage != null)
			{
				StepNext();
			}
			else
			{
				FinishButtonHandler (sender, args);
			}
		}

		private void CancelButtonHandler(object sender, System.EventArgs args)
		{
			WizardEventArgs wizardEventArgs =
				new WizardEventArgs(CurrentWizardPage);

            if (Cancel != null)
                Cancel(this, wizardEventArgs);

			if(!wizardEventArgs.Cancel)
			{
				// In a modal dialog, setting DialogResult closes the form by itself; a modeless
				// form must be closed explicitly.
				DialogResult = DialogResult.Cancel;
				if(!Modal) Close();
			}
			else
			{
				// None keeps a modal dialog open after the click.
				DialogResult = DialogResult.None;
			}
		}

		protected virtual void FinishButtonHandler(object sender, System.EventArgs args)
		{
			// The using block disposes the CursorSwitch, created with the wait cursor, as soon as
			// the Finish handlers and result setting are done.
			using(new CursorSwitch(this, Cursors.WaitCursor))
			{
				WizardEventArgs wizardEventArgs = 
					new WizardEventArgs(CurrentWizardPage);

                if (Finish != null)
                    Finish(this, wizardEventArgs);

				if(!wizardEventArgs.Cancel)
				{
					DialogResult = DialogResult.OK;
					if(!Modal) Close();
				}
				else
				{
					DialogResult = DialogResult.None;
				}
			}
		}

		/// <summary>
		/// Event-handler shaped overload that forwards to the public Refresh.
		/// </summary>
		private void Refresh(object sender, System.EventArgs args)
		{
			Refresh();
		}

		#endregion
	}
}
