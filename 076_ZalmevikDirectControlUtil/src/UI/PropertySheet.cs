using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util.UI
{
    /// <summary>
    /// Summary description for PropertySheet.
    /// </summary>
    public class PropertySheet : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button m_btnOk;
        private System.Windows.Forms.Button m_btnCancel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// List of PropertyPages in the sheet.
        /// </summary>
        protected List<PropertyPage> m_pages;

        /// <summary>
        /// List of PropertyPages with changed data.
        /// </summary>
        protected List<PropertyPage> m_pendingPages;

        /// <summary>
        /// Tab control that holds all property pages.
        /// </summary>
        protected TabControl m_tabControl;

        /// <summary>
        /// Apply button.
        /// </summary>
        protected Button m_btnApply;

        /// <summary>
        /// Image list that holds icons from property pages.
        /// </summary>
        protected ImageList m_iconList;

        /// <summary>
        /// Pages must be added before Show or ShowDialog, because CreatePages builds the tabs only
        /// at that point.
        /// </summary>
        protected internal PropertySheet()
        {
			InitializeComponent();
            m_pages = new List<PropertyPage>();	// list of property pages in the sheet
            m_pendingPages = new List<PropertyPage>();  // list of property pages with changed data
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
        /// Activate or deactivate apply button.
        /// </summary>
        /// <param name="active">true to activate and false to deactivate.</param>
        public void ActivateApplyButton(bool active)
        {
			// Apply stays enabled while any page is pending, so one page cannot switch it off
			// while another still has unapplied changes.
			m_btnApply.Enabled = active || m_pendingPages.Count > 0;
        }

        /// <summary>
        /// Add a page to property sheet.
        /// </summary>
        /// <param name="page">Property page to be added.</param>
		public void AddPage(PropertyPage page)
        {
            m_pages.Add(page);
            // Adding the same page twice lists it twice and subscribes twice. The Contains check
            // below still keeps it once in the pending list.
            page.PageContentChanged += new EventHandler(PageContentChangedHandler);
        }

        /// <summary>
        /// Event handler for when a property page content is changed.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event arguments.</param>
        private void PageContentChangedHandler(object sender, EventArgs e)
        {
            PropertyPage page = (PropertyPage)sender;
            // Repeated change events from one page leave a single pending entry.
            if (!m_pendingPages.Contains(page))
            {
                m_pendingPages.Add(page); // add page with changed data to a list of pages that have changed data
            }
        }

        /// <summary>
        /// Show the property sheet.
        /// </summary>
        /// <param name="owner">Owner of the dialog.</param>
        public void Show(IWin32Window owner)
        {
            // CreatePages clears the tabs first, so showing again rebuilds them instead of
            // duplicating them.
            CreatePages(); // prepare the pages before displaying them
            if (owner==null)
            {
                // NOTE: we can call Show() without parentHandle as we are running in the MMC process context
                StartPosition = FormStartPosition.CenterScreen;
                // Modeless: this returns at once and the form is not disposed here.
                Show();
            }
            else
            {
                StartPosition = FormStartPosition.CenterParent;
                Show(owner);
            }
        }

        /// <summary>
        /// Display the form as dialog.
        /// </summary>
        /// <param name="owner">Parent form/window.</param>
        /// <returns>Dialog result.</returns>
        public DialogResult ShowDialog(IWin32Window owner)
        {
            DialogResult result = DialogResult.None;
            CreatePages(); // prepare the pages before displaying them
            if (owner == null)
            {
                StartPosition = FormStartPosition.CenterScreen;
                result = ShowDialog();
                // The form is disposed once the dialog closes, so a second ShowDialog call would
                // throw ObjectDisposedException.
                Dispose();
            }
            else
            {
                StartPosition = FormStartPosition.CenterParent;
                result = base.ShowDialog(owner);
                Dispose();
            }
            return result;
        }

        /// <summary>
        /// Create property pages.
        /// </summary>
        private void CreatePages()
        {
            // Icons are cleared with the tabs so that keys rebuilt below cannot clash with those
            // of an earlier build.
            m_tabControl.TabPages.Clear();
            m_iconList.Images.Clear();

            // Create a tab page for each property page and add it to tab control
            foreach (PropertyPage page in m_pages)
            {
                // The back-reference lets a page reach ActivateApplyButton.
                page.PropertySheet = this;
                page.Dock = DockStyle.Fill;
                TabPage tabPage = new TabPage(page.Title);
                tabPage.Controls.Add(page);
                m_tabControl.TabPages.Add(tabPage);
                if (page.Icon!=null)
                {
                    // The key is the 1-based tab position after the Add, so the third tab gets
                    // "3". Pages without an icon use no key, and their tab shows no image.
                    string key = m_tabControl.TabPages.Count.ToString();
                    m_iconList.Images.Add(key, page.Icon);
                    tabPage.ImageKey = key;
                }
            }
        }

        /// <summary>
        /// Send Apply event to all changed pages.
        /// </summary>
        /// <returns>True if all pages verified and applied data successfully, false 
        /// if one of the page failed to verify or apply provided data.</returns>
        protected bool SendApplyToAll()
        {
            // Send Apply event to all PropertyPages
            foreach (PropertyPage page in m_pages)
            {
                // Pages never loaded are skipped and stay in the pending list.
                if (page.PageLoaded) // active and loaded the data
                {
                    Trace.Verbose("{0}: On apply/ok, validating data...", page.GetType().FullName);
                    if (page.InternalValidateData())
                    {
                        Trace.Verbose("{0}: On apply/ok, validation succeeded, applying data...", page.GetType().FullName);
                        // A failed apply keeps the page pending, but the loop goes on to later
                        // pages, and the method can still return true.
                        if (page.InternalApplyData()) // page applied changes successfully
                        {
                            Trace.Verbose("{0}: On apply/ok, apply succeeded", page.GetType().FullName);
                            m_pendingPages.Remove(page); // no longer pending
                        }
                        else
                        {
                            Trace.Verbose("{0}: On apply/ok, apply failed", page.GetType().FullName);
                        }
                    }
                    else
                    {
                        Trace.Verbose("{0}: On apply/ok, validation failed", page.GetType().FullName);
                        // Stops at the first page that fails validation. Later pages are neither
                        // validated nor applied, and earlier ones stay applied.
                        return false;
                    }
                }
            }
            return true;
        }

		#region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertySheet));
            this.m_tabControl = new System.Windows.Forms.TabControl();
            this.m_iconList = new System.Windows.Forms.ImageList(this.components);
            this.m_btnOk = new System.Windows.Forms.Button();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.m_btnApply = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_tabControl
            // 
            this.m_tabControl.ImageList = this.m_iconList;
            resources.ApplyResources(this.m_tabControl, "m_tabControl");
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            // 
            // m_iconList
            // 
            this.m_iconList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            resources.ApplyResources(this.m_iconList, "m_iconList");
            this.m_iconList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // m_btnOk
            // 
            resources.ApplyResources(this.m_btnOk, "m_btnOk");
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // m_btnApply
            // 
            resources.ApplyResources(this.m_btnApply, "m_btnApply");
            this.m_btnApply.Name = "m_btnApply";
            this.m_btnApply.Click += new System.EventHandler(this.m_btnApply_Click);
            // 
            // PropertySheet
            // 
            this.AcceptButton = this.m_btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.Controls.Add(this.m_btnApply);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOk);
            this.Controls.Add(this.m_tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertySheet";
            this.ResumeLayout(false);
        }
		#endregion

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            TabPage tabPage = m_tabControl.SelectedTab;
            // Relies on CreatePages having added the page as the tab's first control.
            PropertyPage page = tabPage != null && tabPage.Controls.Count>0 ? 
                (tabPage.Controls[0] as PropertyPage) : 
                null;
            if (page != null)
            {
                page.RequestHelp(hevent);
            }
            // The page is asked first, then base raises HelpRequested to other subscribers.
            base.OnHelpRequested(hevent);
        }

        private void m_btnOk_Click(object sender, EventArgs e)
        {
            // Send "Apply" event if the button is not disabled yet
            if (m_btnApply.Enabled)
            {
                if (SendApplyToAll())
                {
                    // On false the dialog stays open so the user can correct the page.
                    DialogResult = DialogResult.OK;
                    Close();
                }
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Cancel button event handler.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event arguments.</param>
        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            // Pending changes are dropped without applying. DialogResult.Cancel comes from the
            // button's designer setting.
            Close();
        }

        /// <summary>
        /// Apply button event handler.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Event arguments.</param>
        private void m_btnApply_Click(object sender, EventArgs e)
        {
            if (SendApplyToAll())
            {
                // The button is disabled only on success, so after a failure Apply can be retried.
                m_btnApply.Enabled = false;
            }
        }
    }
}
