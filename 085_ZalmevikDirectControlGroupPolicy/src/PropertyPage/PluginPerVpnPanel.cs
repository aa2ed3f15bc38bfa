/*
 * Edits a policy value that is either one text item or a list of items, chosen by two radio
 * buttons, and stores it in the policy context as an object array. LoadData reads slot 0 as the
 * single item and, when that is blank, reads the following slots as list entries decoded through
 * the item dialog. ApplyData writes the same layout back, and ValidateData rejects an empty single
 * value or an empty list. The item dialog is shared for decoding, adding and editing, and gets a
 * callback to read the current list. The optional browse dialog fills the read-only single-item
 * box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalmevik.Garratia.Windows;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// Panel for to editor per app vpn
    /// </summary>
    public class PluginPerVpnPanel : PluginEnablePanel
    {
        /// <summary>
        /// Shared by LoadData, Add_Click and Edit_Click: each use first loads data into it and then
        /// reads its ListItem, so it holds only the item worked on last.
        /// </summary>
        private readonly PluginListItemDialog m_itemDialog;
        /// <summary>
        /// May be null; the constructor then hides the browse button, so m_browse_Click cannot be
        /// reached from the UI.
        /// </summary>
        private readonly PluginListItemDialog m_browseDialog;

        private IContainer components;
        private TableLayoutPanel m_layout;
        private RadioButton m_singleItem;
        private Button m_remove;
        private ListView m_list;
        private Button m_edit;
        private Button m_add;
        private Label m_valueLabel;
        private TextBox m_itemValue;
        private Button m_browse;
        private RadioButton m_listItem;

        /// <summary>
        /// Create per app vpn editor
        /// </summary>
        /// <param name="itemDialog">item dialog</param>
        /// <param name="browseDialog">browse dialog</param>
        public PluginPerVpnPanel(
            PluginListItemDialog itemDialog,
            PluginListItemDialog browseDialog)
        {
            InitializeComponent();
            m_browseDialog = browseDialog;
            m_itemDialog = itemDialog;
            if (browseDialog == null)
            {
                m_browse.Visible = false;
            }

            // Splits the list width evenly by integer division; for example a 300-pixel list with
            // 4 columns gets 75-pixel columns.
            var colWidth = m_list.Width / itemDialog.Columns.Count();
            foreach (var column in itemDialog.Columns)
            {
                m_list.Columns.Add(column, colWidth);
            }

            // Lets the item dialog read the list's current items through GetItems.
            itemDialog.GetListItems = GetItems;
        }

        internal override void LoadData(PolicyContext context)
        {
            var index = 0;
            // Slot 0 holds the single item; an empty or blank value there means list mode.
            var itemString = context.GetValue(index) as string;
            if (!string.IsNullOrWhiteSpace(itemString))
            {
                m_singleItem.Checked = true;
                m_itemValue.Text = itemString;
                return;
            }

            index++;
            m_listItem.Checked = true;
            while (true)
            {
                // List entries start at slot 1 and run until the first slot that is null or not a
                // string.
                var data = context.GetValue(index++) as string;
                if (data == null)
                {
                    break;
                }

                m_itemDialog.LoadData(data);
                m_list.Items.Add(m_itemDialog.ListItem);
            }
        }

        internal override bool ValidateData(PolicyContext context)
        {
            // Shows an error and returns false when single mode has a blank value.
            if (m_singleItem.Enabled && m_singleItem.Checked && string.IsNullOrWhiteSpace(m_itemValue.Text))
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_KNOX_PER_APP_INVALID_ITEM_MSG);
                return false;
            }

            // m_list.Enabled follows m_listItem.Checked, set in m_selectCheckedChanged, so this
            // check applies only in list mode.
            if (m_list.Enabled && m_list.Items.Count <= 0)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Properties.Resources.POLICY_KNOX_PER_APP_EMPTY_ITEM_MSG);
                return false;
            }

            return true;
        }

        internal override void ApplyData(PolicyContext context)
        {
            // Lazy query over the rows' Tag values; it is evaluated only when AddRange runs.
            var items =
                from ListViewItem i in m_list.Items
                select i.Tag;

            var data = new List<object>();
            if (m_singleItem.Checked)
            {
                data.Add(m_itemValue.Text);
            }

            if (m_listItem.Checked)
            {
                // The empty string in slot 0 marks list mode for LoadData; for example two rows
                // tagged A and B give ["", A, B], while single mode with text X gives [X].
                data.Add(string.Empty);
                data.AddRange(items);
            }

            context.SetEnabled(data.ToArray());
        }

        private IEnumerable<ListViewItem> GetItems()
        {
            return m_list.Items.OfType<ListViewItem>();
        }

        private void Add_Click(object sender, EventArgs e)
        {
            // Clears the dialog first so a new item does not start from the one loaded last.
            m_itemDialog.LoadData(string.Empty);
            if (m_itemDialog.ShowDialog(this) == DialogResult.OK)
            {
                m_list.Items.Add(m_itemDialog.ListItem);
                OnChanged(sender, e);
            }
        }

        /// <summary>
        /// Bound to both the edit button and the list's ItemActivate event; acts on the first
        /// selected row only.
        /// </summary>
        private void Edit_Click(object sender, EventArgs e)
        {
            var item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null)
            {
                return;
            }

            // The row is not re-added on OK; only the change is signalled.
            m_itemDialog.LoadData(item);
            if (m_itemDialog.ShowDialog(this) == DialogResult.OK)
            {
                OnChanged(sender, e);
            }
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            var item = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null)
            {
                return;
            }

            m_list.Items.Remove(item);
            OnChanged(sender, e);
        }

        private void ListEnabledChanged(object sender, EventArgs e)
        {
            if (!m_list.Enabled)
            {
                // Drops the selection when list mode is turned off; HideSelection is false, so a
                // selection would otherwise stay highlighted in the disabled list.
                m_list.SelectedItems.Clear();
            }
        }

        private void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            var hasSelection = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault() != null;
            m_edit.Enabled = m_remove.Enabled = hasSelection;
        }

        /// <summary>
        /// Handles CheckedChanged of both radio buttons, so one switch of mode runs it twice and
        /// raises OnChanged twice. Edit and remove are enabled with list mode even without a
        /// selection; Edit_Click and Remove_Click then return early.
        /// </summary>
        private void m_selectCheckedChanged(object sender, EventArgs e)
        {
            m_valueLabel.Enabled = m_singleItem.Checked;
            m_browse.Enabled = m_singleItem.Checked;
            m_itemValue.Enabled = m_singleItem.Checked;

            m_list.Enabled = m_listItem.Checked;
            m_add.Enabled = m_listItem.Checked;
            m_remove.Enabled = m_listItem.Checked;
            m_edit.Enabled = m_listItem.Checked;
            OnChanged(sender, e);
        }

        private void m_browse_Click(object sender, EventArgs e)
        {
            m_browseDialog.LoadData(string.Empty);
            // Only a PerAppVpnDialog is pre-filled with the current text; other browse dialogs
            // open empty.
            var blackListBrowser = this.m_browseDialog as PerAppVpnDialog;
            if (blackListBrowser != null)
            {
                if(!string.IsNullOrWhiteSpace(this.m_itemValue.Text))
                    blackListBrowser.SetItemString(this.m_itemValue.Text);
            }
            if (this.m_browseDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The text box is read-only, so this is the only place the single item gets its
                // value from the UI.
                this.m_itemValue.Text = this.m_browseDialog.GetItemString();
                this.OnChanged(sender, e);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel starts in list mode because m_listItem is checked here.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(PluginPerVpnPanel));
            this.m_layout = new TableLayoutPanel();
            this.m_singleItem = new RadioButton();
            this.m_remove = new Button();
            this.m_list = new ListView();
            this.m_edit = new Button();
            this.m_add = new Button();
            this.m_valueLabel = new Label();
            this.m_itemValue = new TextBox();
            this.m_browse = new Button();
            this.m_listItem = new RadioButton();
            this.m_layout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layout
            // 
            resources.ApplyResources(this.m_layout, "m_layout");
            this.m_layout.Controls.Add(this.m_singleItem, 0, 0);
            this.m_layout.Controls.Add(this.m_remove, 2, 5);
            this.m_layout.Controls.Add(this.m_list, 0, 3);
            this.m_layout.Controls.Add(this.m_edit, 2, 4);
            this.m_layout.Controls.Add(this.m_add, 2, 3);
            this.m_layout.Controls.Add(this.m_valueLabel, 0, 1);
            this.m_layout.Controls.Add(this.m_itemValue, 1, 1);
            this.m_layout.Controls.Add(this.m_browse, 2, 1);
            this.m_layout.Controls.Add(this.m_listItem, 0, 2);
            this.m_layout.Name = "m_layout";
            // 
            // m_singleItem
            // 
            resources.ApplyResources(this.m_singleItem, "m_singleItem");
            this.m_layout.SetColumnSpan(this.m_singleItem, 3);
            this.m_singleItem.Name = "m_singleItem";
            this.m_singleItem.TabStop = true;
            this.m_singleItem.UseVisualStyleBackColor = true;
            this.m_singleItem.CheckedChanged += new EventHandler(this.m_selectCheckedChanged);
            // 
            // m_remove
            // 
            resources.ApplyResources(this.m_remove, "m_remove");
            this.m_remove.Name = "m_remove";
            this.m_remove.UseVisualStyleBackColor = true;
            this.m_remove.Click += new EventHandler(this.Remove_Click);
            // 
            // m_list
            // 
            resources.ApplyResources(this.m_list, "m_list");
            this.m_layout.SetColumnSpan(this.m_list, 2);
            this.m_list.FullRowSelect = true;
            this.m_list.HideSelection = false;
            this.m_list.Name = "m_list";
            this.m_layout.SetRowSpan(this.m_list, 3);
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = View.Details;
            this.m_list.ItemActivate += new EventHandler(this.Edit_Click);
            this.m_list.SelectedIndexChanged += new EventHandler(this.List_SelectedIndexChanged);
            this.m_list.EnabledChanged += new EventHandler(this.ListEnabledChanged);
            // 
            // m_edit
            // 
            resources.ApplyResources(this.m_edit, "m_edit");
            this.m_edit.Name = "m_edit";
            this.m_edit.UseVisualStyleBackColor = true;
            this.m_edit.Click += new EventHandler(this.Edit_Click);
            // 
            // m_add
            // 
            resources.ApplyResources(this.m_add, "m_add");
            this.m_add.Name = "m_add";
            this.m_add.UseVisualStyleBackColor = true;
            this.m_add.Click += new EventHandler(this.Add_Click);
            // 
            // m_valueLabel
            // 
            resources.ApplyResources(this.m_valueLabel, "m_valueLabel");
            this.m_valueLabel.Name = "m_valueLabel";
            // 
            // m_itemValue
            // 
            resources.ApplyResources(this.m_itemValue, "m_itemValue");
            this.m_itemValue.Name = "m_itemValue";
            this.m_itemValue.ReadOnly = true;
            this.m_itemValue.TabStop = false;
            // 
            // m_browse
            // 
            resources.ApplyResources(this.m_browse, "m_browse");
            this.m_browse.Name = "m_browse";
            this.m_browse.UseVisualStyleBackColor = true;
            this.m_browse.Click += new EventHandler(this.m_browse_Click);
            // 
            // m_listItem
            // 
            resources.ApplyResources(this.m_listItem, "m_listItem");
            this.m_listItem.Checked = true;
            this.m_layout.SetColumnSpan(this.m_listItem, 3);
            this.m_listItem.Name = "m_listItem";
            this.m_listItem.TabStop = true;
            this.m_listItem.UseVisualStyleBackColor = true;
            this.m_listItem.CheckedChanged += new EventHandler(this.m_selectCheckedChanged);
            // 
            // PluginPerVpnPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_layout);
            this.Name = "PluginPerVpnPanel";
            this.m_layout.ResumeLayout(false);
            this.m_layout.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
