using System;
using System.Collections;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Common.UI
{
    /// <summary>
    /// A list view that sorts its rows by the column whose header is clicked; a second click on the
    /// same column reverses the order.
    /// </summary>
    public class SortableListView : ListView
    {
        private int m_sortColumn = -1;

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            if (e.Column == m_sortColumn)
            {
                Sorting = Sorting == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            }
            else
            {
                m_sortColumn = e.Column;
                Sorting = SortOrder.Ascending;
            }
            ListViewItemSorter = new ItemComparer(m_sortColumn, Sorting);
            Sort();
        }

        private class ItemComparer : IComparer
        {
            private readonly int m_column;
            private readonly SortOrder m_order;

            public ItemComparer(int column, SortOrder order)
            {
                m_column = column;
                m_order = order;
            }

            public int Compare(object x, object y)
            {
                int result = string.Compare(Text((ListViewItem)x), Text((ListViewItem)y), StringComparison.CurrentCultureIgnoreCase);
                return m_order == SortOrder.Descending ? -result : result;
            }

            private string Text(ListViewItem item)
            {
                return m_column < item.SubItems.Count ? item.SubItems[m_column].Text : string.Empty;
            }
        }
    }
}
