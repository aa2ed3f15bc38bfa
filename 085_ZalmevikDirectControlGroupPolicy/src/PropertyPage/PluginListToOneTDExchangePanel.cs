/*
 * Edits a policy value that holds either one Exchange profile or a list of them, optionally
 * preceded by a key picked from a selection dropdown. LoadData reads consecutive string values
 * from the PolicyContext, turns each into a list row through the shared PluginListItemDialog, then
 * shows either the table of rows or a form filled from the first row's Tag. A Tag is a flat string
 * of key:value pairs joined by commas, with each value escaped by EncodeValue and restored by
 * DecodeValue. ApplyData rebuilds that string from the form, or passes the rows' tags through,
 * then puts the selection key first and calls SetEnabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using PL = Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    /// <summary>
    /// Two layouts share one list: m_tablePanel shows the rows, and m_configurePanel edits the
    /// single profile string in the first row as separate fields.
    /// </summary>
    public class PluginListToOneTDExchangePanel : PluginEnablePanel
    {
        public PluginListToOneTDExchangePanel(string valueLabel, PluginListItemDialog dialog)
        {
            InitializeComponent();

            // Both heights are taken from the designer layout, so HideShowSelectionPanel can later
            // resize the whole control between list-only and list-plus-selection.
            m_fullHeight = m_selectionPanel.Height + m_listPanel.Height;
            m_listOnlyHeight = m_listPanel.Height;
            // The selection row is meant to stay off until SelectionLabel or SelectionValues gets
            // a non-empty value.
            HideShowSelectionPanel(false);

            m_valueLabel.Text = valueLabel;
            m_dialog = dialog;
            // Columns share the list width evenly, for example 300 pixels over 3 columns gives 100
            // each; the dialog must supply at least one column because the count is the divisor.
            var w = m_list.Width / dialog.Columns.Count();
            foreach (var c in dialog.Columns)
            {
                m_list.Columns.Add(c, w);
            }

            // The dialog reads the current rows through GetItems, which is a live view of m_list
            // rather than a copy.
            dialog.GetListItems = GetItems;
            // Sorting goes through ItemSorter; while that property is null every comparison is
            // equal.
            m_list.ListViewItemSorter = new ItemsSorter(this);

            // Set up to show the configure panel
            m_configurePanel.Visible = true;
            m_tablePanel.Visible = false;

            // Default mail sync to the first option
            m_mailDaysSync.SelectedIndex = 0;
        }

        /// <summary>
        /// Height changes only when visibility actually flips, so repeated calls with the same flag
        /// leave the size alone.
        /// </summary>
        private void HideShowSelectionPanel(bool show)
        {
            // If already at correct state, leave it as it is
            if (show == m_selectionPanel.Visible)
                return;

            m_selectionPanel.Visible = show;
            Height = show ? m_fullHeight : m_listOnlyHeight;
        }

        public string SelectionLabel
        {
            // Returns null, not the label text, whenever the selection row is hidden.
            get => m_selectionPanel.Visible ? m_selectionLabel.Text : null;
            set
            {
                // A null or empty label hides the row; any other text shows it.
                HideShowSelectionPanel(!string.IsNullOrEmpty(value));
                m_selectionLabel.Text = value;
            }
        }

        public Dictionary<string, string> SelectionValues
        {
            // Rebuilds the map from the combo items, with Item1 as the key and Item2 as the shown
            // text; this yields null while the row is hidden.
            get => m_selectionPanel.Visible
                    ? m_selection.Items.OfType<Tuple<string, string>>().ToDictionary(i => i.Item1, i => i.Item2)
                    : null;
            set
            {
                // Turn off or on the selection panel as selection has value
                HideShowSelectionPanel(value != null && value.Count > 0);

                m_selection.Items.Clear();
                if (value == null)
                    return;

                // The combo shows Item2, while Item1, the key, is what ApplyData writes and
                // LoadData matches.
                m_selection.DisplayMember = "Item2";
                m_selection.Items.AddRange(
                        value.Select(i => Tuple.Create(i.Key, i.Value)).ToArray());
                if (m_selection.Items.Count > 0)
                    m_selection.SelectedIndex = 0;

                // Adjust width to fit longest item
                var maxItemWidth = m_selection.Items.OfType<Tuple<string, string>>().Select(
                        item => TextRenderer.MeasureText(item.Item2, m_selection.Font).Width).DefaultIfEmpty(0).Max();
                // The measured width of the longest text is added to the current width. With no
                // items, DefaultIfEmpty(0) adds nothing.
                m_selection.Width += maxItemWidth;
            }
        }

        public bool CanMoveUpDown
        {
            get => m_moveUp.Visible;
            set => m_moveUp.Visible = m_moveDown.Visible = value;
        }

        public Func<string, string, int> ItemSorter { get; set; }

        /// <summary>
        /// Slot order must mirror ApplyData: an optional selection key first, then one string per
        /// profile.
        /// </summary>
        internal override void LoadData(PL.PolicyContext context)
        {
            var index = 0;
            if (m_selectionPanel.Visible)
            {
                // When the selection panel is visible, its value takes slot 0, so profiles start
                // at slot 1, as ApplyData writes them.
                var value = context.GetValue(index++) as string;
                var item = m_selection.Items.Cast<Tuple<string, string>>().
                        Where(i => i.Item1 == value).FirstOrDefault();
                if (item != null)
                    m_selection.SelectedItem = item;
            }

            // Load all values of type string
            while (true)
            {
                // Reading stops at the first slot that is not a string. For example, slots [key,
                // "a", "b", null] with the selection shown give two rows.
                var data = context.GetValue(index++) as string;
                if (data == null)
                    break;
                m_dialog.LoadData(data);
                m_list.Items.Add(m_dialog.ListItem);
            }

            // More than one row forces the table view and disables Add. Zero or one row uses the
            // form, which is filled only when a row exists.
            if (m_list.Items.Count > 1)
            {
                m_configurePanel.Visible = false;
                m_tablePanel.Visible = true;
                m_add.Enabled = false;
            }
            else
            {
                m_tablePanel.Visible = false;
                m_configurePanel.Visible = true;
                if (m_list.Items.Count > 0)
                {
                    // Split into a list of (id, value) splitting at comma (',') and colon (':') marks
                    var splits = DecodeValues((string)m_list.Items[0].Tag);

                    // Display name 
                    m_name.Text = splits.Where(v => v.Key == VALUE_PROFILE_NAME).Select(v => v.Value).FirstOrDefault();

                    // Exchange server 
                    m_host.Text = splits.Where(v => v.Key == VALUE_HOST).Select(v => v.Value).FirstOrDefault();

                    // Account management
                    m_upn.Checked = splits.Where(v => v.Key == VALUE_UPN).Select(v => v.Value).FirstOrDefault() == "1";
                    // A key missing from the string yields null here, which leaves the box empty;
                    // a missing ForceUPN leaves the check box unchecked because null is not "1".
                    m_domain.Text = splits.Where(v => v.Key == VALUE_DOMAIN).Select(v => v.Value).FirstOrDefault();
                    m_username.Text = splits.Where(v => v.Key == VALUE_USER_NAME).Select(v => v.Value).FirstOrDefault();
                    
                    // Mail syncing
                    m_mailDaysSync.SelectedIndex = getSelectedIndex(MAIL_DAYS_SYNC_SELECTION, 
                               splits.Where(v => v.Key == VALUE_MAIL_DAYS_SYNC).Select(v => v.Value).FirstOrDefault());
                }
            }
        }

        // return 0 if string not found
        private int getSelectedIndex(string[] list, string input)
        {
            // The first match wins, for example "14" returns 4.
            int index = 0;

            for (var i = 0; i < list.Length; ++i)
            {
                if (list[i] == input)
                {
                    index = i;
                    break;
                }
            }
                        
            return index;
        }

        /// <summary>
        /// Splits on commas, then each pair at the first colon only, so escaped colons stay inside
        /// the value for DecodeValue. "Host:a::b,ForceUPN:1" gives (Host, "a:b") and (ForceUPN,
        /// "1"); a pair with no colon gets an empty value, and repeated keys are all kept.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> DecodeValues(string raw)
        {
            return string.IsNullOrEmpty(raw) ? Enumerable.Empty<KeyValuePair<string, string>>() :
                    raw.Split(VALUES_SEPARATOR).
                        Select(v => v.Split(new[] { VALUE_NAME_SEPARATOR }, 2)).
                        Select(v => new
                        {
                            Id = v[0],
                            Value = v.Length > 1 ? DecodeValue(v[1]) : string.Empty
                        }).
                        Select(v => new KeyValuePair<string, string>(v.Id, v.Value)).
                        ToList();
        }

        /// <summary>
        /// A comma becomes ":1" and a colon becomes "::", so neither separator appears raw in a
        /// value. For example, "a,b:c" encodes as "a:1b::c".
        /// </summary>
        private static string EncodeValue(string value)
        {
            var encoded = new System.Text.StringBuilder();
            foreach (var c in value)
            {
                switch (c)
                {
                    case VALUES_SEPARATOR:
                        encoded.Append(VALUE_NAME_SEPARATOR);
                        encoded.Append('1');
                        break;
                    case VALUE_NAME_SEPARATOR:
                        encoded.Append(VALUE_NAME_SEPARATOR);
                        encoded.Append(VALUE_NAME_SEPARATOR);
                        break;
                    default:
                        encoded.Append(c);
                        break;
                }
            }
            return encoded.ToString();
        }

        /// <summary>
        /// After a colon, the next character decides: "1" restores a comma, and anything else is
        /// copied as is, so "::" restores a single colon.
        /// </summary>
        private static string DecodeValue(string value)
        {
            var decoded = new System.Text.StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == VALUE_NAME_SEPARATOR)
                {
                    i++;
                    // A colon as the final character makes i equal the length, so this read goes
                    // past the end of the string.
                    if (value[i] == '1')
                    {
                        decoded.Append(VALUES_SEPARATOR);
                        continue;
                    }
                }
                decoded.Append(value[i]);
            }
            return decoded.ToString();
        }

        /// <summary>
        /// The field checks run only in the single-profile form, and each failure focuses the field
        /// and shows its message. Only the name is trimmed before its emptiness check. The base and
        /// context checks run only after all the field checks pass.
        /// </summary>
        internal override bool ValidateData(PL.PolicyContext context)
        {
            if (m_configurePanel.Visible)
            {
                if (m_name.Enabled && m_name.Text.Trim().Length == 0)
                {
                    m_name.Focus();
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(UI.Properties.Resources.POLICY_EXCHANGE_VALIDATE_NAME_EMPTY);
                    return false;
                }
                if (m_host.Enabled && m_host.Text.Length == 0)
                {
                    m_host.Focus();
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(UI.Properties.Resources.POLICY_EXCHANGE_VALIDATE_HOST_EMPTY);
                    return false;
                }
                if (m_host.Enabled && !PluginListItemDialog.IsValidExchangeServer(m_host.Text))
                {
                    m_host.Focus();
                    Zalmevik.Garratia.Windows.MessageBox.ShowError(UI.Properties.Resources.POLICY_EXCHANGE_VALIDATE_HOST_INVALID);
                    return false;
                }
            }

            return base.ValidateData(context) && context.Validate();
        }

        internal override void ApplyData(PL.PolicyContext context)
        {
            var list = new List<object>();
            // This query is deferred, so it also sees the row added below when the list starts
            // empty.
            var values = m_list.Items.OfType<ListViewItem>().Select(i => i.Tag);
            if (m_configurePanel.Visible)
            {
                var configList = new Dictionary<string, string>();
                if (m_list.Items.Count == 0)
                {
                    // With no rows, a fresh ExchangeTDProfileDialog makes a default row so
                    // values.First() has a Tag to decode; it also replaces m_dialog for later
                    // clicks.
                    m_dialog = new ExchangeTDProfileDialog();
                    m_dialog.LoadData(string.Empty);

                    var newItem = new ListViewItem();
                    newItem.Tag = m_dialog.getKeyValueString();
                    m_list.Items.Add(newItem);
                }

                // Only the first row is decoded. Keys the form does not edit keep their stored
                // values, and the six form keys are overwritten next.
                foreach (var data in DecodeValues(values.First().ToString()))
                {
                    configList[data.Key] = data.Value;
                }

                addValuesTextbox(configList, VALUE_PROFILE_NAME, m_name);
                addValuesTextbox(configList, VALUE_HOST, m_host);
                addValuesCheckbox(configList, VALUE_UPN, m_upn);
                addValuesTextbox(configList, VALUE_DOMAIN, m_domain);
                addValuesTextbox(configList, VALUE_USER_NAME, m_username);
                addValuesCombobox(configList, VALUE_MAIL_DAYS_SYNC, m_mailDaysSync);

                // The pairs are joined back into one string. For example, {Host: "a,b", ForceUPN:
                // "1"} becomes "Host:a:1b,ForceUPN:1". The map always holds the six form keys
                // here, so Aggregate never sees an empty sequence.
                var git = configList.Select(c => c.Key + VALUE_NAME_SEPARATOR + EncodeValue(c.Value)).
                        Aggregate((v1, v2) => v1 + VALUES_SEPARATOR + v2);
                list.Add(git);
            }
            else
            {
                list.AddRange(values);
            }
            {
                // The selection key is written before the profile value or values.
                var selection = m_selectionPanel.Visible ? (Tuple<string, string>)m_selection.SelectedItem : null;
                // The selection key goes into slot 0, the slot where LoadData looks for it.
                if (selection != null)
                    list.Insert(0, selection.Item1);
            }

            // Update settings
            context.SetEnabled(list.ToArray());
        }

        /// <summary>
        /// A hidden field stores an empty string rather than dropping its key.
        /// </summary>
        private void addValuesTextbox(Dictionary<string, string> configList, string key, TextBox control)
        {
            var value = string.Empty;
            if (control.Visible)
            {
                value = control.Text.Trim();
            }
            configList[key] = value;
        }
        /// <summary>
        /// Stores "1" or "0" to match the "1" test that LoadData uses.
        /// </summary>
        private void addValuesCheckbox(Dictionary<string, string> configList, string key, CheckBox control)
        {
            var value = string.Empty;
            if (control.Visible)
            {
                value = control.Checked ? "1" : "0";
            }
            configList[key] = value;
        }
        /// <summary>
        /// Stores the day count for the chosen position, for example index 2 gives "3"; an index
        /// past the table gives null.
        /// </summary>
        private void addValuesCombobox(Dictionary<string, string> configList, string key, ComboBox control)
        {
            var value = string.Empty;
            if (control.Visible)
            {
                int selectedIndex = control.SelectedIndex;
                value = selectedIndex < MAIL_DAYS_SYNC_SELECTION.Length ? MAIL_DAYS_SYNC_SELECTION[selectedIndex] : null;
            }
            configList[key] = value;
        }
        /// <summary>
        /// Feeds the dialog's GetListItems delegate.
        /// </summary>
        private IEnumerable<ListViewItem> GetItems()
        {
            return m_list.Items.OfType<ListViewItem>();
        }

        /// <summary>
        /// The dialog is reset to empty before it opens. A confirmed add disables Add, and only
        /// Remove turns it back on once the list is empty.
        /// </summary>
        private void Add_Click(object sender, EventArgs e)
        {
            m_dialog.LoadData(string.Empty);
            if (m_dialog.ShowDialog(this) == DialogResult.OK)
            {
                m_list.Items.Add(m_dialog.ListItem);
                OnChanged(sender, e);
                m_add.Enabled = false;
            }
        }

        /// <summary>
        /// Edits only the first selected row, and it is also wired to ItemActivate on the list.
        /// </summary>
        private void Edit_Click(object sender, EventArgs e)
        {
            var li = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (li == null)
                return;
            m_dialog.LoadData(li);
            if (m_dialog.ShowDialog(this) == DialogResult.OK)
            {
                OnChanged(sender, e);
            }
        }

        /// <summary>
        /// Always edits the first row with a new ExchangeTDProfileDialog. With no rows, Add_Click
        /// runs instead and uses that new dialog.
        /// </summary>
        private void Configure_Click(object sender, EventArgs e)
        {
            m_dialog = new ExchangeTDProfileDialog();
            if (m_list.Items.Count == 0)
            {
                Add_Click(sender, e);
                return;
            }

            ListViewItem li = m_list.Items[0];

            m_dialog.LoadData(li);
            if (m_dialog.ShowDialog(this) == DialogResult.OK)
            {
                OnChanged(sender, e);
            }
        }

        private void Remove_Click(object sender, EventArgs e)
        {
            var li = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (li == null)
                return;
            m_list.Items.Remove(li);
            OnChanged(sender, e);

            // Add is enabled only when the list has become empty.
            if (m_list.Items.Count > 0)
            {
                m_add.Enabled = false;
            }
            else
            {
                m_add.Enabled = true;
            }
        }

        /// <summary>
        /// The new index is clamped to the list bounds. For example, moving up from 0 gives -1,
        /// which clamps to 0 and matches the old index, so nothing moves.
        /// </summary>
        private static void MoveListViewItem(ListView list, Func<int, int> updateIndex)
        {
            var li = list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (li == null)
                return;

            var oi = li.Index;
            var ni = updateIndex(oi);
            if (ni < 0)
                ni = 0;
            else if (ni >= list.Items.Count)
                ni = list.Items.Count - 1;

            if (oi == ni)
                return;

            list.Items.Remove(li);
            list.Items.Insert(ni, li);
        }

        private void MoveUp_Click(object sender, EventArgs e)
        {
            MoveListViewItem(m_list, (i) => i - 1);
            OnChanged(sender, e);
        }

        private void MoveDown_Click(object sender, EventArgs e)
        {
            MoveListViewItem(m_list, (i) => i + 1);
            OnChanged(sender, e);
        }

        /// <summary>
        /// Edit and Remove need a selection. Move up is disabled on the first row and move down on
        /// the last.
        /// </summary>
        private void List_SelectedIndexChanged(object sender, EventArgs e)
        {
            var li = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            var isSelected = li != null;

            m_edit.Enabled = m_remove.Enabled = isSelected;
            var canMoveUp = isSelected && li.Index > 0;
            var canMoveDown = isSelected && li.Index < m_list.Items.Count - 1;
            m_moveUp.Enabled = canMoveUp;
            m_moveDown.Enabled = canMoveDown;
        }

        /// <summary>
        /// Clearing the selection when the list is disabled also fires List_SelectedIndexChanged,
        /// which disables the buttons that need a row.
        /// </summary>
        private void ListEnabledChanged(object sender, EventArgs e)
        {
            if (!m_list.Enabled)
                m_list.SelectedItems.Clear();
        }

        private void Selection_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }
        /// <summary>
        /// One handler serves the name, host, domain, user name, day-count and UPN controls, so any
        /// form edit raises OnChanged.
        /// </summary>
        private void onCheckedChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Implementation

        private class ItemsSorter : System.Collections.IComparer
        {
            public ItemsSorter(PluginListToOneTDExchangePanel parent)
            {
                m_parent = parent;
            }

            /// <summary>
            /// Compares Tag strings: equal references or equal text give 0 and a null tag sorts
            /// first, and otherwise the parent's ItemSorter decides.
            /// </summary>
            public int Compare(object x, object y)
            {
                if (m_parent.ItemSorter == null)
                    return 0;

                var li1 = x as ListViewItem;
                var li2 = y as ListViewItem;
                var s1 = li1 == null ? null : li1.Tag as string;
                var s2 = li2 == null ? null : li2.Tag as string;
                if (s1 == s2) return 0;
                if (s1 == null) return -1;
                if (s2 == null) return 1;

                return m_parent.ItemSorter(s1, s2);
            }

            private readonly PluginListToOneTDExchangePanel m_parent;
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PluginListToOneTDExchangePanel));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_tablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_listPanel = new System.Windows.Forms.Panel();
            this.m_list = new System.Windows.Forms.ListView();
            this.m_moveDown = new System.Windows.Forms.Button();
            this.m_moveUp = new System.Windows.Forms.Button();
            this.m_add = new System.Windows.Forms.Button();
            this.m_remove = new System.Windows.Forms.Button();
            this.m_edit = new System.Windows.Forms.Button();
            this.m_valueLabel = new System.Windows.Forms.Label();
            this.m_selectionPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_selectionLabel = new System.Windows.Forms.Label();
            this.m_selection = new System.Windows.Forms.ComboBox();
            this.m_configurePanel = new System.Windows.Forms.Panel();
            this.m_username = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_domain = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_mailDaysSync = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_name = new System.Windows.Forms.TextBox();
            this.m_hostLabel = new System.Windows.Forms.Label();
            this.m_host = new System.Windows.Forms.TextBox();
            this.m_upn = new System.Windows.Forms.CheckBox();
            this.tableLayoutPanel1.SuspendLayout();
            this.m_tablePanel.SuspendLayout();
            this.m_listPanel.SuspendLayout();
            this.m_selectionPanel.SuspendLayout();
            this.m_configurePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_tablePanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_configurePanel, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_tablePanel
            // 
            resources.ApplyResources(this.m_tablePanel, "m_tablePanel");
            this.m_tablePanel.Controls.Add(this.m_listPanel, 0, 1);
            this.m_tablePanel.Controls.Add(this.m_selectionPanel, 0, 0);
            this.m_tablePanel.Name = "m_tablePanel";
            // 
            // m_listPanel
            // 
            resources.ApplyResources(this.m_listPanel, "m_listPanel");
            this.m_listPanel.Controls.Add(this.m_list);
            this.m_listPanel.Controls.Add(this.m_moveDown);
            this.m_listPanel.Controls.Add(this.m_moveUp);
            this.m_listPanel.Controls.Add(this.m_add);
            this.m_listPanel.Controls.Add(this.m_remove);
            this.m_listPanel.Controls.Add(this.m_edit);
            this.m_listPanel.Controls.Add(this.m_valueLabel);
            this.m_listPanel.Name = "m_listPanel";
            // 
            // m_list
            // 
            resources.ApplyResources(this.m_list, "m_list");
            this.m_list.FullRowSelect = true;
            this.m_list.HideSelection = false;
            this.m_list.Name = "m_list";
            this.m_list.UseCompatibleStateImageBehavior = false;
            this.m_list.View = System.Windows.Forms.View.Details;
            this.m_list.ItemActivate += new System.EventHandler(this.Edit_Click);
            this.m_list.SelectedIndexChanged += new System.EventHandler(this.List_SelectedIndexChanged);
            this.m_list.EnabledChanged += new System.EventHandler(this.ListEnabledChanged);
            // 
            // m_moveDown
            // 
            resources.ApplyResources(this.m_moveDown, "m_moveDown");
            this.m_moveDown.Name = "m_moveDown";
            this.m_moveDown.UseVisualStyleBackColor = true;
            this.m_moveDown.Click += new System.EventHandler(this.MoveDown_Click);
            // 
            // m_moveUp
            // 
            resources.ApplyResources(this.m_moveUp, "m_moveUp");
            this.m_moveUp.Name = "m_moveUp";
            this.m_moveUp.UseVisualStyleBackColor = true;
            this.m_moveUp.Click += new System.EventHandler(this.MoveUp_Click);
            // 
            // m_add
            // 
            resources.ApplyResources(this.m_add, "m_add");
            this.m_add.Name = "m_add";
            this.m_add.UseVisualStyleBackColor = true;
            this.m_add.Click += new System.EventHandler(this.Add_Click);
            //
            // m_remove
            // 
            resources.ApplyResources(this.m_remove, "m_remove");
            this.m_remove.Name = "m_remove";
            this.m_remove.UseVisualStyleBackColor = true;
            this.m_remove.Click += new System.EventHandler(this.Remove_Click);
            // 
            // m_edit
            // 
            resources.ApplyResources(this.m_edit, "m_edit");
            this.m_edit.Name = "m_edit";
            this.m_edit.UseVisualStyleBackColor = true;
            this.m_edit.Click += new System.EventHandler(this.Edit_Click);
            // 
            // m_valueLabel
            // 
            resources.ApplyResources(this.m_valueLabel, "m_valueLabel");
            this.m_valueLabel.Name = "m_valueLabel";
            // 
            // m_selectionPanel
            // 
            resources.ApplyResources(this.m_selectionPanel, "m_selectionPanel");
            this.m_selectionPanel.Controls.Add(this.m_selectionLabel, 0, 0);
            this.m_selectionPanel.Controls.Add(this.m_selection, 1, 0);
            this.m_selectionPanel.Name = "m_selectionPanel";
            // 
            // m_selectionLabel
            // 
            resources.ApplyResources(this.m_selectionLabel, "m_selectionLabel");
            this.m_selectionLabel.Name = "m_selectionLabel";
            // 
            // m_selection
            // 
            this.m_selection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_selection.FormattingEnabled = true;
            resources.ApplyResources(this.m_selection, "m_selection");
            this.m_selection.Name = "m_selection";
            this.m_selection.SelectedIndexChanged += new System.EventHandler(this.Selection_SelectedIndexChanged);
            // 
            // m_configurePanel
            // 
            resources.ApplyResources(this.m_configurePanel, "m_configurePanel");
            this.m_configurePanel.Controls.Add(this.m_username);
            this.m_configurePanel.Controls.Add(this.label5);
            this.m_configurePanel.Controls.Add(this.m_domain);
            this.m_configurePanel.Controls.Add(this.label4);
            this.m_configurePanel.Controls.Add(this.m_mailDaysSync);
            this.m_configurePanel.Controls.Add(this.label3);
            this.m_configurePanel.Controls.Add(this.m_nameLabel);
            this.m_configurePanel.Controls.Add(this.m_name);
            this.m_configurePanel.Controls.Add(this.m_hostLabel);
            this.m_configurePanel.Controls.Add(this.m_host);
            this.m_configurePanel.Controls.Add(this.m_upn);
            this.m_configurePanel.Name = "m_configurePanel";
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            this.m_username.TextChanged += new System.EventHandler(this.onCheckedChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_domain
            // 
            resources.ApplyResources(this.m_domain, "m_domain");
            this.m_domain.Name = "m_domain";
            this.m_domain.TextChanged += new System.EventHandler(this.onCheckedChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_mailDaysSync
            // 
            resources.ApplyResources(this.m_mailDaysSync, "m_mailDaysSync");
            this.m_mailDaysSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_mailDaysSync.FormattingEnabled = true;
            this.m_mailDaysSync.Items.AddRange(new object[] {
            resources.GetString("m_mailDaysSync.Items"),
            resources.GetString("m_mailDaysSync.Items1"),
            resources.GetString("m_mailDaysSync.Items2"),
            resources.GetString("m_mailDaysSync.Items3"),
            resources.GetString("m_mailDaysSync.Items4"),
            resources.GetString("m_mailDaysSync.Items5")});
            this.m_mailDaysSync.Name = "m_mailDaysSync";
            this.m_mailDaysSync.SelectedIndexChanged += new System.EventHandler(this.onCheckedChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_nameLabel
            // 
            resources.ApplyResources(this.m_nameLabel, "m_nameLabel");
            this.m_nameLabel.Name = "m_nameLabel";
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            this.m_name.TextChanged += new System.EventHandler(this.onCheckedChanged);
            // 
            // m_hostLabel
            // 
            resources.ApplyResources(this.m_hostLabel, "m_hostLabel");
            this.m_hostLabel.Name = "m_hostLabel";
            // 
            // m_host
            // 
            resources.ApplyResources(this.m_host, "m_host");
            this.m_host.Name = "m_host";
            this.m_host.TextChanged += new System.EventHandler(this.onCheckedChanged);
            // 
            // m_upn
            // 
            resources.ApplyResources(this.m_upn, "m_upn");
            this.m_upn.Checked = true;
            this.m_upn.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_upn.Name = "m_upn";
            this.m_upn.UseVisualStyleBackColor = true;
            this.m_upn.CheckedChanged += new System.EventHandler(this.onCheckedChanged);
            // 
            // PluginListToOneTDExchangePanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "PluginListToOneTDExchangePanel";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.m_tablePanel.ResumeLayout(false);
            this.m_tablePanel.PerformLayout();
            this.m_listPanel.ResumeLayout(false);
            this.m_listPanel.PerformLayout();
            this.m_selectionPanel.ResumeLayout(false);
            this.m_selectionPanel.PerformLayout();
            this.m_configurePanel.ResumeLayout(false);
            this.m_configurePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        ///  Dialog used to edit the list items
        /// </summary>
        private PluginListItemDialog m_dialog;

        /// <summary>
        /// Height with the selection row shown, taken in the constructor.
        /// </summary>
        private readonly int m_fullHeight;
        /// <summary>
        /// Height with only the list panel.
        /// </summary>
        private readonly int m_listOnlyHeight;
        /// <summary>
        /// Splits a key from its value, and also starts the escape sequences in EncodeValue.
        /// </summary>
        private const char VALUE_NAME_SEPARATOR = ':';
        /// <summary>
        /// Separates pairs in the stored string; inside values it is written as ":1".
        /// </summary>
        private const char VALUES_SEPARATOR = ',';
        /// <summary>
        /// Stored values in combo order: position i in m_mailDaysSync maps to entry i, and the
        /// designer fills six items to match these six entries.
        /// </summary>
        private static readonly string[] MAIL_DAYS_SYNC_SELECTION = { "0", "1", "3", "7", "14", "31" };

        //values implement in full account management profile
        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
        /// <summary>
        /// The key names used inside the stored profile string; LoadData and ApplyData must use the
        /// same ones.
        /// </summary>
        private const string VALUE_HOST = "Host";
        private const string VALUE_UPN = "ForceUPN";
        private const string VALUE_DOMAIN = "AuthDomain";
        private const string VALUE_USER_NAME = "UserName";
        private const string VALUE_MAIL_DAYS_SYNC = "MailNumberOfPastDaysToSync";
        #endregion
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel m_tablePanel;
        private Panel m_listPanel;
        private ListView m_list;
        private Button m_moveDown;
        private Button m_moveUp;
        private Button m_add;
        private Button m_remove;
        private Button m_edit;
        private Label m_valueLabel;
        private TableLayoutPanel m_selectionPanel;
        private Label m_selectionLabel;
        private ComboBox m_selection;
        private Panel m_configurePanel;
        private Label m_nameLabel;
        private TextBox m_name;
        private Label m_hostLabel;
        private TextBox m_host;
        private CheckBox m_upn;
        private TextBox m_username;
        private Label label5;
        private TextBox m_domain;
        private Label label4;
        private ComboBox m_mailDaysSync;
        private Label label3;
    }
}
