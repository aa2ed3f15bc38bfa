using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Wrapper.Common
{
    /// <summary>
    /// Shows a binding list in a details list view: one row per item, one column per property
    /// marked ListViewColumn, the image from the ListViewIconIndex property. The view follows
    /// the list's changes, and the model reports the view's selection (SelectedItem).
    /// </summary>
    public class ListViewModel<T> : BaseModel
    {
        private readonly ListView m_view;
        private readonly PropertyInfo[] m_columns;
        private readonly PropertyInfo m_iconIndex;
        private T m_selectedItem;
        private ListSortDirection m_direction = ListSortDirection.Ascending;

        public ListViewModel(SortableBindingList<T> list, ListView view)
        {
            SortableBindingList = list;
            m_view = view;
            var properties = typeof(T).GetProperties();
            m_columns = properties.Where(p => p.IsDefined(typeof(ListViewColumnAttribute), true)).ToArray();
            m_iconIndex = properties.FirstOrDefault(p => p.IsDefined(typeof(ListViewIconIndexAttribute), true));

            m_view.View = View.Details;
            m_view.FullRowSelect = true;
            m_view.HideSelection = false;
            m_view.Columns.Clear();
            foreach (var column in m_columns)
            {
                var attribute = (ListViewColumnAttribute)column.GetCustomAttributes(typeof(ListViewColumnAttribute), true)[0];
                m_view.Columns.Add(attribute.Name ?? column.Name, attribute.Width);
            }

            SortableBindingList.ListChanged += ListChanged;
            m_view.SelectedIndexChanged += ViewSelectedIndexChanged;
            m_view.ColumnClick += ViewColumnClick;
            Refill();
        }

        public SortableBindingList<T> SortableBindingList { get; private set; }

        /// <summary>
        /// The first selected item, or the default when nothing is selected
        /// </summary>
        public T SelectedItem
        {
            get { return m_selectedItem; }
            private set
            {
                m_selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public bool IsSelected
        {
            get { return m_view.SelectedItems.Count > 0; }
        }

        public IEnumerable<T> GetSelectedItems()
        {
            return m_view.SelectedItems.Cast<ListViewItem>().Select(i => (T)i.Tag).ToList();
        }

        /// <summary>
        /// Selects the item's row (only it) and shows it.
        /// </summary>
        public void PerformSelect(T item)
        {
            m_view.SelectedItems.Clear();
            foreach (ListViewItem row in m_view.Items)
            {
                if (Equals(row.Tag, item))
                {
                    row.Selected = true;
                    row.Focused = true;
                    row.EnsureVisible();
                    break;
                }
            }
        }

        private ListViewItem CreateRow(T item)
        {
            var texts = m_columns.Select(c => Convert.ToString(c.GetValue(item, null)) ?? string.Empty).ToArray();
            var row = new ListViewItem(texts.Length > 0 ? texts : new[] { string.Empty }) { Tag = item };
            if (m_iconIndex != null)
                row.ImageIndex = (int)m_iconIndex.GetValue(item, null);
            return row;
        }

        private void Refill()
        {
            m_view.BeginUpdate();
            try
            {
                m_view.Items.Clear();
                foreach (var item in SortableBindingList)
                    m_view.Items.Add(CreateRow(item));
            }
            finally
            {
                m_view.EndUpdate();
            }
            SyncSelection();
        }

        private void ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    m_view.Items.Insert(e.NewIndex, CreateRow(SortableBindingList[e.NewIndex]));
                    break;
                case ListChangedType.ItemDeleted:
                    m_view.Items.RemoveAt(e.NewIndex);
                    SyncSelection();
                    break;
                case ListChangedType.ItemChanged:
                    bool selected = m_view.Items[e.NewIndex].Selected;
                    m_view.Items[e.NewIndex] = CreateRow(SortableBindingList[e.NewIndex]);
                    m_view.Items[e.NewIndex].Selected = selected;
                    SyncSelection();
                    break;
                default:
                    Refill();
                    break;
            }
        }

        private void ViewSelectedIndexChanged(object sender, EventArgs e)
        {
            SyncSelection();
        }

        private void SyncSelection()
        {
            T selected = m_view.SelectedItems.Count > 0 ? (T)m_view.SelectedItems[0].Tag : default(T);
            if (!Equals(selected, m_selectedItem))
                SelectedItem = selected;
        }

        private void ViewColumnClick(object sender, ColumnClickEventArgs e)
        {
            IBindingList list = SortableBindingList;
            if (!list.SupportsSorting)
                return;
            var property = TypeDescriptor.GetProperties(typeof(T)).Find(m_columns[e.Column].Name, false);
            m_direction = (list.IsSorted && list.SortProperty == property && m_direction == ListSortDirection.Ascending)
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            list.ApplySort(property, m_direction);
        }
    }
}
