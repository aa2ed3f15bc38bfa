using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.Model;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Shows a collection in a list view (one row an item, columns from the item's
    /// [ListViewColumn] properties, tool tip and warning icon where the item has them) and keeps
    /// the two in step: moves and removals act on the rows selected in the view.
    /// </summary>
    class ListViewSelectionModel<T> : ViewModel where T : class
    {
        readonly ListView m_listView;
        readonly ObservableCollection<T> m_items;
        int m_selectedCount;
        int m_itemsCount;

        public ListViewSelectionModel(ListView listView, ObservableCollection<T> items)
        {
            m_listView = listView;
            m_items = items;
            m_items.CollectionChanged += ItemsCollectionChanged;
            m_listView.SelectedIndexChanged += (sender, e) => UpdateSelection();
            Fill();
        }

        public int SelectedCount { get { return m_selectedCount; } }

        public int ItemsCount { get { return m_itemsCount; } }

        public ICollection<int> SelectedIndices
        {
            get { return m_listView.SelectedIndices.Cast<int>().ToList(); }
        }

        public IEnumerable<T> SelectedItems
        {
            get { return SelectedIndices.Select(i => m_items[i]).ToList(); }
        }

        public void MoveSelectedUp()
        {
            var indices = SelectedIndices.OrderBy(i => i).ToList();
            if (indices.Count == 0 || indices[0] == 0)
            {
                return;
            }
            foreach (var index in indices)
            {
                m_items.Move(index, index - 1);
            }
            Select(indices.Select(i => i - 1));
        }

        public void MoveSelectedDown()
        {
            var indices = SelectedIndices.OrderByDescending(i => i).ToList();
            if (indices.Count == 0 || indices[0] == m_items.Count - 1)
            {
                return;
            }
            foreach (var index in indices)
            {
                m_items.Move(index, index + 1);
            }
            Select(indices.Select(i => i + 1));
        }

        public void RemoveSelected()
        {
            foreach (var index in SelectedIndices.OrderByDescending(i => i).ToList())
            {
                m_items.RemoveAt(index);
            }
        }

        void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var selected = e.Action == NotifyCollectionChangedAction.Move ? new List<int>() : SelectedIndices.ToList();
            Fill();
            Select(selected.Where(i => i < m_items.Count));
        }

        void Fill()
        {
            var columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new { Property = p, Column = (ListViewColumnAttribute)p.GetCustomAttributes(typeof(ListViewColumnAttribute), true).FirstOrDefault() })
                .Where(c => c.Column != null)
                .GroupBy(c => c.Column.Index)
                .OrderBy(g => g.Key)
                .ToList();

            m_listView.BeginUpdate();
            m_listView.Items.Clear();
            foreach (var item in m_items)
            {
                // Where several properties share a column the first one declared gives the
                // item text and the rest follow as sub-items.
                var texts = columns.SelectMany(g => g.Select(c => c.Property.GetValue(item, null))).Select(v => v == null ? string.Empty : v.ToString()).ToList();
                var row = new ListViewItem(texts.Count > 0 ? texts[0] : item.ToString());
                foreach (var text in texts.Skip(1))
                {
                    row.SubItems.Add(text);
                }
                var toolTip = item as IListViewWithToolTip;
                if (toolTip != null)
                {
                    row.ToolTipText = toolTip.ToolTip;
                }
                var icon = item as IListViewWithIcon;
                if (icon != null && icon.Icon != ListViewIcon.None)
                {
                    row.ImageIndex = (int)icon.Icon - 1;
                }
                row.Tag = item;
                m_listView.Items.Add(row);
            }
            m_listView.EndUpdate();

            if (ChangeProperty(ref m_itemsCount, m_items.Count, "ItemsCount"))
            {
                OnPropertyChanged("SelectedIndices");
            }
            UpdateSelection();
        }

        void Select(IEnumerable<int> indices)
        {
            m_listView.SelectedIndices.Clear();
            foreach (var index in indices)
            {
                m_listView.SelectedIndices.Add(index);
            }
            UpdateSelection();
        }

        void UpdateSelection()
        {
            ChangeProperty(ref m_selectedCount, m_listView.SelectedIndices.Count, "SelectedCount");
            OnPropertyChanged("SelectedIndices");
        }
    }
}
