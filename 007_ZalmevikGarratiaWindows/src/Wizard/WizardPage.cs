using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;

namespace Zalmevik.Garratia.Windows.Wizard 
{
	/// <summary>
	/// A page of the wizard with a header banner, linked to its previous and next pages.
	/// </summary>
    public class WizardPage : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private WizardPage m_nextPage = null;
		private WizardPage m_previousPage = null;

        /// <summary>
        /// Get/Set the wizard instance.
        /// The attach to which wizard instance this page belong.
        /// </summary>
        public Wizard Wizard = null;

        protected System.Windows.Forms.Panel panel3;
        protected System.Windows.Forms.Panel panel2;
        protected System.Windows.Forms.Label m_headerDescription;
        protected System.Windows.Forms.PictureBox m_headerIcon;
        protected System.Windows.Forms.Label m_headerTitle;
        protected System.Windows.Forms.Panel m_headerPanel;
        protected System.Windows.Forms.Panel m_mainPanel;
        protected System.Windows.Forms.HelpProvider m_helpProvider;

        /// <summary>
        /// Initialize a WizardPage instance.
        /// </summary>
        public WizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            // Set after InitializeComponent so the branding overrides the designer's black header
            // text.
            m_headerPanel.BackgroundImage = Branding.Resources.WizardPageTopBannerBitmap;
            m_headerTitle.ForeColor = Branding.Resources.WizardPageTopBannerFontColor;
            m_headerDescription.ForeColor = Branding.Resources.WizardPageTopBannerFontColor;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Title of the wizard page
		/// </summary>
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

		/// <summary>
		/// Description ot the wizard page
		/// </summary>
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

        /// <summary>
        /// Changed event is triggered when the page's state is changed. If the state of wizard page is changed, it will automatically make wizard refresh.
        /// </summary>
        public event System.EventHandler Changed = null;

        /// <summary>
        /// The 'Changed' event handler.
        /// </summary>
        protected virtual void OnChange(object sender, System.EventArgs e)
        {
            // If the the wizard page attach to the wizard instance, call the wizard's refresh method.
            if (Wizard != null)
            {
                // The wizard is refreshed even when no handler is subscribed to Changed.
                Wizard.Refresh();
            }

            if (Changed != null)
                Changed(sender, e);
        }

        /// <summary>
        /// Next event is triggered when Next button pressed. It can be use to display program specific interface (such as use Wizard.NextPage can obtain the next page the wizard to display , override this event , and Wizard.NextPage = new TestWizardPage ();).
        /// </summary>
        public event Wizard.WizardEventHandler Next = null;
        /// <summary>
        /// 用于响应 Next 事件触发后类的动作，在派生类中重载可获得更多控制。
        /// </summary>
        /// <param name="sender">触发此事件的 Wizard 类型参数</param>
        /// <param name="e">提供此事件数据的 Wizard.WizardEventArgs 类型参数</param>
        public virtual void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            if (Next != null) Next(sender, e);
        }
        /// <summary>
        /// Back 事件触发时做出响应，此事件触发后可以用于所制定的程序动作（如通过 Wizard.PreviousPage 确定要显示上一页皆可以通过覆盖此事件，重新给 Wizard.PreviousPage 赋值实现）。
        /// </summary>
        public event Wizard.WizardEventHandler Back = null;
        /// <summary>
        /// 用于响应 Back 事件触发后类的动作，在派生类中重载可获得更多控制
        /// </summary>
        /// <param name="sender">触发此事件的 Wizard 类型参数</param>
        /// <param name="e">提供此事件数据的 Wizard.WizardEventArgs 类型参数</param>
        protected internal virtual void OnBack(object sender, Wizard.WizardEventArgs e)
        {
            if (Back != null) Back(sender, e);
        }
        public event Wizard.WizardEventHandler PageActive = null;
        protected internal virtual void OnPageActive(object sender, Wizard.WizardEventArgs e)
        {
            if (PageActive != null)
                PageActive(sender, e);
        }
        public event Wizard.WizardEventHandler PageInactive = null;
        protected internal virtual void OnPageInactive(object sender, Wizard.WizardEventArgs e)
        {
            if (PageInactive != null)
                PageInactive(sender, e);
        }

		/// <summary>
		/// 获取或设置当前页相联系的下一页。
		/// 一旦设置此属性，会自动将下一页实例的上一页设置为当前实例（重载只读）。
		/// </summary>
		public virtual WizardPage NextPage
		{
			get
			{
				// Skips hidden pages. With A→B→C and B hidden, A.NextPage is C. It is null when no
				// visible page follows. Visible also reads false when a parent control is hidden.
				WizardPage v_page = m_nextPage;
				while (v_page != null && !v_page.Visible)
					v_page = v_page.m_nextPage;
				return v_page;
			}
			set
			{
				// Links the other page back to this one. The "!= this" check stops the two setters
				// from calling each other again. Setting null leaves the old next page's back link
				// in place.
				m_nextPage = value;
				if (m_nextPage != null && m_nextPage.m_previousPage != this)
					m_nextPage.PreviousPage = this;
			}
		}

		/// <summary>
		/// 获取或设置当前页相联系的上一页。
		/// 一旦设置此属性，会自动将上一页实例的下一页设置为当前实例（重载只读）。
		/// </summary>
		public virtual WizardPage PreviousPage
		{
			get
			{
				WizardPage v_page = m_previousPage;
				// Walks back past hidden pages, the same way NextPage walks forward.
				while (v_page != null && !v_page.Visible)
					v_page = v_page.m_previousPage;
				return v_page;
			}
			set
			{
				// Mirror of the NextPage setter. A null value does not clear the old page's
				// forward link.
				m_previousPage = value;
				if (m_previousPage != null && m_previousPage.m_nextPage != this)
					m_previousPage.NextPage = this;
			}
		}
        
		/// <summary>
		/// 获取一个值，确定一个类实例中的当前页面当前是否可用。
		/// </summary>
		public virtual Boolean IsValid
		{
			get
			{
				// Defaults to Enabled. Override this to add page-specific checks.
				return Enabled;
			}
		}
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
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
            this.m_headerDescription.AutoEllipsis = true;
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
            // $this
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
        #endregion

        /// <summary>
        /// Fills only the header parts that are still empty, and only at Load. Wizard must be
        /// assigned before the page first loads, and later changes to the wizard's header are not
        /// picked up.
        /// </summary>
        private void PageLoadHandler(object sender, EventArgs e)
        {
            //If the pictureBox is still empty and a Wizard has been assigned to this WizardPage the assign the HeaderIcon value
            if ((m_headerIcon.Image == null) && ((this.Wizard != null)))
            {
                m_headerIcon.Image = this.Wizard.HeaderIcon;
            }
            if ((this.m_headerTitle.Text.Length <= 0) && ((this.Wizard != null)))
            {
                m_headerTitle.Text = this.Wizard.Header;
            }
            if ((m_headerDescription.Text.Length <= 0) && ((this.Wizard != null)))
            {
                m_headerDescription.Text = this.Wizard.HeaderDescription;
            }
        }

        /// <summary>
        /// State changed handler for sub-pages
        /// </summary>
        protected virtual void StateChangedHandler(object sender, EventArgs e)
        {
            // Wire child controls' change events here so they raise Changed on this page and
            // refresh the wizard.
            this.OnChange(sender, e);
        }
	}
}
