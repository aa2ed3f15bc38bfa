/*
 * Provides the base page of a wizard: a header with title, description and icon above a main panel
 * that derived pages fill. Pages form a two-way chain through NextPage and PreviousPage, and both
 * getters skip hidden pages, so navigation passes over steps that are not visible. The owning
 * Wizard, set through a public field, is refreshed when a page reports a change and supplies the
 * default header text and icon when the page loads. OnNext, OnBack and OnPageActive only forward
 * to subscribers of the matching events.
 */
using System;
using Branding = Zalmevik.Garratia.Windows.Branding;
using System.Drawing;
using System.Windows.Forms;
namespace Zalmevik.DirectControl.Util.UI
{
    public class WizardPage : UserControl
    {
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Raw links of the page chain. The NextPage and PreviousPage getters start from these but
        /// skip hidden pages, so a getter can return a different page than the field holds.
        /// </summary>
        private WizardPage m_nextPage;
        private WizardPage m_previousPage;
        protected System.Windows.Forms.Panel panel3;
        protected System.Windows.Forms.Panel panel2;
        protected System.Windows.Forms.Label m_headerDescription;
        protected System.Windows.Forms.PictureBox m_headerIcon;
        protected System.Windows.Forms.Label m_headerTitle;
        protected System.Windows.Forms.Panel m_headerPanel;
        /// <summary>
        /// Owner of this page. It may be null, in which case change notifications do not refresh a
        /// wizard and the header defaults are not applied on load.
        /// </summary>
        public Wizard Wizard;
        protected System.Windows.Forms.Panel m_mainPanel;
        protected System.Windows.Forms.HelpProvider m_helpProvider;
        public WizardPage()
        {
            // This must run first, because the header controls and the help provider are only
            // created here; the branding and help assignments below would otherwise hit null
            // fields.
            InitializeComponent();
            m_headerPanel.BackgroundImage = Branding.Resources.WizardPageTopBannerBitmap;
            m_headerTitle.ForeColor = Branding.Resources.WizardPageTopBannerFontColor;
            m_headerDescription.ForeColor = Branding.Resources.WizardPageTopBannerFontColor;
            m_helpProvider.HelpNamespace = Help.HelpPath;
            // Help for the page opens as a topic in the file named by Help.HelpPath.
            m_helpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Override methods of Control
        public string Title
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
        public string Description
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
        public event System.EventHandler Changed;
        /// <summary>
        /// Refreshes the owning wizard, if there is one, before raising Changed; sender and
        /// arguments reach subscribers unchanged.
        /// </summary>
        protected virtual void OnChange(object sender, System.EventArgs e)
        {
            if (this.Wizard != null)
            {
                this.Wizard.Refresh();
            }
            if (Changed != null)
            {
                Changed(sender, e);
            }
        }
        #endregion
        #region Wizard control event handling methods.
        public event Wizard.WizardEventHandler Next;
        /// <summary>
        /// Only forwards to Next subscribers, so overrides can run their own steps before or after
        /// calling this base version.
        /// </summary>
        public virtual void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            if (Next != null)
            {
                Next(sender, e);
            }
        }
        public event Wizard.WizardEventHandler Back;
        internal virtual void OnBack(object sender, Wizard.WizardEventArgs e)
        {
            if (Back != null)
            {
                Back(sender, e);
            }
        }
        public event Wizard.WizardEventHandler PageActive;
        internal virtual void OnPageActive(object sender, Wizard.WizardEventArgs e)
        {
            if (PageActive != null)
            {
                PageActive(sender, e);
            }
        }
        #endregion
        #region Wizard page logical chain property
        public virtual WizardPage NextPage
        {
            get
            {
                // Walks the raw links forward until it finds a visible page or reaches the end.
                // Example: with A, B, C chained and B hidden, A.NextPage returns C; if C is also
                // hidden, it returns null.
                WizardPage page = m_nextPage;
                while ((page != null) && (!page.Visible))
                {
                    page = page.m_nextPage;
                }
                return page;
            }
            set
            {
                // Also links the new page back to this one. The guard ends the mutual recursion:
                // A.NextPage = B sets B.PreviousPage = A, whose setter sees that A already points
                // at B and stops. Assigning null clears only this side, and the old next page
                // keeps its back link.
                m_nextPage = value;
                if ((m_nextPage != null) && (m_nextPage.m_previousPage != this))
                {
                    m_nextPage.PreviousPage = this;
                }
            }
        }
        public virtual WizardPage PreviousPage
        {
            get
            {
                // Same walk as NextPage but backwards: it returns the nearest visible earlier page
                // or null.
                WizardPage page = m_previousPage;
                while ((page != null) && (!page.Visible))
                {
                    page = page.m_previousPage;
                }
                return page;
            }
            set
            {
                // Mirror of the NextPage setter; it sets the reverse link and relies on the same
                // check to stop recursing.
                m_previousPage = value;
                if ((m_previousPage != null) && (m_previousPage.m_nextPage != this))
                {
                    m_previousPage.NextPage = this;
                }
            }
        }
        /// <summary>
        /// The base page is always valid; derived pages override this with their own rule.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return true;
            }
        }
        #endregion
        #region Component Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardPage));
            this.m_mainPanel = new System.Windows.Forms.Panel();
            this.m_helpProvider = new System.Windows.Forms.HelpProvider();
            this.panel3 = new System.Windows.Forms.Panel();
            this.m_headerPanel = new System.Windows.Forms.Panel();
            this.m_headerDescription = new System.Windows.Forms.Label();
            this.m_headerTitle = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.m_headerIcon = new System.Windows.Forms.PictureBox();
            this.panel3.SuspendLayout();
            this.m_headerPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // m_mainPanel
            // 
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_mainPanel.Name = "m_mainPanel";
            this.m_helpProvider.SetShowHelp(this.m_mainPanel, ((bool)(resources.GetObject("m_mainPanel.ShowHelp"))));
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.BackColor = System.Drawing.SystemColors.Control;
            this.panel3.Controls.Add(this.m_headerPanel);
            this.panel3.Controls.Add(this.panel2);
            this.panel3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panel3.Name = "panel3";
            this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
            // 
            // m_headerPanel
            // 
            resources.ApplyResources(this.m_headerPanel, "m_headerPanel");
            this.m_headerPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_headerPanel.Controls.Add(this.m_headerDescription);
            this.m_headerPanel.Controls.Add(this.m_headerTitle);
            this.m_headerPanel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.m_headerPanel.Name = "m_headerPanel";
            this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
            // 
            // m_headerDescription
            // 
            resources.ApplyResources(this.m_headerDescription, "m_headerDescription");
            this.m_headerDescription.BackColor = System.Drawing.Color.Transparent;
            this.m_headerDescription.ForeColor = System.Drawing.Color.Black;
            this.m_headerDescription.Name = "m_headerDescription";
            this.m_helpProvider.SetShowHelp(this.m_headerDescription, ((bool)(resources.GetObject("m_headerDescription.ShowHelp"))));
            // 
            // m_headerTitle
            // 
            resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
            this.m_headerTitle.BackColor = System.Drawing.Color.Transparent;
            this.m_headerTitle.ForeColor = System.Drawing.Color.Black;
            this.m_headerTitle.Name = "m_headerTitle";
            this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.m_headerIcon);
            this.panel2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.panel2.Name = "panel2";
            this.m_helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // m_headerIcon
            // 
            resources.ApplyResources(this.m_headerIcon, "m_headerIcon");
            this.m_headerIcon.BackColor = System.Drawing.Color.Transparent;
            this.m_headerIcon.Name = "m_headerIcon";
            this.m_helpProvider.SetShowHelp(this.m_headerIcon, ((bool)(resources.GetObject("m_headerIcon.ShowHelp"))));
            this.m_headerIcon.TabStop = false;
            // 
            // WizardPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.m_mainPanel);
            this.Name = "WizardPage";
            this.m_helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.PageLoadHandler);
            this.panel3.ResumeLayout(false);
            this.m_headerPanel.ResumeLayout(false);
            this.m_headerPanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
            this.ResumeLayout(false);

        }
        private void PageLoadHandler(object sender, EventArgs e)
        {
            // Runs on Load and fills only the header parts that are still empty, so values set
            // earlier win. The Wizard field must be set before the page loads for these defaults
            // to apply.
            if ((m_headerIcon.Image == null) && (Wizard != null))
            {
                m_headerIcon.Image = Wizard.HeaderIcon;
            }
            if ((m_headerTitle.Text.Length <= 0) && (Wizard != null))
            {
                m_headerTitle.Text = Wizard.Header;
            }
            if ((m_headerDescription.Text.Length <= 0) && (Wizard != null))
            {
                m_headerDescription.Text = Wizard.HeaderDescription;
            }
        }

        #endregion
        #region default event handlers
        /// <summary>
        /// Derived pages can attach this to their controls' change events so that each edit goes
        /// through OnChange.
        /// </summary>
        protected virtual void StateChangedHandler(object sender, System.EventArgs e)
        {
            OnChange(sender, e);
        }
        #endregion
    }
}
