using System;
using System.Windows.Forms;
using System.ComponentModel;

using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase
{
	/// <summary>
	/// Base Wizard class, the framework of wizard process.
	/// </summary>
	public class Wizard : System.Windows.Forms.Form
	{
		/// <summary>
		/// WizardBase arguments passed when events fire, to describe the event
		/// </summary>
		public class WizardEventArgs : EventArgs
		{
            /// <summary>
            /// Page the event refers to. It can be null when the wizard has no current page.
            /// </summary>
            public WizardPage WizardPage;

			//the subclass wizard can use this to halt actions being done in this event
			public bool Cancel = false;

			public WizardEventArgs(WizardPage wizardPage)
			{
				WizardPage = wizardPage;
			}

            public WizardEventArgs()
            {

            }
		}

        /// <summary>
        /// Databound Wizard Events are Finish, Cancel, Back and Next ONLY
        /// </summary>
        public delegate void WizardEventHandler(object sender, WizardEventArgs args);

		/// <summary>
		/// Asks for wizard to close. Subclasses must fire this delegate when the wizard is complete
		/// or cancelled. The delegator details is WizardEventHandler delegate.
		/// </summary>
        public event WizardEventHandler Finish = delegate {};

		/// <summary>
		/// Asks for wizard to cancel. Wizard SHOULD NOT close when this is sent. Fire Close only when 
		/// you want the wizard to close. Subclasses must fire this delegate when the wizard is complete
		/// or cancelled. The delegator details is WizardEventHandler delegate.
		/// </summary>
        public event WizardEventHandler Cancel = delegate {};

		/// <summary>
		/// Asks for wizardBase to advance current page to the next page. Fire ShowPage() after this when
		/// you are ready for the UI to switch pages. The delegator details is WizardEventHandler delegate.
		/// </summary>
        public event WizardEventHandler Next = delegate { };

		/// <summary>
		/// Asks for wizard to back current page to the previous page. Fire ShowPage() after this when
		/// you are ready for the UI to switch pages. The delegator details is WizardEventHandler delegate.
		/// </summary>
        public event WizardEventHandler Back = delegate { };

        /// <summary>
        /// Fires when the wizard is opened.  The delegator details is WizardEventHandler delegate.
        /// </summary>
        public event WizardEventHandler WizardOpened = delegate { };

        /// <summary>
        /// Fires when the wizard is closed.  The delegator details is WizardEventHandler delegate.
        /// </summary>
        public event WizardEventHandler WizardClosed = delegate { };

        /// <summary>
        /// Fires when the wizard is closing.  The delegator details is WizardEventHandler delegate.
        /// </summary>
        public event WizardEventHandler WizardClosing = delegate { };


        private Panel m_buttonPanel;

        private Panel m_pagePanel;
        private GroupBox m_separtor;
        private Button m_cancelButton;
        private Button m_backButton;
        private Button m_nextButton;

        protected Label m_headerDescription;
        protected Label m_headerTitle;
        protected PictureBox m_headerIcon;
        protected HelpProvider m_helpProvider;
	
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// When set, the last page allows only Cancel, regardless of HasWizardActionDone.
		/// </summary>
		private bool existError = false;
		/// <summary>
		/// The indicator whether the wizardBase has done some operation.
		/// </summary>
		protected bool HasWizardActionDone = false;

		/// <summary>
		/// The current page shown in the wizard
		/// </summary>
		public WizardPage CurrentWizardPage = null;

		/// <summary>
		/// The first page shown in the wizard
		/// </summary>
		public WizardPage FirstWizardPage = null;

		public Wizard()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Convenience constructor sets Title.
		/// </summary>
		public Wizard(string title):this()
		{
			Title = title;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			get { return Text; }
			set { Text = value; }
		}

		public string Header
		{
			get { return m_headerTitle.Text; }
			set { m_headerTitle.Text = value; }
		}

		public string HeaderDescription
		{
			get { return m_headerDescription.Text; }
			set { m_headerDescription.Text = value; }
		}

		public System.Drawing.Image HeaderIcon
		{
			get { return m_headerIcon.Image; }
		}

        /// <summary>
        /// Places CurrentWizardPage in the panel before repainting. Calling Refresh after changing
        /// CurrentWizardPage switches the page shown.
        /// </summary>
        public override void Refresh()
        {
            UpdateCurrentPage();
            base.Refresh();
        }

        /// <summary>
        /// Shows the wizardBase as a modal dialog window. Returns when the window is closed.  The default page will 
        /// be shown.  This method handles Wizard and WizardPage event cancel flags.
        /// </summary>
        public virtual void ShowWizard()
        {
            ShowWizard(true);
        }

        /// <summary>
        /// Shows the wizardBase as a modal dialog window. Returns when the window is closed.  The default page will 
        /// be shown.  This method handles Wizard and WizardPage event cancel flags.
        /// </summary>
        /// <param name="isModal">true to show wizardBase as a modal dialog</param>
        public virtual void ShowWizard(bool isModal)
        {
            ShowWizard(FirstWizardPage, isModal);
        }

        /// <summary>
        /// Shows the wizardBase as a modal dialog window. Returns when the window is closed.  The specified WizardPage will 
        /// be shown.  This method handles Wizard and WizardPage event cancel flags.
        /// </summary>
        /// <param name="wizardPage">the WizardPage to show in the wizardBase</param>
        /// <param name="isModal">true to show the wizardBase as a modal dialog</param>
        public virtual void ShowWizard(WizardPage wizardPage, bool isModal)
        {
            // Start at the given page and advance past hidden pages until a visible one is found.
            CurrentWizardPage = wizardPage;

            // Skip all pages where Visible == false
            while (CurrentWizardPage != null && !CurrentWizardPage.Visible)
            {
                CurrentWizardPage = CurrentWizardPage.NextPage;
            }

            // Returns without showing anything, and the caller gets no indication that nothing was
            // shown.
            if (CurrentWizardPage == null)
            {
                // No visible pages.  That's a bug.
                return;
            }

            if (isModal)
            {
                ShowDialog();
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// Shows the wizardBase as a modal dialog window and then returns a custom DialogResult.  
        /// The default page will be shown.  This method handles Wizard and WizardPage event cancel flags.
        /// </summary>
        public virtual DialogResult ShowWizardDialog()
        {
            return ShowWizardDialog(FirstWizardPage);
        }

        /// <summary>
        /// Shows the wizardBase as a modal dialog window and then returns a custom DialogResult.  
        /// The specified WizardPage will be shown.  This method handles Wizard and WizardPage event cancel flags.
        /// </summary>
        /// <param name="wizardPage">the WizardPage to show in the wizardBase</param>
        public virtual DialogResult ShowWizardDialog(WizardPage wizardPage)
        {
            // Unlike ShowWizard, this does not skip invisible pages. It returns whatever
            // DialogResult the button handlers set.
            CurrentWizardPage = wizardPage;
            return ShowDialog();
        }

        #region initialize component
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
            this.m_helpProvider = new System.Windows.Forms.HelpProvider();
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
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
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

        #endregion initialize component

	    /// <summary>
		/// Convenience method that fires Next event and then updates the current page if the Next event is not cancelled
		/// </summary>
		protected void StepNext()
		{
			if (CurrentWizardPage != null)
			{
				WizardEventArgs args = new WizardEventArgs(CurrentWizardPage);

				CurrentWizardPage.OnNext(this, args);
                // The page's own OnNext runs before the wizard's Next subscribers, and all of them
                // share one args object. Any of them can set Cancel, and a later handler sees that
                // value and can overwrite it.
                Next(this, args);

				if (!args.Cancel)
				{
                    // Advance at least once, then keep skipping pages whose Visible is false. The
                    // loop stops on the first visible page; when the chain runs out the current
                    // page stays.
                    WizardPage nextPage = CurrentWizardPage;
                    do
                    {
                        // Show the next visible wizard page
                        nextPage = nextPage.NextPage;

                    } while (nextPage != null && !(nextPage.Visible));
                    if (nextPage != null)
                    {
                        CurrentWizardPage = nextPage;
                    }

				    UpdateCurrentPage();
				}
			}
		}

		/// <summary>
		/// Convenience method that fires Back event and then updates the current page if the Back event is not cancelled.
		/// </summary>
		protected void StepBack()
		{
			if (CurrentWizardPage != null)
			{
				WizardEventArgs args = new WizardEventArgs(CurrentWizardPage);

				CurrentWizardPage.OnBack(this, args);

                Back(this, args);

				if (!args.Cancel)
				{
                    // Same walk as StepNext but backward along PreviousPage. Hidden pages are
                    // skipped, and the current page stays when none is left.
                    WizardPage previousPage = CurrentWizardPage;
                    do
                    {
                        // Show the previous visible wizard page
                        previousPage = previousPage.PreviousPage;

                    } while (previousPage != null && !(previousPage.Visible));
                    if (previousPage != null)
                    {
                        CurrentWizardPage = previousPage;
                    }

                    UpdateCurrentPage();
                }
			}
		}
	
		private void SetButtons(bool isLastPage)
		{
			m_backButton.Text = "< &Previous";
			
			if(isLastPage) 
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
                this.SetButtons(true);
                m_backButton.Enabled = false;
			}
			else
			{
				// Back is enabled whenever a previous page exists, whether or not it is visible.
				m_backButton.Enabled = (CurrentWizardPage.PreviousPage != null);

                // A page counts as last only when NextPage is null. Visibility of the following
                // pages is not considered for the Finish label.
                this.SetButtons(CurrentWizardPage.NextPage == null);

				// If the current page is invalid, don't allow access to the next page
				m_nextButton.Enabled = CurrentWizardPage.IsValid;
			}

			// On the last page, or with no page, Cancel is disabled once an action has been done.
			// After an error, Finish is disabled and Cancel is enabled again, so closing is the
			// only way out.
			if(CurrentWizardPage == null || (null == CurrentWizardPage.NextPage))
			{
				// disable the cancel button if the installation operation is doing.
				if(!this.ExistError)
				{
					m_cancelButton.Enabled = !this.HasWizardActionDone;
				}
				else
				{
					m_nextButton.Enabled=false;
					m_cancelButton.Enabled = true;
				}
			}
		}

		private void UpdateCurrentPage()
		{
			WizardPage oldPage = null;

			if (m_pagePanel.Controls.Count > 0)
			{
				// "as" yields null when the first control in the panel is not a WizardPage. In
				// that case no OnPageInactive is sent for it.
				oldPage = (m_pagePanel.Controls[0] as WizardPage);
			}

			// don't change pages if the current page is front and back.
			if (oldPage != CurrentWizardPage)
			{

				// The back-reference is set before the page is added or activated, so its
				// activation handlers can reach the wizard.
				CurrentWizardPage.Wizard = this;

				// suspend layout on the pagePanel, we're going to change the controls
				m_pagePanel.SuspendLayout();

				CurrentWizardPage.Dock = DockStyle.Fill;
				// Clear removes the old page without disposing it, so the same instance can be
				// added again when navigating back.
				m_pagePanel.Controls.Clear();
				m_pagePanel.Controls.Add(CurrentWizardPage);
			
				// make sure the page is focused so tabbing will start from the first
				// control in the page.
				CurrentWizardPage.Focus();

				// resume the layout.  It now shows the new page.
				m_pagePanel.ResumeLayout();

				// these events need to get fired for any cleanup, update, etc.
				if(oldPage != null)
				{
					// The old page is deactivated only after the new page is already in the panel,
					// and always before the new page is activated.
					oldPage.OnPageInactive(this, new WizardEventArgs(oldPage));
				}
				if (CurrentWizardPage != null)
				{
					CurrentWizardPage.OnPageActive(this, new WizardEventArgs(CurrentWizardPage));
				}
			}

			UpdateButtonStates();
		}

		protected bool ExistError
		{
			get
			{
				return existError;
			}
			set
			{
				existError = value;
			}
		}

		private void WizardLoadHandler(object sender, EventArgs args)
		{
			// Refresh places the first page before WizardOpened fires, so subscribers see it
			// already shown.
			Refresh();
			WizardOpened(this, new WizardEventArgs(CurrentWizardPage));
			
			if (CurrentWizardPage != null)
			{
				CurrentWizardPage.OnPageActive(this, new WizardEventArgs(CurrentWizardPage));
			}
		}

		private void WizardClosedHandler(object sender, EventArgs args)
		{
			if (CurrentWizardPage != null)
			{
				CurrentWizardPage.OnPageInactive(this, new WizardEventArgs(CurrentWizardPage));
			}
			WizardClosed(this, new WizardEventArgs(CurrentWizardPage));

			// Detaching the last page on close keeps it from being disposed along with the form's
			// child controls.
			m_pagePanel.Controls.Clear();		
		}

		private void WizardClosingHandler(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
            WizardEventArgs args = new WizardEventArgs(CurrentWizardPage);
            WizardClosing(this, args);
			if (args.Cancel)
			{
				this.DialogResult = DialogResult.None;//Don't use RetryCancel because this only takes effect when Cancel button clicked.

				//This time the close event is canceled. Because the form is just closing
				//so it cannot be cancelled by setting flag Cancel of it's event argument (Set cancel=true doesn't work).
				//We have to set flag "Cancel" of the FormClosingEventArgs.
				//Remember that don't cancel form closing by set flag "Cancel" of WizardEventArgs.
				e.Cancel = true;
			}
		}


		private void BackButtonHandler(object sender, EventArgs args)
		{
			StepBack();
		}

		private void NextButtonHandler(object sender, EventArgs args)
		{
            // On the last page the Next button acts as Finish, so the finish path can be reached
            // from here.
            if (CurrentWizardPage.NextPage != null)
                StepNext();
            else
                FinishButtonHandler(sender, args);
		}

		private void CancelButtonHandler(object sender, EventArgs args)
		{
			WizardEventArgs wizardEventArgs = new WizardEventArgs(CurrentWizardPage);
            Cancel(this, wizardEventArgs);
			if (!wizardEventArgs.Cancel)
			{
				// The button's designer DialogResult is Cancel. Resetting it to None on a veto
				// keeps a modal dialog open.
				DialogResult = DialogResult.Cancel;
			}
			else
			{
				DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// This method can be overrided by subclass wizard.
		/// </summary>
		protected virtual void FinishButtonHandler(object sender, EventArgs args)
		{
            // The using block disposes the cursor switch even if a Finish handler throws.
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                WizardEventArgs wizardEventArgs = new WizardEventArgs(CurrentWizardPage);
                Finish(this, wizardEventArgs);
                if (!wizardEventArgs.Cancel)
                {
                    // Setting DialogResult on a modal form ends ShowDialog with that value. None
                    // leaves the dialog open.
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    DialogResult = DialogResult.None;
                }
            }
		}

		/// <summary>
		/// Delegate callback for refreshing the page controls.
		/// </summary>
		private void Refresh(object sender, EventArgs args)
		{
			Refresh();
		}
	}
}
