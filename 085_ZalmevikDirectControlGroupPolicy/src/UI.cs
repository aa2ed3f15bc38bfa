/*
 * Provides the group-policy property dialog UI. PolicyPage wraps a template page with Not
 * Configured, Enabled and Disabled radio buttons: it reads the state from a registry key on load
 * and writes it back on apply. BlankPage forwards load, validate and apply to a plain property
 * page. PropertyPages collects pages and opens them in a modal PropertySheet, which can swap pages
 * in place while it is shown. ErrorDialog lists numbered errors and reports the line of the
 * selected one. TemplateExplainPage shows read-only text taken from an XML element.
 */
using System;
using System.Resources;
using System.ComponentModel;
using Zalmevik.Garratia.Windows;
using System.Drawing;
using SysDraw = System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.API;
using System.Xml;
using Zalmevik.DirectControl.Util.UI;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.UI;
using System.Collections.Generic;
using Zalmevik.Cloud.Mobile.ProxyClient;
using MessageBox = Zalmevik.DirectControl.Util.MessageBox;
using PropertyPage = Zalmevik.DirectControl.GroupPolicy.API.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    /// <summary>
    /// Hosts a template page inside panelPage and puts the policy-state radio buttons above it; the
    /// template page is only validated while Enabled is checked.
    /// </summary>
    public class PolicyPage : BasePage
    {
        private Label label;
        private RadioButton radDisabled;
        private RadioButton radEnabled;
        private RadioButton radNotConfig;
        private Label labName;
        private PictureBox picture;
        private Label m_supportedLabel;
        private Panel panelPage;
        /// <summary>
        /// State last read by LoadData or written by ApplyData; the radio handler uses it to decide
        /// whether enabling reloads stored values or starts from a reset page.
        /// </summary>
        private PolicyState m_policyState;
        TemplatePolicy m_policy;
        TemplatePage m_templatePage;

        /// <summary>
        /// All three radio buttons share radButtons_CheckedChanged, so one handler reacts to every
        /// state switch.
        /// </summary>
        void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PolicyPage));
            this.panelPage = new System.Windows.Forms.Panel();
            this.label = new System.Windows.Forms.Label();
            this.radDisabled = new System.Windows.Forms.RadioButton();
            this.radEnabled = new System.Windows.Forms.RadioButton();
            this.radNotConfig = new System.Windows.Forms.RadioButton();
            this.labName = new System.Windows.Forms.Label();
            this.picture = new System.Windows.Forms.PictureBox();
            this.m_supportedLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            this.SuspendLayout();
            // 
            // panelPage
            // 
            resources.ApplyResources(this.panelPage, "panelPage");
            this.panelPage.Name = "panelPage";
            // 
            // label
            // 
            resources.ApplyResources(this.label, "label");
            this.label.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label.Name = "label";
            // 
            // radDisabled
            // 
            resources.ApplyResources(this.radDisabled, "radDisabled");
            this.radDisabled.Name = "radDisabled";
            this.radDisabled.TabStop = true;
            this.radDisabled.CheckedChanged += new System.EventHandler(this.radButtons_CheckedChanged);
            // 
            // radEnabled
            // 
            resources.ApplyResources(this.radEnabled, "radEnabled");
            this.radEnabled.Name = "radEnabled";
            this.radEnabled.TabStop = true;
            this.radEnabled.CheckedChanged += new System.EventHandler(this.radButtons_CheckedChanged);
            // 
            // radNotConfig
            // 
            resources.ApplyResources(this.radNotConfig, "radNotConfig");
            this.radNotConfig.Name = "radNotConfig";
            this.radNotConfig.TabStop = true;
            this.radNotConfig.CheckedChanged += new System.EventHandler(this.radButtons_CheckedChanged);
            // 
            // labName
            // 
            resources.ApplyResources(this.labName, "labName");
            this.labName.Name = "labName";
            this.labName.UseMnemonic = false;
            // 
            // picture
            // 
            resources.ApplyResources(this.picture, "picture");
            this.picture.Name = "picture";
            this.picture.TabStop = false;
            // 
            // m_supportedLabel
            // 
            resources.ApplyResources(this.m_supportedLabel, "m_supportedLabel");
            this.m_supportedLabel.Name = "m_supportedLabel";
            this.m_supportedLabel.UseMnemonic = false;
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.m_supportedLabel);
            this.Controls.Add(this.label);
            this.Controls.Add(this.radDisabled);
            this.Controls.Add(this.radEnabled);
            this.Controls.Add(this.radNotConfig);
            this.Controls.Add(this.labName);
            this.Controls.Add(this.picture);
            this.Controls.Add(this.panelPage);
            this.Name = "PolicyPage";
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// InitializeComponent must run first, because the lines below write into the labels and
        /// the panel it creates.
        /// </summary>
        public PolicyPage(TemplatePage page, TemplatePolicy policy, RegistryKey regKey, GpeInformation gpe)
            : base(page, regKey, gpe)
        {
            InitializeComponent();

            m_templatePage = page;
            // When Supported is null or empty, the label keeps the text from the resources.
            if (!string.IsNullOrEmpty(page.Supported))
                m_supportedLabel.Text = String.Format("Supported on:    {0}", page.Supported);
            m_policy = policy;
            Title = m_templatePage.Title;

            labName.Text = policy.Title;

            // Set up the template page:

            m_templatePage.Dock = DockStyle.Fill;
            // The template page fills panelPage, so it resizes with this page.
            panelPage.Controls.Add(m_templatePage);
        }

        /// <summary>
        /// Setting a radio button fires radButtons_CheckedChanged; m_policyState is stored first,
        /// so an Enabled state makes the handler load the template page from the registry rather
        /// than reset it.
        /// </summary>
        protected override bool LoadData()
        {
            // Load the group policy information sent by GPME:

            m_policyState = m_policy.GetState(m_regKey);

            // A state outside these three cases leaves the radio buttons as they were.
            switch (m_policyState)
            {
                case PolicyState.NotConfigured:
                    radNotConfig.Checked = true;
                    break;
                case PolicyState.Enabled:
                    radEnabled.Checked = true;
                    break;
                case PolicyState.Disabled:
                    radDisabled.Checked = true;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Only an ApplicationException is turned into a warning and a false result; other
        /// exceptions pass to the caller.
        /// </summary>
        protected override bool ValidateData()
        {
            try
            {
                if (radEnabled.Checked)
                {
                    return m_templatePage.ValidateData(m_regKey);
                }
                else
                    return true;
            }
            catch (ApplicationException e)
            {
                MessageBox.ShowWarning(Strings.Get("WarnValidationFailed", e.Message));
                return false;
            }
        }

        /// <summary>
        /// Any exception from the state write, the template apply or the base apply shows one save
        /// error and returns false.
        /// </summary>
        protected override bool ApplyData()
        {
            // Save the group policy information to GPME:
            bool ok = true;
            try
            {
                // NotConfigured is the fallback when neither Enabled nor Disabled is checked.
                PolicyState state = PolicyState.NotConfigured;
                if (radEnabled.Checked)
                    state = PolicyState.Enabled;
                else if (radDisabled.Checked)
                    state = PolicyState.Disabled;

                m_policy.SetState(state, m_regKey);
                // The stored state is updated before the template page applies, so switching back
                // to Enabled later reloads from the registry.
                m_policyState = state;

                // The template page receives the new state so it can write or skip its own values
                // to match it.
                m_templatePage.ApplyData(m_regKey, state);
                ok = base.ApplyData();
            }
            catch (Exception e)
            {
                MessageBox.ShowError(Strings.Get("ErrorSaveSetting"), e);
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Both the button being unchecked and the one being checked raise this event; only the
        /// checked sender drives the template page, so it is refreshed once per switch.
        /// </summary>
        private void radButtons_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                RadioButton btn = sender as RadioButton;

                if (btn != null && btn.Checked)
                {
                    if (radNotConfig.Checked || radDisabled.Checked)
                    {
                        m_templatePage.Refresh(false);
                    }
                    else if (radEnabled.Checked)
                    {
                        // If the stored state is already Enabled, the saved values are reloaded.
                        // Otherwise Refresh(true) enables the page without stored data.
                        if (m_policyState == PolicyState.Enabled)
                        {
                            m_templatePage.LoadData(m_regKey);
                        }
                        else
                        {
                            m_templatePage.Refresh(true);
                        }
                    }
                }
                // ContentChanged runs for every event, the unchecked button included.
                ContentChanged(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(Strings.Get("ErrorLoadSetting"), ex);
            }
        }
    }

    /// <summary>
    /// Wraps a property page that has no policy state, forwarding each step to it with the same
    /// registry key.
    /// </summary>
    public class BlankPage : BasePage
    {
        private Panel panelPage;

        API.PropertyPage m_page;

        void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BlankPage));
            this.panelPage = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panelPage
            // 
            resources.ApplyResources(this.panelPage, "panelPage");
            this.panelPage.Name = "panelPage";
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panelPage);
            this.Name = "BlankPage";
            this.ResumeLayout(false);

        }

        public BlankPage(API.PropertyPage page, RegistryKey regKey, GpeInformation gpe)
            : base(page, regKey, gpe)
        {
            InitializeComponent();

            m_page = page;

            Title = page.Title;

            // The wrapped page is placed in panelPage, and that panel is part of this page's
            // controls.
            panelPage.Controls.Add(page);
        }

        protected override bool LoadData()
        {
            m_page.LoadData(m_regKey);
            return true;
        }

        protected override bool ValidateData()
        {
            return m_page.ValidateData(m_regKey);
        }


        /// <summary>
        /// The wrapped page writes first and the base result is returned. Unlike PolicyPage,
        /// exceptions are not caught here.
        /// </summary>
        protected override bool ApplyData()
        {
            m_page.ApplyData(m_regKey);

            return base.ApplyData();
        }
    }

    /// <summary>
    /// Keeps the pages for one dialog and opens them in a PropertySheet; m_pages is inherited and
    /// refilled by AddPage and UpdatePages.
    /// </summary>
    public class PropertyPages : Zalmevik.DirectControl.Util.UI.PropertyPages
    {
        private PropertySheet m_propSheet;
        private string m_title;
        private IntPtr m_nodeId;
        private IntPtr m_itemId;
        private IWin32Window m_owner;

        public event SwitchPropertiesEventHandler SwitchProperties;

        public PropertyPages(IWin32Window owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Before Show, the value is only stored and used as the caption when the sheet is created;
        /// while showing, the caption changes at once.
        /// </summary>
        public string Title
        {
            set
            {
                m_title = value;
                if (Showing)
                {
                    m_propSheet.Text = m_title;
                }
            }
        }

        public IntPtr NodeId
        {
            get
            {
                return m_nodeId;
            }
            set
            {
                m_nodeId = value;
            }
        }

        public IntPtr ItemId
        {
            get
            {
                return m_itemId;
            }
            set
            {
                m_itemId = value;
            }
        }

        /// <summary>
        /// True from Show until the sheet's FormClosed handler clears m_propSheet.
        /// </summary>
        public bool Showing
        {
            get
            {
                return m_propSheet != null;
            }
        }

        /// <summary>
        /// Gives the page a back-reference so it can ask for previous or next policy navigation.
        /// </summary>
        public void AddPage(BasePage page)
        {
            page.PropertyPages = this;
            m_pages.Add(page);
        }

        /// <summary>
        /// Does nothing unless the sheet is showing. The list is replaced and the sheet reuses its
        /// existing tabs for the new pages.
        /// </summary>
        public void UpdatePages(List<BasePage> pages)
        {
            if (m_propSheet != null)
            {
                m_pages.Clear();
                foreach (BasePage page in pages)
                {
                    page.PropertyPages = this;
                    m_pages.Add(page);
                }

                m_propSheet.UpdatePages(pages);
            }
        }

        /// <summary>
        /// Returns false when no sheet is open, otherwise the sheet's apply result.
        /// </summary>
        public bool PerformApply()
        {
            return ( m_propSheet != null ) && m_propSheet.PerformApply();
        }

        /// <summary>
        /// ShowDialog blocks until the sheet closes, and the close handler then empties m_pages, so
        /// pages must be added again before another Show.
        /// </summary>
        public override void Show()
        {
            m_propSheet = new PropertySheet();
            m_propSheet.HelpButton = false;
            m_propSheet.FormClosed += m_propSheet_FormClosed;

            m_propSheet.Text = m_title;
            foreach (Zalmevik.DirectControl.Util.UI.PropertyPage page in m_pages)
                m_propSheet.AddPage(page);

            m_propSheet.ShowDialog(m_owner);
        }

        public void Activate()
        {
            m_propSheet.Activate();
        }

        public void Close()
        {
            m_propSheet.Close();
        }

        /// <summary>
        /// Raises SwitchProperties with false for previous; GoToNextPolicy passes true. Nothing
        /// happens without subscribers.
        /// </summary>
        internal void GoToPreviousPolicy()
        {
            if (SwitchProperties != null)
            {
                SwitchProperties(this, false);
            }
        }

        internal void GoToNextPolicy()
        {
            if (SwitchProperties != null)
            {
                SwitchProperties(this, true);
            }
        }

        /// <summary>
        /// Forwards the flags to every page currently held.
        /// </summary>
        public void EnableNextPreviousButtons(bool enableNext, bool enablePrev)
        {
            foreach (BasePage page in m_pages)
            {
                page.EnableNextPreviousButtons(enableNext, enablePrev);
            }
        }

        /// <summary>
        /// Clearing m_propSheet makes Showing false and PerformApply return false.
        /// </summary>
        void m_propSheet_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_propSheet = null;

            // Clear pages, since the pages reference us now, and
            // could easily introduce a circular reference.

            m_pages.Clear();
        }
    }

    /// <summary>
    /// Adds in-place page replacement and an explicit apply to the shared property sheet.
    /// </summary>
    class PropertySheet : Zalmevik.DirectControl.Util.UI.PropertySheet
    {
        internal PropertySheet()
        {
        }

        /// <summary>
        /// Reuses an existing tab. The page's icon is stored under the tab's ImageKey, or the key
        /// is cleared when there is no icon, and any previous content of the tab is removed.
        /// </summary>
        void AddPage(BasePage page, TabPage tabPage)
        {
            m_pages.Add(page);

            if (page.Icon != null)
                m_iconList.Images.Add(tabPage.ImageKey, page.Icon);
            else
                tabPage.ImageKey = null;

            page.PropertySheet = this;
            page.Dock = DockStyle.Fill;
            tabPage.SuspendLayout();
            tabPage.Text = page.Title;
            tabPage.Controls.Clear();
            tabPage.Controls.Add(page);
            tabPage.ResumeLayout(false);
            tabPage.PerformLayout();
        }

        /// <summary>
        /// Removes the last tab and the icon stored under its 1-based position. For example, with 3
        /// tabs it removes key "3" and the tab at index 2.
        /// </summary>
        void RemovePage()
        {
            if (m_pages.Count > 0 && m_tabControl.TabPages.Count > 0)
            {
                string key = m_tabControl.TabPages.Count.ToString();

                if (m_iconList.Images.ContainsKey(key))
                    m_iconList.Images.RemoveByKey(key);

                m_tabControl.TabPages.RemoveAt(m_tabControl.TabPages.Count - 1);
            }
        }

        /// <summary>
        /// Reuses tabs by position and adds new ones as needed. For example, with 2 tabs and 3
        /// pages, tabs 0 and 1 are reused and a new tab gets key "3". With 4 tabs and 2 pages, two
        /// trailing tabs are removed.
        /// </summary>
        internal void UpdatePages(List<BasePage> pages)
        {
            m_pages.Clear();
            int i = 0;
            foreach (BasePage page in pages)
            {
                if (m_tabControl.TabPages.Count > i)
                {
                    TabPage tabPage = m_tabControl.TabPages[i];
                    AddPage(page, tabPage);
                }
                else
                {
                    var tabPage = new TabPage();
                    m_tabControl.TabPages.Add(tabPage);

                    // The key is the tab count after the add, which is the same 1-based key
                    // RemovePage looks for.
                    string key = m_tabControl.TabPages.Count.ToString();
                    tabPage.ImageKey = key;

                    AddPage(page, tabPage);
                }
                i++;
            }

            int remove = m_tabControl.TabPages.Count - pages.Count;
            for (int j = 0; j < remove; j++)
                RemovePage();
        }

        /// <summary>
        /// A disabled Apply button means nothing is pending, so the result is true. A successful
        /// apply to all pages disables the button again.
        /// </summary>
        internal bool PerformApply()
        { 
            if ( m_btnApply.Enabled )
            {
                if ( SendApplyToAll() )
                {
                    m_btnApply.Enabled = false;
                    return true;
                }
                else 
                {
                    return false;
                }
            }
            return true;
        }

        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertySheet));
            this.SuspendLayout();
            // 
            // PropertySheet
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "PropertySheet";
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// Error list dialog. The Details button grows or shrinks the form by the height of the details
    /// panel, and selecting a row reports its line.
    /// </summary>
    class ErrorDialog : BaseForm
    {
        //fields
        public delegate void SelectEventHandler(object sender, int line);

        /// <summary>
        /// Receives the line number stored in the Tag of the selected row.
        /// </summary>
        public event SelectEventHandler SelectLine;

        private IContainer components;
        private Button m_detailsButton;
        private Button m_cancelButton;
        private Button m_ignoreButton;
        private Label m_description;
        private Panel m_mainPanel;
        private Panel m_detailsPanel;
        private PictureBox pictureBox;
        private ListView m_resultList;
        private ColumnHeader chNum;
        private ColumnHeader chDesc;
        private ColumnHeader chLine;
        private bool m_showDetails;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDialog));
            this.m_detailsButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_description = new System.Windows.Forms.Label();
            this.m_mainPanel = new System.Windows.Forms.Panel();
            this.m_ignoreButton = new System.Windows.Forms.Button();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.m_detailsPanel = new System.Windows.Forms.Panel();
            this.m_resultList = new System.Windows.Forms.ListView();
            this.chNum = new System.Windows.Forms.ColumnHeader();
            this.chDesc = new System.Windows.Forms.ColumnHeader();
            this.chLine = new System.Windows.Forms.ColumnHeader();
            this.m_mainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.m_detailsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_detailsButton
            // 
            resources.ApplyResources(this.m_detailsButton, "m_detailsButton");
            this.m_detailsButton.Name = "m_detailsButton";
            this.m_detailsButton.UseVisualStyleBackColor = true;
            this.m_detailsButton.Click += new System.EventHandler(this.m_detailsButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_description
            // 
            resources.ApplyResources(this.m_description, "m_description");
            this.m_description.Name = "m_description";
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.Controls.Add(this.m_ignoreButton);
            this.m_mainPanel.Controls.Add(this.pictureBox);
            this.m_mainPanel.Controls.Add(this.m_detailsButton);
            this.m_mainPanel.Controls.Add(this.m_cancelButton);
            this.m_mainPanel.Controls.Add(this.m_description);
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_mainPanel.Name = "m_mainPanel";
            // 
            // m_ignoreButton
            // 
            this.m_ignoreButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.m_ignoreButton, "m_ignoreButton");
            this.m_ignoreButton.Name = "m_ignoreButton";
            this.m_ignoreButton.UseVisualStyleBackColor = true;
            // 
            // pictureBox
            // 
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            // 
            // m_detailsPanel
            // 
            this.m_detailsPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_detailsPanel.Controls.Add(this.m_resultList);
            resources.ApplyResources(this.m_detailsPanel, "m_detailsPanel");
            this.m_detailsPanel.Name = "m_detailsPanel";
            // 
            // m_resultList
            // 
            this.m_resultList.BackColor = System.Drawing.SystemColors.Control;
            this.m_resultList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chNum,
            this.chDesc,
            this.chLine});
            this.m_resultList.FullRowSelect = true;
            this.m_resultList.HideSelection = false;
            resources.ApplyResources(this.m_resultList, "m_resultList");
            this.m_resultList.Name = "m_resultList";
            this.m_resultList.ShowItemToolTips = true;
            this.m_resultList.UseCompatibleStateImageBehavior = false;
            this.m_resultList.View = System.Windows.Forms.View.Details;
            this.m_resultList.SelectedIndexChanged += new System.EventHandler(this.m_resultList_SelectedIndexChanged);
            // 
            // chNum
            // 
            resources.ApplyResources(this.chNum, "chNum");
            // 
            // chDesc
            // 
            resources.ApplyResources(this.chDesc, "chDesc");
            // 
            // chLine
            // 
            resources.ApplyResources(this.chLine, "chLine");
            // 
            // ErrorDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_detailsPanel);
            this.Controls.Add(this.m_mainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ErrorDialog";
            this.ShowInTaskbar = false;
            this.m_mainPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.m_detailsPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public ErrorDialog(string message)
        {
            this.InitializeComponent();

            m_description.Text = message;
        }

        /// <summary>
        /// Rows are numbered from 1 (count + 1). Tag holds the line as an int, which the selection
        /// handler casts back.
        /// </summary>
        internal void AddError(string description, int line)
        {
            int num = this.m_resultList.Items.Count + 1;
            var item = this.m_resultList.Items.Add(new ListViewItem(new string[] { num.ToString(), description, line.ToString() }));
            item.Tag = line;
            item.ToolTipText = description;
        }

        /// <summary>
        /// m_showDetails starts false, so the first click expands. For example, a height of 200
        /// with a 120 panel becomes 320, and the next click returns it to 200.
        /// </summary>
        private void m_detailsButton_Click(object sender, EventArgs e)
        {
            this.m_showDetails = !this.m_showDetails;
            if (this.m_showDetails)
            {
                this.Size = new Size(Size.Width, Size.Height + this.m_detailsPanel.Height);
            }
            else
            {
                this.Size = new Size(Size.Width, Size.Height - this.m_detailsPanel.Height);
            }
        }

        private void m_resultList_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Only a single selected row raises SelectLine; cleared or multiple selections are
            // ignored.
            if (this.m_resultList.SelectedItems.Count == 1)
            {
                ListViewItem lvi = this.m_resultList.SelectedItems[0];
                if (SelectLine != null)
                    this.SelectLine(this, (int)lvi.Tag);
            }
        }
    }

    /// <summary>
    /// A read-only page that shows an explanation; it never reads or writes the registry key.
    /// </summary>
    class TemplateExplainPage : API.PropertyPage
    {
        TextBox textBox;
        XmlElement m_explainNode;
        XmlNamespaceManager m_nsmgr;

        void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TemplateExplainPage));
            this.textBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBox
            // 
            resources.ApplyResources(this.textBox, "textBox");
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            // 
            // TemplateExplainPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textBox);
            this.Name = "TemplateExplainPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        public TemplateExplainPage(XmlElement node, XmlNamespaceManager nsmgr)
        {
            InitializeComponent();

            m_explainNode = node;
            m_nsmgr = nsmgr;
        }

        public override string Title
        {
            get
            {
                return Strings.Get("TitleExplain");
            }
        }

        public override void LoadData(RegistryKey regKey)
        {
            // The text comes from the explain element through Loader, using the namespace manager
            // given to the constructor.
            textBox.Text = Loader.GetTextAttribute(m_explainNode, m_nsmgr);
        }

        /// <summary>
        /// Nothing to save, since the text box is read-only.
        /// </summary>
        public override void ApplyData(RegistryKey regKey)
        {
        }

        public override bool ValidateData(RegistryKey regKey)
        {
            return true;
        }
    }
}
