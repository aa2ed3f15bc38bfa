/*
 * Edits a list of rows described by an XML element, with one column per "column" child. Each
 * column header's Tag holds that column's "valueid". Rows are added or edited through a Dialog
 * built from the "dialog" child, and each row's Tag keeps the full dictionary the dialog returned.
 * ControlEnabled clears the rows when the list is disabled and refills them from "defaultitem"
 * children when it is re-enabled. CheckMaxMin checks the row count against the "min" and "max"
 * attributes. Add, edit and remove raise ItemChanged, while NotifyValueChanged raises ValueChanged
 * under a re-entrancy lock.
 */
#pragma warning disable 1591 // tolerate missing xml comments to public members

using System;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.API;
using MessageBox = Zalmevik.DirectControl.Util.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI {

    //
    // UI for ListBox element.
    // 

    class ListBox : UserControl, IValuedControl {

        System.ComponentModel.IContainer components = null;
        protected ListView listView;
        protected Button bnRemove;
        protected FlowLayoutPanel panel;
        Label labTop;
        Panel panelIn;
        protected Button bnEdit;
        protected Button bnAdd;

        /// <summary>
        /// Element describing this list; its attributes and children supply the label, columns,
        /// dialog, defaults, sorting and count limits.
        /// </summary>
        protected XmlElement m_node;
        protected XmlNamespaceManager m_nsmgr;
        Script m_commonScript;
        /// <summary>
        /// Value id of the column whose existing entries are handed to add and edit dialogs; this
        /// class never assigns it, so it stays null unless a subclass sets it.
        /// </summary>
        protected string m_uniqueValueId;

        /// <summary>
        /// Subtracted from the list width before that width is split evenly among the columns.
        /// </summary>
        const int MARGIN = 10;

        #region designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.listView = new ListView();
            this.bnRemove = new Button();
            this.panel = new FlowLayoutPanel();
            this.labTop = new Label();
            this.panelIn = new Panel();
            this.bnEdit = new Button();
            this.bnAdd = new Button();
            this.panel.SuspendLayout();
            this.panelIn.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView
            // 
            this.listView.FullRowSelect = true;
            this.listView.Location = new System.Drawing.Point(3, 0);
            this.listView.Margin = new Padding(3, 0, 0, 0);
            this.listView.Name = "listView";
            this.listView.Size = new System.Drawing.Size(234, 144);
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = View.Details;
            this.listView.SelectedIndexChanged += new EventHandler(this.listView_SelectedIndexChanged);
            this.listView.DoubleClick += new EventHandler(this.listView_DoubleClick);
            // 
            // bnRemove
            // 
            this.bnRemove.Enabled = false;
            this.bnRemove.Location = new System.Drawing.Point(243, 58);
            this.bnRemove.Margin = new Padding(3, 3, 0, 3);
            this.bnRemove.Name = "bnRemove";
            this.bnRemove.Size = new System.Drawing.Size(75, 23);
            this.bnRemove.TabIndex = 3;
            this.bnRemove.Text = "Remove";
            this.bnRemove.UseVisualStyleBackColor = true;
            this.bnRemove.Click += new EventHandler(this.bnRemove_Click);
            // 
            // panel
            // 
            this.panel.AutoSize = true;
            this.panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel.Controls.Add(this.labTop);
            this.panel.Controls.Add(this.panelIn);
            this.panel.FlowDirection = FlowDirection.TopDown;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Margin = new Padding(0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(318, 157);
            this.panel.TabIndex = 1;
            this.panel.WrapContents = false;
            // 
            // labTop
            // 
            this.labTop.AutoSize = true;
            this.labTop.Location = new System.Drawing.Point(0, 0);
            this.labTop.Margin = new Padding(0);
            this.labTop.Name = "labTop";
            this.labTop.Size = new System.Drawing.Size(0, 13);
            this.labTop.TabIndex = 0;
            this.labTop.UseMnemonic = false;
            // 
            // panelIn
            // 
            this.panelIn.AutoSize = true;
            this.panelIn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panelIn.Controls.Add(this.listView);
            this.panelIn.Controls.Add(this.bnRemove);
            this.panelIn.Controls.Add(this.bnEdit);
            this.panelIn.Controls.Add(this.bnAdd);
            this.panelIn.Location = new System.Drawing.Point(0, 13);
            this.panelIn.Margin = new Padding(0);
            this.panelIn.Name = "panelIn";
            this.panelIn.Size = new System.Drawing.Size(318, 144);
            this.panelIn.TabIndex = 6;
            // 
            // bnEdit
            // 
            this.bnEdit.Enabled = false;
            this.bnEdit.Location = new System.Drawing.Point(243, 29);
            this.bnEdit.Margin = new Padding(3, 3, 0, 3);
            this.bnEdit.Name = "bnEdit";
            this.bnEdit.Size = new System.Drawing.Size(75, 23);
            this.bnEdit.TabIndex = 2;
            this.bnEdit.Text = "Edit...";
            this.bnEdit.UseVisualStyleBackColor = true;
            this.bnEdit.Click += new EventHandler(this.bnEdit_Click);
            // 
            // bnAdd
            // 
            this.bnAdd.Location = new System.Drawing.Point(243, 0);
            this.bnAdd.Margin = new Padding(3, 0, 0, 3);
            this.bnAdd.Name = "bnAdd";
            this.bnAdd.Size = new System.Drawing.Size(75, 23);
            this.bnAdd.TabIndex = 1;
            this.bnAdd.Text = "Add...";
            this.bnAdd.UseVisualStyleBackColor = true;
            this.bnAdd.Click += new EventHandler(this.bnAdd_Click);
            // 
            // ListBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.panel);
            this.Margin = new Padding(0, 3, 3, 3);
            this.Name = "ListBox";
            this.Size = new System.Drawing.Size(318, 157);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.panelIn.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Held by NotifyValueChanged while it raises ValueChanged, so nested calls made from
        /// handlers return at once.
        /// </summary>
        protected UILock m_uiLock = new UILock();

        //
        // Construction. 
        //

        public ListBox(XmlElement node, XmlNamespaceManager nsmgr, Script commonScript)
        {
            // Must run before InitializeUIControls, which reads listView.Width and changes labTop
            // and panel.
            InitializeComponent();

            m_node = node;
            m_nsmgr = nsmgr;
            m_commonScript = commonScript;

            InitializeUIControls();
        }

        //
        // Check whether the number of child nodes is valid.
        //

        protected bool CheckMaxMin()
        {
            // GetAttribute returns an empty string for a missing attribute, and XmlConvert.ToInt32
            // throws FormatException on it, so both "min" and "max" are required.
            int minValue = XmlConvert.ToInt32(m_node.GetAttribute("min"));
            int maxValue = XmlConvert.ToInt32(m_node.GetAttribute("max"));
            int count = listView.Items.Count;
            // With min 1 and max 3, an empty list warns and returns false, while two rows pass.
            if (count < minValue || count > maxValue) {
                string headers = labTop.Text;
                // The label is empty when the element has no UI text, so the warning names the
                // list by its column headers instead, for example "Name" and "Value" joined by the
                // localized separator.
                if (headers.Length == 0){
                    StringBuilder buf = new StringBuilder();
                    string separator = Strings.Get("Separator");
                    foreach (ColumnHeader header in listView.Columns) {
                        if (buf.Length > 0)
                            buf.Append(separator);
                        buf.Append(header.Text);
                    }
                    headers = buf.ToString();

                }
                MessageBox.ShowWarning(Strings.Get("WarnMaxMinListItem", minValue, maxValue, headers));
                return false;
            }
            return true;
        }

        //
        // Initialize controls.
        //

        void InitializeUIControls()
        {
            this.SuspendLayout();

            // Read UI text.           
            string uiText = Loader.GetTextAttribute(m_node, m_nsmgr);
            // Removing the label keeps the top-down flow panel from reserving an empty row above
            // the list.
            if (uiText == null || uiText.Length == 0)
                panel.Controls.Remove(labTop);
            else
                labTop.Text = uiText;

            // Setup columns.
            XmlNodeList columnNodes = m_node.SelectNodes(Loader.AddPrefix("column"), m_nsmgr);
            // Example: width 234 minus 10, split over two columns, gives 112 each. The element
            // needs at least one column, because with none the integer division throws
            // DivideByZeroException.
            int columnWidth = (listView.Width - MARGIN) /columnNodes.Count;
            foreach (XmlElement columnNode in columnNodes) {
                ColumnHeader header = new ColumnHeader();
                // The valueid links a column to a key in the dialog's data, which
                // UpdateListViewItem and the unique-column lookups both use.
                header.Tag = columnNode.GetAttribute("valueid");
                header.Text = columnNode.GetAttribute("header");
                header.Width = columnWidth;
                listView.Columns.Add(header);
            }

            // Sorting items.
            if (XmlConvert.ToBoolean(m_node.GetAttribute("sort")))
                listView.Sorting = SortOrder.Ascending;
           
            this.ResumeLayout(false);
        }

        //
        // Update a ListViewItem.
        //

        protected void UpdateListViewItem(ListViewItem item, Dictionary<string, string> data)
        {
            // Copies each column's value from data by valueid; columns with no matching key keep
            // their old text.
            foreach (ColumnHeader header in listView.Columns){
                string valueid = header.Tag as string;
                if (data.ContainsKey(valueid)) {

                    string text = data[valueid];
                  
                    // Adjust SubItems.
                    int count = header.Index - item.SubItems.Count + 1;
                    for (int i = 0; i < count; i++)
                        item.SubItems.Add("");
                    
                    // Set text.
                    item.SubItems[header.Index].Text = text;
                }
            }
            // Keeping the whole dictionary lets EditItem reload every value, including keys that
            // have no column.
            item.Tag = data;
        }

        //
        // Raise ItemChanged event.
        //

        void RaiseItemChanged()
        {
            if (ItemChanged != null)
                ItemChanged(this, new EventArgs());
        }
         
        //
        // Edit the selected item.
        //

        void EditItem()
        {
            // Assumes exactly one selected row, which the Edit button state and the double-click
            // check ensure.
            int originalItemIndex = listView.SelectedIndices[0];

            // Load data.
            XmlElement dialogNode = m_node.SelectSingleNode(Loader.AddPrefix("dialog"), m_nsmgr) as XmlElement;
            if (dialogNode == null)
                return;
            // Passes true here, whereas bnAdd_Click passes false for a new row.
            Dialog dialog = new Dialog(dialogNode, m_nsmgr, m_commonScript, true);
            InitializeDialog(dialog);
            int uniqueValueIndex = -1;
            // Rows created by SetDefault have no Tag, so dict is null and the dialog opens with
            // empty data.
            Dictionary<string, string> dict = listView.Items[originalItemIndex].Tag as Dictionary<string, string>;
            if (dict != null) {
                foreach (var kv in dict)
                    dialog.Data.Add(kv.Key, kv.Value);

                // The unique column is looked up only when this row's data holds that value id;
                // the first matching column wins.
                if (!String.IsNullOrEmpty(m_uniqueValueId) && dict.ContainsKey(m_uniqueValueId)) {
                    foreach (ColumnHeader header in listView.Columns) {
                        if (String.Compare(header.Tag as string, m_uniqueValueId) == 0) {
                            uniqueValueIndex = header.Index;
                            break;
                        }
                    }
                }
            }
            if (uniqueValueIndex != -1) {
                dialog.ExplicitValueName = new ExplicitValueName(m_uniqueValueId);
                foreach (ListViewItem item in listView.Items) {
                    // Values come from every row, including the one being edited, and are
                    // lowercased.
                    dialog.ExplicitValueName.Values.Add(item.SubItems[uniqueValueIndex].Text.ToLower());
                }
            }

            // Set data.
            if (dialog.ShowDialog(this) == DialogResult.OK) {
                // The index captured before the dialog opened selects the row to update.
                UpdateListViewItem(listView.Items[originalItemIndex], dialog.Data);
                RaiseItemChanged();
            }
        }

        //
        // Fill the list with the default items.
        //

        protected void SetDefault()
        {
            // Clearing first keeps repeated calls from stacking default rows.
            listView.Items.Clear();

            ListBoxType listType = SchemaType.GetListBoxType(m_node.GetAttribute("listtype"));
            foreach (XmlElement itemNode in m_node.SelectNodes(Loader.AddPrefix("defaultitem"), m_nsmgr)) {
                string value1 = itemNode.GetAttribute("value1");
                string value2 = itemNode.GetAttribute("value2");
                // Single and Prefix fill only the first column with value1, while Explicit fills
                // two columns. Default rows get no Tag, and an unknown list type adds nothing.
                switch (listType) {
                    case ListBoxType.Single:
                        listView.Items.Add(value1);
                        break;
                    case ListBoxType.Prefix:
                        listView.Items.Add(value1);
                        break;
                    case ListBoxType.Explicit:
                        listView.Items.Add(new ListViewItem(new string[] { value1, value2 }));
                        break;
                }
            }
        }

        //
        // Event handler.
        //

        public event EventHandler ItemChanged;

        public event EventHandler ValueChanged;

        //
        // Valued control members.
        //

        public virtual bool IsAvailable {
            // Here availability equals the enabled state; PageCheckBox also requires visibility.
            get { return ControlEnabled; }
        }

        public void NotifyValueChanged()
        {
            // An outer call holding the lock makes this nested call return without raising the
            // event again.
            if (m_uiLock.IsAcquired)
                return;

            using (m_uiLock.Acquire()) {
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Tests only each row's first-column text, using exact case-sensitive equality. An empty
        /// list makes "contains" false and "notcontains" true, and any other condition type returns
        /// false.
        /// </summary>
        public bool CheckIfValueSatisfies(string value, string conditionType)
        {
            List<string> arrItemsText = new List<string>();

            if (listView.Items.Count > 0) {
                foreach (ListViewItem item in listView.Items) {
                    arrItemsText.Add(item.Text); // add first sub item
                }
            }

            switch (conditionType) {
                case "contains":
                    return arrItemsText.Contains(value);
                case "notcontains":
                    return !arrItemsText.Contains(value);
                default:
                    return false;
            }
        }

        public bool ControlEnabled {
            get { return listView.Enabled; }
            set {
                // Computed before assignment so that defaults are reloaded only on a real switch
                // from disabled to enabled.
                bool changed = listView.Enabled != value;
                listView.Enabled = value;
                bnAdd.Enabled = value;
                if (!value) {
                    // Disabling discards all rows, and re-enabling then refills the defaults, so
                    // rows entered earlier are lost.
                    listView.Items.Clear();
                    bnRemove.Enabled = false;
                    bnEdit.Enabled = false;
                }
                else if (listView.SelectedItems.Count > 0) {
                    bnRemove.Enabled = true;
                    bnEdit.Enabled = true;
                }
                if (value && changed)
                    SetDefault();
            }
        }

        //
        // Overrideable members.
        //

        protected virtual void InitializeDialog(Dialog dialog){}

        #region controls
        //
        // Controls.
        //

        void bnAdd_Click(object sender, EventArgs e)
        {
            XmlElement dialogNode = m_node.SelectSingleNode(Loader.AddPrefix("dialog"), m_nsmgr) as XmlElement;
            if (dialogNode != null){
                Dialog dialog = new Dialog(dialogNode, m_nsmgr, m_commonScript, false);
                InitializeDialog(dialog);                
                int uniqueValueIndex = -1;
                foreach (ColumnHeader header in listView.Columns) {
                    // Unlike EditItem this loop has no break, so the last matching column wins. A
                    // null m_uniqueValueId matches no column, because valueid tags are never null.
                    if (String.Compare(header.Tag as string, m_uniqueValueId) == 0) {
                        uniqueValueIndex = header.Index;
                    }
                }
                if (uniqueValueIndex != -1) {
                    dialog.ExplicitValueName = new ExplicitValueName(m_uniqueValueId);
                    foreach (ListViewItem item in listView.Items) {
                        dialog.ExplicitValueName.Values.Add(item.SubItems[uniqueValueIndex].Text.ToLower());
                    }
                }
                if (dialog.ShowDialog(this) == DialogResult.OK){
                    // The new row starts without text; UpdateListViewItem fills its columns and
                    // Tag before it is added.
                    ListViewItem item = new ListViewItem();
                    UpdateListViewItem(item, dialog.Data);
                    listView.Items.Add(item);
                    RaiseItemChanged();
                }
            }
        }

        void bnEdit_Click(object sender, EventArgs e)
        {
            EditItem();
        }

        void bnRemove_Click(object sender, EventArgs e)
        {
            // BeginUpdate and EndUpdate batch the repaint for a multi-row removal.
            listView.BeginUpdate();
            foreach (ListViewItem item in listView.SelectedItems)
                item.Remove();
            RaiseItemChanged();
            listView.EndUpdate();
        }

        void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Remove works on any selection, but Edit needs exactly one row because EditItem reads
            // only the first selected index.
            if (listView.SelectedItems.Count > 0) {
                bnRemove.Enabled = true;
                if (listView.SelectedItems.Count == 1)
                    bnEdit.Enabled = true;
                else
                    bnEdit.Enabled = false;
            }
            else {
                bnRemove.Enabled = false;
                bnEdit.Enabled = false;
            }
        }

        void listView_DoubleClick(object sender, EventArgs e)
        {
            // Same single-row precondition as the Edit button.
            if (listView.SelectedItems.Count == 1)
                EditItem();
        }

        #endregion
    }
}
