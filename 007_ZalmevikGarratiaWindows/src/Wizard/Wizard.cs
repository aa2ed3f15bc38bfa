/*
 * A dialog form that walks the user through WizardPage objects chained by NextPage and
 * PreviousPage, and shows one page at a time in a panel above a row of Back, Next and Cancel
 * buttons. Showing the form starts from a chosen page or from FirstWizardPage. On Load, Refresh
 * places the current page and sets the buttons. Back and Next first call the page's OnBack or
 * OnNext and then the public event, and both get the same WizardEventArgs. A Cancel flag set there
 * stops the move. Hidden pages are skipped. Finish, Cancel and closing use the same Cancel flag to
 * keep the form open.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Zalmevik.Garratia.Core;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.Garratia.Windows.Wizard
{
    /// <summary>
    /// The form only hosts and sequences pages. Each page decides its own validity and neighbours
    /// through IsValid, NextPage and PreviousPage.
    /// </summary>
    public class Wizard : BaseForm
    {
        #region WizardEventArgs

        /// <summary>
        /// A single instance is passed to the page hook and then to the subscribers, so a later
        /// handler sees, and can overwrite, a Cancel set by an earlier one.
        /// </summary>
        public class WizardEventArgs : EventArgs
        {
            public WizardPage WizardPage;

            /// <summary>
            /// Set to true by a handler to veto the step, finish, cancel or close that raised the
            /// event.
            /// </summary>
            public bool Cancel = false;

            public WizardEventArgs(WizardPage wizardPage)
            {
                WizardPage = wizardPage;
            }

            public WizardEventArgs()
            {
            }
        }
        #endregion
     
        #region Event Handlers

        /// <summary>
        /// Shared signature of every wizard event, so the args can carry a Cancel flag back to the
        /// wizard.
        /// </summary>
        public delegate void WizardEventHandler(Object sender, WizardEventArgs args);

        /// <summary>
        /// Finish, Cancel, Next, Back and WizardClosing read args.Cancel after raising.
        /// WizardOpened and WizardClosed ignore it.
        /// </summary>
        public event WizardEventHandler Finish;
        public event WizardEventHandler Cancel;
        public event WizardEventHandler Next;
        public event WizardEventHandler Back;
        public event WizardEventHandler WizardOpened;
        public event WizardEventHandler WizardClosed;
        public event WizardEventHandler WizardClosing;
        #endregion

        #region Member Variables

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        
        /// <summary>
        /// Indicates that our input is not acceptable
        /// and the next button shouldn't be enabled 
        /// during a validation event
        /// </summary>
        private bool existError = false;

        /// <summary>
        /// Indicates that wizard is ending,
        /// Definition of "wizard is ending":
        /// 1. CM/AM is modified
        /// 2. Some actions (Add computer/package) are done by Deploy wizard
        /// In this case, cancel button should be disabled.
        /// </summary>
        protected bool HasWizardActionDone = false;

        /// <summary>
        /// The page being shown, or about to be shown. UpdateCurrentPage compares it with the page
        /// in the panel to decide whether to swap.
        /// </summary>
        public WizardPage CurrentWizardPage = null;

        /// <summary>
        /// The starting page used by the parameterless ShowWizard and ShowWizardDialog overloads.
        /// </summary>
        public WizardPage FirstWizardPage = null;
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
        #endregion

        #region CONSTRUCTORS AND DESTRUCTORS

        public Wizard()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public Wizard(string title)
            : this()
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
                if( components != null )
                    components.Dispose();
                // The header controls leave the control tree when the first page is placed, so
                // the form no longer disposes them itself.
                m_headerIcon.Dispose();
                m_headerTitle.Dispose();
                m_headerDescription.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion


        #region WIZARD PROPERTIES

        /// <summary>
        /// Maps straight to the form's caption text.
        /// </summary>
        public String Title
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

        /// <summary>
        /// The header is a title to be displayed on the WizardPage. 
        /// When the property HasHeader is set to true, this title will be
        /// displayed. On may override the the OnPageActive method in a WizardPage.
        /// If Wizard has hasHeader as true but one of its WizardPages
        /// has HasHeader as false, one can pass the header
        /// to the next page via the following lines in the OnPageActive
        /// of the WizardPage which has a false hasHeader
        /// this.Header = (String)PreviousPage.Header.Clone();
        /// </summary>
        /// <returns>String</returns>
        public String Header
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

        /// <summary>
        /// The paragraph below the header
        /// </summary>
        /// <returns>String</returns>
        public String HeaderDescription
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

        /// <summary>
        /// The icon to be shown in the right of header
        /// </summary>
        /// <returns>Image</returns>
        public Image HeaderIcon
        {
            // Read-only. The image comes from the form resources applied in InitializeComponent.
            get
            {
                return m_headerIcon.Image;
            }
        }
        #endregion

        #region WIZARD METHODS
        /// <summary>
        /// The page and the button states are brought up to date before the base repaint, so the
        /// repaint shows the current page.
        /// </summary>
        public override void Refresh()
        {
            UpdateCurrentPage();
            base.Refresh();
        }

        public virtual void ShowWizard()
        {
            ShowWizard(true); //by default, wizard is shown as modal
        }

        public virtual void ShowWizard(bool isModal)
        {
            ShowWizard(FirstWizardPage, isModal);
        }

        /// <summary>
        /// Starting at the given page, the loop follows NextPage past pages whose Visible is false.
        /// For example, with A hidden and B shown, B becomes current. If the chain runs out, the
        /// method returns without showing the form at all. When the dialog is modal, ShowDialog's
        /// result is discarded, so callers read DialogResult afterwards.
        /// </summary>
        public virtual void ShowWizard(WizardPage wizardPage, bool isModal)
        {
            CurrentWizardPage = wizardPage;
            //if page is NOT visible, show the next page
            while (CurrentWizardPage !=null && !CurrentWizardPage.Visible)
            {
                CurrentWizardPage = CurrentWizardPage.NextPage;
            }

            if (CurrentWizardPage == null)
            {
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

        public virtual DialogResult ShowWizardDialog()
        {
            return ShowWizardDialog(FirstWizardPage);
        }

        /// <summary>
        /// Sets the page exactly as given, without the visibility skip in ShowWizard, and returns
        /// ShowDialog's result.
        /// </summary>
        public virtual DialogResult ShowWizardDialog(WizardPage wizardPage)
        {
            CurrentWizardPage = wizardPage;
            return ShowDialog();
        }
        #endregion

        #region Private Functions

        /// <summary>
        /// Most layout and text come from the form resources. AcceptButton is Next, so Enter
        /// triggers Next or Finish. CancelButton is Cancel, so Escape triggers the cancel handler.
        /// The header controls start inside the page panel.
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

        /// <summary>
        /// This function is responsible for confirming the wizardPage (which should
        /// be updating the parent with the inputted values). It then targets
        /// the next page to be active
        /// </summary>
        protected void StepNext()
        {
            // Does nothing when no page is current.
            if (CurrentWizardPage != null)
            {
                WizardEventArgs args = new WizardEventArgs(CurrentWizardPage);
                // The page's own OnNext runs before external Next subscribers, so both can
                // validate or veto using the same args.
                CurrentWizardPage.OnNext(this, args);
                if (Next != null)
                {
                    Next(this, args);
                }
                if (!args.Cancel)
                {
                    // The step skips every hidden page in the chain; if none is visible
                    // the current page stays as it is.
                    WizardPage nextPage = CurrentWizardPage;
                    do
                    {
                        nextPage = nextPage.NextPage;
                    } while (nextPage != null && !nextPage.Visible);
                    if (nextPage != null)
                    {
                        CurrentWizardPage = nextPage;
                    }
                    // Runs even when the page did not change, so the buttons are refreshed either
                    // way.
                    UpdateCurrentPage();
                }
            }
        }

        /// <summary>
        /// This function will put the wizardPage to the previous one
        /// </summary>
        protected void StepBack()
        {
            // Mirrors StepNext, but walks PreviousPage and calls the page's OnBack.
            if (CurrentWizardPage != null)
            {
                WizardEventArgs args = new WizardEventArgs(CurrentWizardPage);
                CurrentWizardPage.OnBack(this, args);
                if (Back != null)
                {
                    Back(this, args);
                }
                if (!args.Cancel)
                {
                    WizardPage previousPage = CurrentWizardPage;
                    do
                    {
                        // Hidden pages are skipped backwards. If none is visible, the current page
                        // stays and only the buttons are refreshed.
                        previousPage = previousPage.PreviousPage;
                    } while (previousPage != null && !previousPage.Visible);
                    if (previousPage != null)
                    {
                        CurrentWizardPage = previousPage;
                    }
                    UpdateCurrentPage();
                }
            }
        }

        /// <summary>
        /// The captions are set in code on every update, overriding the resource text. The
        /// ampersand marks the access key.
        /// </summary>
        private void SetButtons(bool isLastPage)
        {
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

        /// <summary>
        /// Back is enabled only when a PreviousPage exists, and Next follows the page's IsValid.
        /// </summary>
        private void UpdateButtonStates()
        {
            if (CurrentWizardPage == null)
            {
                SetButtons(true);
                m_backButton.Enabled = false;
            }
            else
            {
                m_backButton.Enabled = (CurrentWizardPage.PreviousPage != null);
                SetButtons(CurrentWizardPage.NextPage == null);
                m_nextButton.Enabled = CurrentWizardPage.IsValid;
            }

            // Cancel is adjusted only on the last page, or when no page is current. On other pages
            // its enabled state is left as it was. With ExistError set, Next is disabled even if
            // the page is valid, and Cancel is re-enabled. Otherwise Cancel is disabled once
            // HasWizardActionDone is true.
            if ((CurrentWizardPage==null) || (CurrentWizardPage.NextPage==null))
            {
                if (ExistError)
                {
                   
                    m_nextButton.Enabled = false;
                    m_cancelButton.Enabled = true;
                }
                else
                {
                    m_cancelButton.Enabled = !HasWizardActionDone;
                }
            }         
        }

        /// <summary>
        /// Only the first control in the page panel is examined. Before the first placement that
        /// control is the header icon, so the cast yields null. The swap then clears the header
        /// controls out of the panel, which is why Dispose handles them separately.
        /// </summary>
        private void UpdateCurrentPage()
        {
            WizardPage visiblePage = null;

            if (m_pagePanel.Controls.Count > 0)
            {
                visiblePage = m_pagePanel.Controls[0] as WizardPage;
            }

            if (visiblePage != CurrentWizardPage)
            {
                CurrentWizardPage.Wizard = this;
                m_pagePanel.SuspendLayout();
                CurrentWizardPage.Dock = DockStyle.Fill;
                // Clearing the panel before adding the new page keeps exactly one page at index 0,
                // which the comparison above depends on.
                m_pagePanel.Controls.Clear();
                m_pagePanel.Controls.Add(CurrentWizardPage);
                CurrentWizardPage.Focus();
                m_pagePanel.ResumeLayout();
                // The old page is told it is inactive only after the new page is in the panel, and
                // the new page is activated last.
                if (visiblePage != null)
                {
                    visiblePage.OnPageInactive(this, new WizardEventArgs(visiblePage));
                }

                if (CurrentWizardPage != null)
                {
                    CurrentWizardPage.OnPageActive(this, new WizardEventArgs(CurrentWizardPage));
                }
            }
            UpdateButtonStates();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Derived wizards set this flag. UpdateButtonStates reads it only on the last page.
        /// </summary>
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

        #endregion
        #region Event Handlers

        private void WizardLoadHandler(object sender, System.EventArgs args)
        {
            // Refresh places CurrentWizardPage and sets the buttons before WizardOpened
            // subscribers see the page.
            Refresh();
            if (WizardOpened != null)
            {
                WizardOpened(this, new WizardEventArgs(CurrentWizardPage));
            }
            if (CurrentWizardPage != null)
            {
                CurrentWizardPage.OnPageActive(this, new WizardEventArgs(CurrentWizardPage));
            }
        }

        private void WizardClosedHandler(object sender, System.EventArgs args)
        {
            // The page is deactivated before WizardClosed subscribers run.
            if (CurrentWizardPage != null)
            {
                CurrentWizardPage.OnPageInactive(this, new WizardEventArgs(CurrentWizardPage));
            }
            if (WizardClosed != null)
            {
                WizardClosed(this, new WizardEventArgs(CurrentWizardPage));
            }
            // Controls.Clear removes the page without disposing it, so disposing the form later
            // does not dispose the page.
            m_pagePanel.Controls.Clear();
        }
        private void WizardClosingHandler(object sender, FormClosingEventArgs e)
        {
            WizardEventArgs a = new WizardEventArgs(CurrentWizardPage);
            if (WizardClosing != null)
            {
                WizardClosing(this, a);
            }
            // Resetting DialogResult to None together with e.Cancel keeps the form open. A
            // DialogResult left set would otherwise close a modal dialog again.
            if (a.Cancel)
            {
                this.DialogResult = DialogResult.None;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Move to previous WizardPage
        /// </summary>
        private void BackButtonHandler(object sender, System.EventArgs args)
        {
            StepBack();
        }
        /// <summary>
        /// Move to next WizardPage
        /// </summary>
        private void NextButtonHandler(object sender, System.EventArgs args)
        {
            // The same NextPage test that chose the button caption decides whether this click
            // steps forward or finishes.
            if (CurrentWizardPage.NextPage != null)
            {
                StepNext();
            }
            else
            {
                FinishButtonHandler(sender, args);
            }
        }

        /// <summary>
        /// Cancel Wizard
        /// </summary>
        private void CancelButtonHandler(object sender, System.EventArgs args)
        {
            // The Cancel button's DialogResult is Cancel, and WinForms assigns that to the form
            // before this Click handler runs.
            WizardEventArgs a = new WizardEventArgs(CurrentWizardPage);
            if (Cancel != null)
            {
                Cancel(this, a);
            }
            if (!a.Cancel)
            {
                this.DialogResult = DialogResult.Cancel;
                // A modal dialog closes once DialogResult is set. A modeless form must be closed
                // explicitly.
                if (!this.Modal)
                {
                    this.Close();
                }
            }
            else
            {
                // Overrides the result assigned by the button, so a vetoed cancel keeps a modal
                // dialog open.
                this.DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// indicate the wizard is done
        /// </summary>
        protected virtual void FinishButtonHandler(object sender, System.EventArgs args)
        {
            // Finish subscribers run inside a CursorSwitch scope that uses the wait cursor.
            using (new CursorSwitch(this, Cursors.WaitCursor))
            {
                WizardEventArgs a = new WizardEventArgs(CurrentWizardPage);
                if (Finish != null)
                {
                    Finish(this, a);
                }
                if (!a.Cancel)
                {
                    // Setting OK ends a modal dialog. The modeless case closes below.
                    this.DialogResult = DialogResult.OK;
                    if (!this.Modal)
                    {
                        this.Close();
                    }
                }
                else
                {
                    // A vetoed finish leaves the form open, with no result set.
                    this.DialogResult = DialogResult.None;
                }
            }
        }

        /// <summary>
        /// refresh the Wizard
        /// </summary>
        private void Refresh(Object sender, System.EventArgs args)
        {
            // An event-handler-shaped overload that forwards to the Refresh override, so it can be
            // attached to any EventHandler event.
            Refresh();
        }

        #endregion

    }
}
