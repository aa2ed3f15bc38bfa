/*
 * Hosts PropertyPage controls as tabs in a fixed dialog with OK, Cancel and Apply buttons. Pages
 * are collected by AddPage and become tabs only when Show or ShowDialog calls CreatePages.
 * CreatePages also gives each page a back-reference to this sheet, which the page uses to load its
 * data on Load and to enable Apply. OK and Apply validate and then apply every loaded page in list
 * order; OK and Cancel then ask the loaded pages to release their resources before the form
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;


namespace Zalmevik.Garratia.Windows.PropertyPage
{
    /// <summary>
    /// This class is used to create the TabControl style property sheet
    /// </summary>
    public class PropertySheet : BaseForm
    {
        /// <summary>
        /// The property page container
        /// </summary>
        protected List<PropertyPage> m_pages = null;

        /// <summary>
        /// Each tab contains exactly one control, the page itself, and OnHelpRequested relies on
        /// that by reading Controls[0].
        /// </summary>
        protected TabControl m_tabControl;

        private Button m_btnOk;

        private Button m_btnCancel;

        /// <summary>
        /// The apply button. To be control is hidden to outside the assembly
        /// </summary>
        protected Button m_btnApply;

        /// <summary>
        /// Icons are keyed by the tab's position string, so this list is rebuilt together with the
        /// tabs.
        /// </summary>
        protected ImageList m_iconList;

        /// <summary>
        /// Required by designer
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Create a new instance of PropertySheet
        /// </summary>
        protected internal PropertySheet()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.m_pages = new System.Collections.Generic.List<PropertyPage>();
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
        /// Pages whose sheet reference is set reach this method through ActivateApply. The OK
        /// handler reads the resulting Enabled state to decide whether an apply is still pending.
        /// </summary>
        public void ActivateApplyButton(bool active)
        {
            this.m_btnApply.Enabled = active;
        }

        /// <summary>
        /// Adds a property page to the property sheet, doesn't support propPageSheet so far
        /// </summary>
        /// <param name="page"></param>
        public void AddPage(PropertyPage page)
        {
            // The page only appears once Show or ShowDialog rebuilds the tabs.
            this.m_pages.Add(page);
        }

        /// <summary>
        /// Modeless display; unlike ShowDialog, the form is not disposed here.
        /// </summary>
        public void Show(IWin32Window owner)
        {
            // create the pages
            this.CreatePages();

            //
            // Use the passed parent as an owner and center the sheet
            //
            if (owner == null)
            {
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                // Resolves to the parameterless Form.Show, not this overload, so there is no
                // recursion.
                this.Show();
            }
            else
            {
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                base.Show(owner);
            }
        }

        /// <summary>
        /// The form is disposed after the modal loop returns, so the same instance cannot be shown
        /// a second time.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialog(IWin32Window owner)
        {
            DialogResult ret = DialogResult.None;

            // create the pages
            this.CreatePages();

            //
            // Use the passed parent as an owner and center the sheet
            //
            if (owner == null)
            {
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                // Resolves to Form.ShowDialog() because this class's overload requires an
                // argument.
                ret = this.ShowDialog();
                this.Dispose();
            }
            else
            {
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                ret = base.ShowDialog(owner);
                this.Dispose();
            }

            return ret;
        }

        /// <summary>
        /// Clearing tabs and icons first means repeated calls rebuild the tabs instead of
        /// duplicating them.
        /// </summary>
        private void CreatePages()
        {
            this.m_tabControl.TabPages.Clear();
            this.m_iconList.Images.Clear();

            // add each page
            foreach (PropertyPage page in this.m_pages)
            {
                // change the page parent
                page.PropertySheet = this;

                // force the page to fit
                page.Dock = DockStyle.Fill;

                // create the tab page
                TabPage tab = new TabPage(page.Title);
                tab.Controls.Add(page);

                // add the tabpage to the control
                m_tabControl.TabPages.Add(tab);

                // add the page icon (if applicable)
                if (page.Icon != null)
                {
                    // Uses the tab count after this tab has been added, so the third tab gets key
                    // "3" and each key stays unique.
                    string key = m_tabControl.TabPages.Count.ToString();
                    this.m_iconList.Images.Add(key, page.Icon);
                    tab.ImageKey = key;
                }
            }
        }

        /// <summary>
        /// Pages whose Load never fired are skipped. The loop stops at the first failure, leaving
        /// earlier pages applied. For example, with loaded pages A, B and C, if B fails validation
        /// then A has already applied, B and C are not applied, and the method returns false.
        /// </summary>
        protected bool SendApplyToAll()
        {
            // notify all the sub-pages that an apply is coming
            foreach (PropertyPage page in m_pages)
            {
                // only send apply to those pages which have 
                // data laoded

                if (page.PageLoaded)
                {
                    if (!page.InternalValidateData())
                    {
                        return false;
                    }

                    if (!page.InternalApplyData())
                    {
                        return false;
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Unlike SendApplyToAll, this does not stop on a failure. It keeps disposing the remaining
        /// loaded pages and returns false if any one of them failed.
        /// </summary>
        protected bool SendDisposeToAll()
        {
            // notify all the loaded sub-pages to dispose their resources
            bool bRet = true;
            foreach (PropertyPage page in m_pages)
            {
                if (page.PageLoaded)
                {
                    bool lret = page.InternalDisposeResources();

                    if (!lret)
                    {
                        bRet = false;
                        Log.Verbose("PropertySheet::SendDisposeToAll():: PropertyPage {0} failed to dispose, this may produce leakage. However, this method is" +
                            " called when closing property sheet. We can do nothing to recover the diposed resources.simply continue the" +
                            " remaining disposal and let the propertySheet closed.", page.GetType().ToString());
                    }
                }
            }
            return bRet;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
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
            this.m_tabControl.Location = new System.Drawing.Point(6, 8);
            this.m_tabControl.Name = "m_tabControl";
            this.m_tabControl.SelectedIndex = 0;
            this.m_tabControl.Size = new System.Drawing.Size(386, 400);
            this.m_tabControl.TabIndex = 0;
            // 
            // m_iconList
            // 
            this.m_iconList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.m_iconList.ImageSize = new System.Drawing.Size(16, 16);
            this.m_iconList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // m_btnOk
            // 
            this.m_btnOk.Location = new System.Drawing.Point(156, 416);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(75, 23);
            this.m_btnOk.TabIndex = 1;
            this.m_btnOk.Text = "OK";
            this.m_btnOk.Click += new System.EventHandler(this.m_btnOk_Click);
            // 
            // m_btnCancel
            // 
            this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btnCancel.Location = new System.Drawing.Point(236, 416);
            this.m_btnCancel.Name = "m_btnCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 2;
            this.m_btnCancel.Text = "Cancel";
            this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
            // 
            // m_btnApply
            // 
            this.m_btnApply.Enabled = false;
            this.m_btnApply.Location = new System.Drawing.Point(316, 416);
            this.m_btnApply.Name = "m_btnApply";
            this.m_btnApply.Size = new System.Drawing.Size(75, 23);
            this.m_btnApply.TabIndex = 3;
            this.m_btnApply.Text = "&Apply";
            this.m_btnApply.Click += new System.EventHandler(this.m_btnApply_Click);
            // 
            // PropertySheet
            // 
            this.AcceptButton = this.m_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btnCancel;
            this.ClientSize = new System.Drawing.Size(398, 445);
            this.Controls.Add(this.m_btnApply);
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_btnOk);
            this.Controls.Add(this.m_tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertySheet";
            this.Text = "Properties";
            this.ResumeLayout(false);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            TabPage page = this.m_tabControl.SelectedTab;
            // Anything other than a PropertyPage in the first slot yields null, so help is simply
            // not forwarded.
            PropertyPage pp = (page != null && page.Controls.Count > 0) ? page.Controls[0] as PropertyPage : null;
            if (pp != null)
                pp.RequestHelp(hevent);

            base.OnHelpRequested(hevent);
        }

        /// <summary>
        /// When Apply is disabled, nothing is pending and the sheet closes at once. If applying
        /// fails, the sheet stays open and no page is disposed.
        /// </summary>
        private void m_btnOk_Click(object sender, EventArgs e)
        {
            // if we need to apply, do it
            if (this.m_btnApply.Enabled)
            {
                if (this.SendApplyToAll())
                {
                    this.SendDisposeToAll();
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            // no apply needed, so dispose the pages and close the dialog
            else
            {
                this.SendDisposeToAll();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Closes without applying. The Cancel result comes from the button's DialogResult
        /// property.
        /// </summary>
        private void m_btnCancel_Click(object sender, EventArgs e)
        {
            this.SendDisposeToAll();
            this.Close();
        }

        /// <summary>
        /// The button is disabled only after every loaded page has applied successfully, so a
        /// failed apply leaves it enabled for a retry.
        /// </summary>
        private void m_btnApply_Click(object sender, EventArgs e)
        {
            if (SendApplyToAll())
            {
                m_btnApply.Enabled = false;
            }
        }
    }
    
}
