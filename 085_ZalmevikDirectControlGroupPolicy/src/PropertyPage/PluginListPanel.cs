/*
 * Edits an ordered list of policy values, optionally led by a drop-down choice and followed by a
 * custom panel, or shows a supplied single-item panel in place of the list. LoadData reads the
 * choice key at index 0 when the selection row is visible, then list values from the following
 * indexes until one is null. ApplyData writes back the key and then the Tag of each row, in that
 * same order, through SetEnabled. The item dialog builds rows on load and handles adding and
 * editing, and each edit raises Changed through OnChanged. Whether m_tablePanel is in Controls
 * decides which layout validates and applies the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginListPanel : PluginEnablePanel
    {
        /// <summary>
        /// Shared dialog that turns stored values into rows and edits them; its GetListItems is
        /// pointed at this list's rows.
        /// </summary>
        readonly PluginListItemDialog m_dialog;

        /// <summary>
        /// Height with the selection row and any custom panel shown; HideShowSelectionPanel
        /// switches between this and the list-only height.
        /// </summary>
        readonly int m_fullHeight;
        readonly int m_listOnlyHeight;

        /// <summary>
        /// Editor shown instead of the table while at most one value is loaded; null when no
        /// factory is passed.
        /// </summary>
        readonly PluginEnablePanel m_singleItemPanel;

        /// <summary>
        /// Shown when the list is enabled but empty; null or empty turns that check off.
        /// </summary>
        readonly string m_emptyErrorMsg;

        public PluginListPanel(string valueLabel, PluginListItemDialog dialog, System.Func<PluginEnablePanel> getSingleItemPanel, PluginCustomPanel panel = null, string emptyErrorMsg = null)
        {
            this.InitializeComponent();

            // The single-item panel takes the table's place, so Controls.Contains(m_tablePanel)
            // stays false until LoadData swaps them back.
            m_singleItemPanel = getSingleItemPanel != null ? getSingleItemPanel() : null;
            if (m_singleItemPanel != null)
            {
                this.Controls.Add(m_singleItemPanel);
                m_singleItemPanel.Changed += this.OnChanged;
                m_singleItemPanel.Dock = DockStyle.Fill;
                this.Controls.Remove(m_tablePanel);
            }

            // Heights are taken from the designer sizes; a custom panel adds its height to the
            // full height only.
            m_fullHeight = m_selectionPanel.Height + m_listPanel.Height;
            m_listOnlyHeight = m_listPanel.Height;
            if (panel != null)
            {
                panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                m_tablePanel.Controls.Add(panel, 0, 2);
                m_fullHeight += panel.Height;
                panel.Changed += this.OnChanged;
            }
            // The selection row starts hidden and is shown only when SelectionLabel or
            // SelectionValues gets a non-empty value.
            this.HideShowSelectionPanel(false);

            m_valueLabel.Text = valueLabel;
            m_dialog = dialog;
            // The list width is split evenly across the dialog's columns, e.g. 300 pixels and 3
            // columns gives 100 each, with any remainder dropped.
            int width = m_list.Width / dialog.Columns.Count();
            foreach (string col in dialog.Columns)
            {
                m_list.Columns.Add(col, width);
            }
            dialog.GetListItems = this.GetItems;
            // The sorter reads ItemSorter at compare time, so an ItemSorter set later still takes
            // effect.
            m_list.ListViewItemSorter = new ItemsSorter(this);
            m_emptyErrorMsg = emptyErrorMsg;
        }

        private void HideShowSelectionPanel(bool show)
        {
            // Height is only changed when visibility actually flips.
            if (show == m_selectionPanel.Visible)
            {
                return;
            }

            m_selectionPanel.Visible = show;
            this.Height = show ? m_fullHeight : m_listOnlyHeight;
        }

        public string SelectionLabel
        {
            get
            {
                // Returns null while the row is hidden, even if a label was set before.
                return m_selectionPanel.Visible ? m_selectionLabel.Text : null;
            }
            set
            {
                // A null or empty label hides the row.
                HideShowSelectionPanel(!string.IsNullOrEmpty(value));
                m_selectionLabel.Text = value;
            }
        }

        public Dictionary<string, string> SelectionValues
        {
            get
            {
                // Entries are stored as Tuple(key, display text); the getter rebuilds the
                // dictionary from them.
                return m_selectionPanel.Visible ? m_selection.Items.OfType<Tuple<string, string>>().ToDictionary(i => i.Item1, i => i.Item2) : null;
            }
            set
            {
                // A null or empty dictionary hides the row; null also leaves the combo empty.
                HideShowSelectionPanel(value != null && value.Count > 0);
                m_selection.Items.Clear();
                if (value == null)
                {
                    return;
                }
                // Item2 is shown, while Item1 is the key that gets stored.
                m_selection.DisplayMember = "Item2";
                m_selection.Items.AddRange(value.Select(i => Tuple.Create(i.Key, i.Value)).ToArray());
                if (m_selection.Items.Count > 0)
                {
                    // The first entry is selected until LoadData finds a stored key.
                    m_selection.SelectedIndex = 0;
                }
                // The combo grows by its widest display text, e.g. a widest label of 120 pixels
                // adds 120 to the current width; DefaultIfEmpty gives 0 for an empty dictionary.
                int maxWidth = m_selection.Items.OfType<Tuple<string, string>>().Select(item => TextRenderer.MeasureText(item.Item2, m_selection.Font).Width).DefaultIfEmpty(0).Max();
                m_selection.Width += maxWidth;
            }
        }

        public bool CanMoveUpDown
        {
            get
            {
                // Reports the move-up button; the setter shows or hides both buttons together.
                return m_moveUp.Visible;
            }
            set
            {
                m_moveUp.Visible = m_moveDown.Visible = value;
            }
        }

        /// <summary>
        /// Compares the Tag strings of two rows; while null, ItemsSorter treats all rows as equal.
        /// </summary>
        public System.Func<string, string, int> ItemSorter
        {
            get;
            set;
        }

        internal override void LoadData(PolicyContext context)
        {
            int index = 0;

            if (m_selectionPanel.Visible)
            {
                // The key is read only while the selection row is visible; a key with no matching
                // entry keeps the current selection.
                string selectedValue = context.GetValue(index++) as string;
                var item = m_selection.Items.Cast<Tuple<string, string>>().Where(i => i.Item1 == selectedValue).FirstOrDefault();
                if (item != null)
                {
                    m_selection.SelectedItem = item;
                }
            }
            while (true)
            {
                // A null or non-string value ends the list; each value goes through the dialog,
                // which then supplies the row to add.
                string value = context.GetValue(index++) as string;
                if (value == null)
                    break;
                m_dialog.LoadData(value);
                m_list.Items.Add(m_dialog.ListItem);
            }
            // With more than one row the table replaces the single-item panel; with zero or one,
            // the single-item panel loads the same context itself.
            if (m_list.Items.Count > 1 && m_singleItemPanel != null)
            {
                this.Controls.Remove(m_singleItemPanel);
                this.Controls.Add(m_tablePanel);
            }
            else if (m_singleItemPanel != null)
            {
                m_singleItemPanel.LoadData(context);
            }
        }

        /// <summary>
        /// Optional check on the whole list; returning false blocks validation.
        /// </summary>
        public System.Func<ListView, bool> VaildateListData
        {
            get;
            set;
        }

        internal override bool ValidateData(PolicyContext context)
        {
            // The empty-list check applies only while the list is enabled.
            if (m_list.Enabled && !string.IsNullOrEmpty(m_emptyErrorMsg) && m_list.Items.Count == 0)
            {
                MessageBox.ShowError(m_emptyErrorMsg);
                return false;
            }
            else if (VaildateListData != null && !VaildateListData(m_list))
            {
                return false;
            }
            // In the table layout both the base check and context.Validate must pass; otherwise
            // the single-item panel decides.
            return this.Controls.Contains(m_tablePanel) ? base.ValidateData(context) && context.Validate() : m_singleItemPanel.ValidateData(context);
        }

        internal override void ApplyData(PolicyContext context)
        {
            if (this.Controls.Contains(m_tablePanel))
            {
                // The cast assumes the combo holds only the tuples added by SelectionValues.
                var selected = m_selectionPanel.Visible ? (Tuple<string, string>)m_selection.SelectedItem : null;
                var v = m_list.Items.OfType<ListViewItem>().Select(i => i.Tag);
                List<object> enabledValues = new List<object>();
                if (selected != null)
                {
                    enabledValues.Add(selected.Item1);
                }
                enabledValues.AddRange(v);
                // E.g. key "k" and rows tagged "a" and "b" give ["k", "a", "b"], the same order
                // LoadData reads.
                context.SetEnabled(enabledValues.ToArray());
            }
            else
            {
                m_singleItemPanel.ApplyData(context);
            }
        }

        IEnumerable<ListViewItem> GetItems()
        {
            return m_list.Items.OfType<ListViewItem>();
        }

        void Add_Click(object sender, System.EventArgs e)
        {
            // Loading an empty string resets the dialog for a new entry; the row is added only on
            // OK.
            m_dialog.LoadData(string.Empty);
            if (m_dialog.ShowDialog(this) == DialogResult.OK)
            {
                m_list.Items.Add(m_dialog.ListItem);
                this.OnChanged(sender, e);
            }
        }

        void Edit_Click(object sender, System.EventArgs e)
        {
            var selectedItem = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (selectedItem == null)
            {
                return;
            }
            // No row is replaced here, so an edit reaches the list through the dialog's handling
            // of the passed row.
            m_dialog.LoadData(selectedItem);
            if (m_dialog.ShowDialog(this) == DialogResult.OK)
            {
                this.OnChanged(sender, e);
            }
        }

        void Remove_Click(object sender, System.EventArgs e)
        {
            var selectedItem = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (selectedItem == null)
            {
                return;
            }
            // The dialog is told about the row before it leaves the list.
            m_dialog.DeleteData(selectedItem);
            m_list.Items.Remove(selectedItem);
            this.OnChanged(sender, e);
        }

        /// <summary>
        /// Moves the first selected row to updateIndex of its index, clamped to 0 and Count-1. E.g.
        /// moving down the last of 3 rows gives 3, which clamps to 2, so nothing moves.
        /// </summary>
        static void MoveListViewItem(ListView list, System.Func<int, int> updateIndex)
        {
            var selectedItem = list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (selectedItem == null)
            {
                return;
            }
            var index = selectedItem.Index;
            var newIndex = updateIndex(index);

            if (newIndex < 0)
            {
                newIndex = 0;
            }
            else if (newIndex >= list.Items.Count)
            {
                newIndex = list.Items.Count - 1;
            }

            if (index == newIndex)
            {
                return;
            }
            list.Items.Remove(selectedItem);
            list.Items.Insert(newIndex, selectedItem);
        }

        void MoveUp_Click(object sender, System.EventArgs e)
        {
            MoveListViewItem(m_list, i => i - 1);
            // Changed is raised even when the row could not move.
            this.OnChanged(sender, e);
        }

        void MoveDown_Click(object sender, System.EventArgs e)
        {
            MoveListViewItem(m_list, i => i + 1);
            this.OnChanged(sender, e);
        }

        void List_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var selectedItem = m_list.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            var selected = selectedItem != null;
            // Edit and remove need a selection; the first row cannot move up and the last cannot
            // move down.
            m_edit.Enabled = m_remove.Enabled = selected;
            var canMoveUp = selected && selectedItem.Index > 0;
            var canMoveDown = selected && selectedItem.Index < m_list.Items.Count - 1;
            m_moveUp.Enabled = canMoveUp;
            m_moveDown.Enabled = canMoveDown;
            // Refresh repaints the buttons at once with their new state.
            m_edit.Refresh();
            m_remove.Refresh();
            m_moveUp.Refresh();
            m_moveDown.Refresh();
        }

        void ListEnabledChanged(object sender, System.EventArgs e)
        {
            if (!m_list.Enabled)
            {
                // Clearing the selection raises SelectedIndexChanged, which disables the row
                // buttons.
                m_list.SelectedItems.Clear();
            }
        }

        void Selection_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.OnChanged(sender, e);
        }

        /// <summary>
        /// Orders rows by their string Tags. Missing rows or non-string Tags sort first, and two
        /// nulls or equal strings compare as 0.
        /// </summary>
        private class ItemsSorter : System.Collections.IComparer
        {
            readonly PluginListPanel m_parent;
            public ItemsSorter(PluginListPanel parent)
            {
                m_parent = parent;
            }

            public int Compare(object x, object y)
            {
                // With no ItemSorter every pair is equal, so the order is left alone.
                if (m_parent.ItemSorter == null)
                {
                    return 0;
                }
                var p = x as ListViewItem;
                var q = y as ListViewItem;
                var m = p == null ? null : p.Tag as string;
                var n = q == null ? null : q.Tag as string;
                if (m == n)
                {
                    return 0;
                }
                else if (m == null)
                {
                    return -1;
                }
                else if (n == null)
                {
                    return 1;
                }
                else
                {
                    return m_parent.ItemSorter(m, n);
                }
            }
        }
    }
}
