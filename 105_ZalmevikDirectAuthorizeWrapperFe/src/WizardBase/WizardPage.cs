/*
 * A Windows Forms base control for wizard pages: a white header strip shows a title and icon, and
 * the main panel holds each page's content. Pages chain to one another through NextPage and
 * PreviousPage, and setting either link also sets the matching back link on the other page. The
 * virtual On* methods raise the page's events, and OnChange also redraws the owning wizard.
 * ProgressEventArgs carries progress updates as a status text, an absolute value, a range or an
 * increment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App.WizardBase
{
	/// <summary>
	/// Summary description for WizardPage.
	/// </summary>
	public class WizardPage : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		protected System.Windows.Forms.Panel m_mainPanel;
		protected System.Windows.Forms.HelpProvider m_helpProvider;
		protected System.Windows.Forms.Panel panel3;
		protected System.Windows.Forms.PictureBox m_headerIcon;
		protected System.Windows.Forms.Label m_headerTitle;
		protected System.Windows.Forms.Panel m_headerPanel;
		public Wizard Wizard;

		private WizardPage m_nextPage = null;
		private WizardPage m_previousPage = null;

		/// <summary>
		/// Each event starts with an empty handler, so raising it with no subscribers does nothing.
		/// </summary>
		public event EventHandler Changed = new EventHandler(delegate(object e, EventArgs i) { });
		public event Wizard.WizardEventHandler Next = new Wizard.WizardEventHandler(delegate(object e, Wizard.WizardEventArgs i) { });
		public event Wizard.WizardEventHandler Back = new Wizard.WizardEventHandler(delegate(object e, Wizard.WizardEventArgs i) { });
		public event Wizard.WizardEventHandler PageActive = new Wizard.WizardEventHandler(delegate(object e, Wizard.WizardEventArgs i) { });
		public event Wizard.WizardEventHandler PageInactive = new Wizard.WizardEventHandler(delegate(object e, Wizard.WizardEventArgs i) { });

		public WizardPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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
			}
			base.Dispose( disposing );
		}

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
		/// Redraws the owning wizard, if one is set, before raising Changed.
		/// </summary>
		protected virtual void OnChange(object sender, EventArgs e)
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

		public virtual void OnNext(object sender, Wizard.WizardEventArgs e)
		{
			if (Next != null)
			{
				Next(sender, e);
			}
		}

		protected internal virtual void OnBack(object sender, Wizard.WizardEventArgs e)
		{
			if(Back != null)
			{
				Back(sender, e);
			}
		}

		protected internal virtual void OnPageActive(object sender, Wizard.WizardEventArgs e)
		{
			if(PageActive != null)
			{
				PageActive(sender, e);
			}
		}

		protected internal virtual void OnPageInactive(object sender, Wizard.WizardEventArgs e)
		{
			if(PageInactive != null)
			{
				PageInactive(sender, e);
			}
		}

		/// <summary>
		/// Hidden pages are skipped. For example, with A linked to B and B linked to C, if B is
		/// hidden then A.NextPage returns C. The result is null when every later page is hidden or
		/// none is linked.
		/// </summary>
		public virtual WizardPage NextPage
		{
			get
			{
				WizardPage retVal = m_nextPage;
				while (retVal != null && !retVal.Visible)
				{
					retVal = retVal.m_nextPage;
				}
				return retVal;
			}
			set
			{
				m_nextPage = value;
				// Setting the other page's link calls back into this setter, but the check ends
				// the recursion once both links agree.
				if (m_nextPage != null && m_nextPage.m_previousPage != this)
				{
					m_nextPage.PreviousPage = this;
				}
			}
		}

		public virtual WizardPage PreviousPage
		{
			get
			{
				WizardPage retVal = m_previousPage;
				while (retVal != null && !retVal.Visible)
				{
					retVal = retVal.m_previousPage;
				}
				return retVal;
			}
			set
			{
				m_previousPage = value;
				// The mirror of the NextPage setter: the check stops the two setters from calling
				// each other without end.
				if (m_previousPage != null && m_previousPage.m_nextPage != this)
				{
					m_previousPage.NextPage = this;
				}
			}
		}

		/// <summary>
		/// By default a page counts as valid while it is enabled, and subclasses can override this.
		/// </summary>
		public virtual bool IsValid
		{
			get
			{
				return this.Enabled;
			}
		}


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
			this.m_headerTitle = new System.Windows.Forms.Label();
			this.m_headerIcon = new System.Windows.Forms.PictureBox();
			this.panel3.SuspendLayout();
			this.m_headerPanel.SuspendLayout();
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
			this.panel3.ForeColor = System.Drawing.SystemColors.ControlText;
			this.panel3.Name = "panel3";
			this.m_helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
			// 
			// m_headerPanel
			// 
			resources.ApplyResources(this.m_headerPanel, "m_headerPanel");
			this.m_headerPanel.BackColor = System.Drawing.Color.White;
			this.m_headerPanel.Controls.Add(this.m_headerTitle);
			this.m_headerPanel.Controls.Add(this.m_headerIcon);
			this.m_headerPanel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_headerPanel.Name = "m_headerPanel";
			this.m_helpProvider.SetShowHelp(this.m_headerPanel, ((bool)(resources.GetObject("m_headerPanel.ShowHelp"))));
			// 
			// m_headerTitle
			// 
			resources.ApplyResources(this.m_headerTitle, "m_headerTitle");
			this.m_headerTitle.BackColor = System.Drawing.Color.Transparent;
			this.m_headerTitle.ForeColor = System.Drawing.Color.FromArgb(19, 112, 171);
			this.m_headerTitle.Name = "m_headerTitle";
			this.m_helpProvider.SetShowHelp(this.m_headerTitle, ((bool)(resources.GetObject("m_headerTitle.ShowHelp"))));
			// 
			// m_headerIcon
			// 
			resources.ApplyResources(this.m_headerIcon, "m_headerIcon");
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
			((System.ComponentModel.ISupportInitialize)(this.m_headerIcon)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Fills in the header from the wizard only when the page has not set its own icon or
		/// title, so values set on the page take priority.
		/// </summary>
		private void PageLoadHandler(object sender, EventArgs e)
		{
			if (m_headerIcon.Image == null && this.Wizard != null)
			{
				m_headerIcon.Image = this.Wizard.HeaderIcon;
			}
			if (m_headerTitle.Text.Length == 0 && this.Wizard != null)
			{
				m_headerTitle.Text = this.Wizard.Header;
			}
		}

		/// <summary>
		/// Subclasses can hook child-control change events here so that the changes flow through
		/// OnChange.
		/// </summary>
		protected virtual void StateChangedHandler(object sender, EventArgs e)
		{
			OnChange(sender, e);
		}
	}

	public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);

	public class ProgressEventArgs : EventArgs
	{
		public int Maximum = 0;
		public int Minimum = 0;
		public bool IsIncrement = false;
		public string Status = null;
		/// <summary>
		/// A Value of -1 means no absolute progress value was given.
		/// </summary>
		public int Value = -1;

		/// <summary>
		/// With no arguments, the instance is marked as a plain increment step.
		/// </summary>
		public ProgressEventArgs()
		{
			IsIncrement = true;
		}

		public ProgressEventArgs(string status)
		{
			Status = status;
		}

		public ProgressEventArgs(int progress)
		{
			Value = progress;
		}

		public ProgressEventArgs(string status, int progress)
		{
			Status = status;
			Value = progress;
		}

		public ProgressEventArgs(string status, bool isIncrement)
		{
			IsIncrement = isIncrement;
			Status = status;
		}

		/// <summary>
		/// Sets only the range, so Value stays -1 and Status stays null.
		/// </summary>
		public ProgressEventArgs(int minimum, int maximum)
		{
			Minimum = minimum;
			Maximum = maximum;
		}


		/// <summary>
		/// Created on first use and then shared: every call to Increment returns this same object.
		/// </summary>
		static ProgressEventArgs m_gIncrement = null;
		public static ProgressEventArgs Increment
		{
			get
			{
				if (m_gIncrement == null)
				{
					m_gIncrement = new ProgressEventArgs();
				}
				return m_gIncrement;
			}
		}
	}
}

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
	public enum ActionType
	{
		Add,
		Remove
	}
}
