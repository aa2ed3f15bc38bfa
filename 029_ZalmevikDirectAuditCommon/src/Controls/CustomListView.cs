using System;
using System.Windows.Forms;

using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Common.Controls
{

    /// <summary>
    /// ListView that sorts by the clicked column and selects every item on Ctrl+A.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CustomListView : ListView
    {
        public CustomListView()
        {
            AddColumnSortingHandler();
            AddSelectAllShortcutHandler();
        }

        protected void AddColumnSortingHandler()
        {

            this.ListViewItemSorter = new ListViewColumnSorter();

            this.ColumnClick += new ColumnClickEventHandler(
                delegate( object sender, ColumnClickEventArgs e )
                {
                    ListView ctl = (ListView)sender;
                    // If a caller replaces ListViewItemSorter with a different comparer, column
                    // clicks do nothing.
                    ListViewColumnSorter columnSorter = ctl.ListViewItemSorter as ListViewColumnSorter;

                    if ( columnSorter != null )
                    {
                        if ( e.Column == columnSorter.SortColumn )
                        {
                            // Reverse the current sort direction for this column.
                            if ( columnSorter.Order == SortOrder.Ascending )
                            {
                                columnSorter.Order = SortOrder.Descending;
                            }
                            else
                            {
                                columnSorter.Order = SortOrder.Ascending;
                            }
                        }
                        else
                        {
                            // Set the column number that is to be sorted; default to ascending.
                            columnSorter.SortColumn = e.Column;
                            columnSorter.Order = SortOrder.Ascending;
                        }
                        // Changing the sorter's properties does not reorder the items, so Sort
                        // must be called again.
                        this.Sort();
                    }
                }
            );
        }

        protected void AddSelectAllShortcutHandler()
        {

            this.KeyDown += new KeyEventHandler(
                delegate( object sender, KeyEventArgs e )
                {
                    ListView ctl = (ListView)sender;

                    if ( e.KeyCode == Keys.A && e.Control )
                    {
                        // Turns MultiSelect on so all items can be selected, and leaves it on
                        // afterwards.
                        ctl.MultiSelect = true;
                        foreach ( ListViewItem item in ctl.Items )
                        {
                            item.Selected = true;
                        }
                    }
                }
            );
        }

        public class ListViewColumnSorter : IComparer
        {
            private CaseInsensitiveComparer objectCompare;

            public ListViewColumnSorter()
            {
                // Initialize the column to '0'.
                SortColumn = 0;

                // Initialize the sort order to 'ascending'.
                Order = SortOrder.Ascending;

                // Initialize the CaseInsensitiveComparer object.
                objectCompare = new CaseInsensitiveComparer();
            }

            public int SortColumn
            {
                set;
                get;
            }

            public SortOrder Order
            {
                set;
                get;
            }

            /// <summary>
            /// Compares the sort column's text ignoring case, using the current culture. The values
            /// are compared as text, so "10" sorts before "9". Every item needs a subitem at
            /// SortColumn. Order None makes all items compare equal.
            /// </summary>
            public int Compare( object x, object y )
            {
                int compareResult;
                ListViewItem listviewX, listviewY;

                // Cast the objects to be compared to ListViewItem objects.
                listviewX = (ListViewItem)x;
                listviewY = (ListViewItem)y;

                // Perform a case-insensitive comparison of the two items.
                compareResult = objectCompare.Compare( listviewX.SubItems[SortColumn].Text,
                    listviewY.SubItems[SortColumn].Text );

                // Calculate the correct return value based on the object
                // comparison.
                if ( Order == SortOrder.Ascending )
                {
                    // Ascending sort is selected, return normal result of compare operation.
                    return compareResult;
                }
                else if ( Order == SortOrder.Descending )
                {
                    // Descending sort is selected, return negated result of compare operation.
                    return ( -compareResult );
                }
                else
                {
                    // Return '0' to indicate that they are equal.
                    return 0;
                }

            }

        }
    }
}
