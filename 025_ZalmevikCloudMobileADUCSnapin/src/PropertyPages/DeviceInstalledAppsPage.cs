using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages
{
    /// <summary>
    ///     Computer Property page to view installed applications
    /// </summary>
    public partial class DeviceInstalledAppsPage : PropertyPage
    {
        /// <summary>
        /// The page is offered only for directory objects whose class matches this name; the
        /// comparison ignores case.
        /// </summary>
        private const string OBJECTCLASS = "computer";

        /// <summary>
        ///     Indicate whether device is joined in SAFE mode
        /// </summary>
        private bool m_isSAFEDevice;

        /// <summary>
        ///     Background helper thread which work on loading device properties
        /// </summary>
        private BackgroundWorker m_loadWorker;

        /// <summary>
        ///     The comparer used by list view to implement column click action
        /// </summary>
        private ListViewItemComparer m_itemComparer;

        /// <summary>
        ///     Holds the dialog which is used to show property for single application
        /// </summary>
        private DeviceInstalledAppsPageDialog m_dialog;

        /// <summary>
        ///     Gets or sets the distinguished name of computer account
        /// </summary>
        public string ComputerDn { get; set; }

        /// <summary>
        ///     Creates the <see cref="DeviceInstalledAppsPage" /> with specified ADsPath and ObjectClass
        /// </summary>
        /// <param name="adsPath">
        ///     Specified ADsPath
        /// </param>
        /// <param name="objectClass">
        ///     Specified ObjectClass
        /// </param>
        /// <returns>
        ///     The <see cref="DeviceInstalledAppsPage" /> instance created with ADsPath and ObjectClass,
        ///     <code>
        ///         null reference
        ///     </code>
        ///     if the specified objectClass is not "computer"
        /// </returns>
        public static DeviceInstalledAppsPage CreatePage(string adsPath, string objectClass)
        {
            // A non-computer object gets no page, so the caller can treat null as "not applicable"
            // rather than an error.
            if (!OBJECTCLASS.Equals(objectClass, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // The entry is disposed when this block exits, so the page keeps only the
            // distinguished name string and rereads the directory itself on load.
            using (var de = ADHelper.GetDirectoryEntryFromSpecifiedDC(adsPath))
            {
                return CreatePage(de);
            }
        }

        /// <summary>
        ///     Creates the <see cref="DeviceInstalledAppsPage" /> with specified <see cref="DirectoryEntry" />
        /// </summary>
        /// <param name="de">
        ///     Specified DirectoryEntry
        /// </param>
        /// <returns>
        ///     The <see cref="DeviceInstalledAppsPage" /> instance created with DirectoryEntry,
        ///     <code>
        ///         null reference
        ///     </code>
        ///     if the specified objectClass is not "computer"
        /// </returns>
        public static DeviceInstalledAppsPage CreatePage(DirectoryEntry de)
        {
            if (!OBJECTCLASS.Equals(de.SchemaClassName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var computer = new Computer(de);
            // Computers that are not iOS devices get no page at all, even though the class check
            // passed.
            if (!computer.IsiOS)
            {
                return null;
            }

            return new DeviceInstalledAppsPage
            {
                ComputerDn = (string)de.Properties["distinguishedName"].Value
            };
        }

        /// <summary>
        ///     Add a list of strings to list view using same format as a row
        /// </summary>
        /// <param name="listView">
        ///     List view to add item
        /// </param>
        /// <param name="items">
        ///     Items of list view, need to be in sequential order
        /// </param>
        private static void AddItemToLisView(ListView listView, params string[] items)
        {
            AddItemToLisView(listView, null, items);
        }

        /// <summary>
        ///     Add a list of strings to list view using same format as a row
        /// </summary>
        /// <param name="listView">
        ///     List view to add item
        /// </param>
        /// <param name="app">
        ///     Application installed on this device
        /// </param>
        /// <param name="items">
        ///     Items of list view, need to be in sequential order
        /// </param>
        private static void AddItemToLisView(ListView listView, DeviceInstalledApp app, params string[] items)
        {
            // The first string becomes the row text, so a row cannot be built from nothing; the
            // params overload can be called with no strings and would land here.
            if (items.Length < 1)
            {
                throw new ArgumentException("Items cannot be zero size");
            }

            var item = new ListViewItem(items[0]);
            for (var i = 1; i < items.Length; i++)
            {
                item.SubItems.Add(items[i]);
            }

            if (app != null)
            {
                // Only real application rows carry a tag; placeholder rows such as loading,
                // unknown or none leave it null, and the properties dialog relies on that.
                item.Tag = app;
            }

            listView.Items.Add(item);
        }

        private DeviceInstalledAppsPage()
        {
            // The sorter is assigned after the designer sets Sorting to ascending, so every insert
            // from here on goes through the comparer.
            this.InitializeComponent();

            // Initialize ListView row sort
            this.m_itemComparer = new ListViewItemComparer();
            this.m_listView.ListViewItemSorter = this.m_itemComparer;

            // Initialize the arrow of column which is sorted currently
            this.m_itemComparer.Column = 0;
            SetColumnArrow(this.m_listView, this.m_itemComparer.Column, this.m_itemComparer.Order);
        }

        /// <summary>
        ///     Override to start loading LoadWorker_DoWork in background
        /// </summary>
        /// <returns>
        ///     True for starting to load data
        /// </returns>
        protected override bool LoadData()
        {
            // A fresh worker is made on every load, and each has its own handlers, so earlier
            // workers do not fire twice.
            this.m_loadWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };

            this.m_loadWorker.DoWork += this.LoadWorker_DoWork;
            this.m_loadWorker.RunWorkerCompleted += this.LoadWorker_RunWorkerCompleted;
            this.m_loadWorker.RunWorkerAsync(this.ComputerDn);

            return base.LoadData();
        }

        /// <summary>
        ///     Override to kill the background thread if it's busy
        /// </summary>
        /// <returns>
        ///     True for success
        /// </returns>
        protected override bool DisposeResources()
        {
            // Cancellation is only a request. DoWork checks it before and after the directory
            // lookup, but not during the cloud call, so a late result may still complete.
            if (this.m_loadWorker != null && this.m_loadWorker.IsBusy)
            {
                this.m_loadWorker.CancelAsync();
            }

            return base.DisposeResources();
        }

        private void LoadDataCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run counts as failure, so e.Result is never read when cancelled; reading
            // it then would throw.
            var succeed = !e.Cancelled;

            // Existing rows are removed here, including the loading placeholder. Removing while
            // enumerating Items may skip rows, so clearing the collection is the safer way to
            // change this.
            foreach (ListViewItem item in this.m_listView.Items)
            {
                this.m_listView.Items.Remove(item);
            }

            if (e.Error != null)
            {
                Log.Error("Error occurred when loading data: {0}", e.Error);
                MessageBox.ShowError(Resources.ERROR_GET_DEVICE, e.Error);
                succeed = false;
                // On error an unknown row is added, and the helper below still runs with a null
                // result, so display may also add rows.
                AddItemToLisView(this.m_listView, Resources.UNKNOWN);
            }

            // A null result tells the helper to build the display from the directory data alone.
            var display = DevicePropertyHelper.GetDeviceDisplayInfo(succeed ? (GetDeviceActionResult)e.Result : null, this.ComputerDn);

            if (display != null && display.Apps != null)
            {
                if (display.Apps.Length == 0)
                {
                    AddItemToLisView(this.m_listView, Resources.NO_INSTALLED_APPLICATIONS);
                }
                else
                {
                    // Apps with neither name nor identifier are dropped, so a non-empty list can
                    // still give an empty view. The name falls back to the identifier.
                    foreach (var app in display.Apps.Where(item => !string.IsNullOrEmpty(item.Name)||!string.IsNullOrEmpty(item.Identifier)))
                    {
                        var name = string.IsNullOrEmpty(app.Name) ? app.Identifier : app.Name;
                        AddItemToLisView(this.m_listView, app, name, app.Version);
                    }
                }

                // The flag is set only when the helper returned an app list, and is left as it was
                // otherwise.
                this.m_isSAFEDevice = !string.IsNullOrEmpty(display.SafeSdkVersion);
            }
        }

        private void LoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completed event can be raised off the UI thread. In that case it is marshalled
            // with BeginInvoke straight to LoadDataCompleted, which skips the handle check below.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new RunWorkerCompletedEventHandler(this.LoadDataCompleted), new[] { sender, e });
                return;
            }

            // If the page was closed before the result came back, there is no window to fill, so
            // the result is dropped.
            if (!this.IsHandleCreated)
            {
                return;
            }

            this.LoadDataCompleted(sender, e);
        }

        private void LoadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var computerDn = (string)e.Argument;
            var worker = (BackgroundWorker)sender;
            // Checked before any directory work, so a page closed at once costs no lookup.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            Log.Verbose("Loading device properties, ComputerDN = {0}", computerDn);

            using (var forest = ADForest.CreateInstance())
            {
                var computerName = DistinguishedName.Get(computerDn);
                using (var adComputer = forest.GetDirectoryObject(computerName))
                {
                    if (adComputer == null)
                    {
                        // A thrown exception here reaches the completed handler through e.Error,
                        // where it is shown to the user.
                        throw new ZalmevikException(string.Format(Resources.ERROR_COMPUTER_NOTFOUND, computerDn));
                    }

                    var computer = new Computer(adComputer);
                    var deviceId = computer.DeviceUDID;
                    var customerId = computer.CustomerId;

                    // Without a device ID the cloud service cannot be asked, so an empty ID is an
                    // error, not an empty result.
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        throw new ZalmevikException(string.Format(Resources.ERROR_DEVICE_UUID_CANNOT_GET, computerName.CanonicalName));
                    }

                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // The result is set inside the callback, so if the call throws, e.Result stays
                    // unset and the error path handles it.
                    InternalProxyClient.ExecuteCall<IiOSInternalProxy>(customerId, channel =>
                    {
                        var result = channel.GetDevice(deviceId);
                        e.Result = result;
                        return result;
                    });
                }
            }
        }

        private void PageLoad(object sender, EventArgs e)
        {
            // This placeholder shows until LoadDataCompleted clears the list; while it is selected
            // the properties button stays disabled.
            AddItemToLisView(this.m_listView, Resources.LOADING);
        }

        private void TableLayoutPanelResize(object sender, EventArgs e)
        {
            // Each column gets half the width less 4 pixels in total; for a 404 px list that is
            // 200 px each.
            this.m_appNameColumn.Width = (this.m_listView.Width - 4) / 2;
            this.m_versionColumn.Width = (this.m_listView.Width - 4) / 2;
        }

        #region Dynamic Sorting

        private void m_listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            this.m_itemComparer.Column = e.Column;

            // The version flag picks the numeric-part comparison; the match is by reference
            // against the designer column.
            this.m_itemComparer.IsVersionColumn = this.m_listView.Columns[e.Column] == this.m_versionColumn;

            // Determine whether the column is the same as the last column clicked.
            this.m_itemComparer.Order = this.m_itemComparer.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;

            // Perform the sort with these new sort options.
            this.m_listView.Sort();
            SetColumnArrow(this.m_listView, e.Column, this.m_itemComparer.Order);
        }

        /// <summary>
        ///     Dynamic Comparer to compare 2 rows against certain column based on the SortOrder
        /// </summary>
        private class ListViewItemComparer : System.Collections.IComparer
        {
            private int m_col;

            /// <summary>
            ///     Gets or sets the index of the column to sort.
            /// </summary>
            public int Column
            {
                get
                {
                    return this.m_col;
                }

                set
                {
                    this.m_col = value;
                }
            }

            /// <summary>
            ///     Gets or sets the ascending/descending order of the sort.
            /// </summary>
            public SortOrder Order
            {
                get
                {
                    return this.m_order;
                }

                set
                {
                    this.m_order = value;
                }
            }

            /// <summary>
            ///     Gets or sets whether the user clicked the column which displays the application version
            /// </summary>
            public bool IsVersionColumn
            {
                get
                {
                    return this.m_isVersionColumn;
                }

                set
                {
                    this.m_isVersionColumn = value;
                }
            }

            private SortOrder m_order = SortOrder.Ascending; /* Default sort order */
            private bool m_isVersionColumn;

            /// <summary>
            ///     Initializes a new instance of the ListViewItemComparer class providing the sorting characteristics.
            /// </summary>
            public ListViewItemComparer()
            {
            }

            /// <summary>
            ///     Compares 2 rows using dedicated comparer based on specified sort order and column.
            /// </summary>
            /// <param name="x">
            ///     The object to compare to y.
            /// </param>
            /// <param name="y">
            ///     The object to compare to x.
            /// </param>
            /// <returns>
            ///     A signed number indicating the relative values of x and y.  If less than zero, indicates x is less than y, if
            ///     zero indicates x equals y, if greater than zero x is greater than y.
            /// </returns>
            public int Compare(object x, object y)
            {
                var compareValue = 0;

                // Handle version comparison
                if (this.m_isVersionColumn)
                {
                    // Versions are split on dots and compared part by part: "1.10" sorts after
                    // "1.9" because 10 > 9 as numbers, where plain text order would put it first.
                    var first = ((ListViewItem)x).SubItems[this.m_col].Text.Split('.');
                    var second = ((ListViewItem)y).SubItems[this.m_col].Text.Split('.');

                    for (var i = 0; i < Math.Min(first.Length, second.Length); i++)
                    {
                        int f;
                        int s;
                        if (!int.TryParse(first[i], out f) || !int.TryParse(second[i], out s))
                        {
                            // When either part is not a whole number, that part is compared as
                            // text, so "1.2b" against "1.2" falls back to text order.
                            compareValue = string.Compare(first[i], second[i]);
                        }
                        else
                        {
                            // Plain subtraction works for small numbers but can overflow for parts
                            // near the int range.
                            compareValue = f - s;
                        }

                        if (compareValue != 0)
                        {
                            break;
                        }
                    }

                    if (compareValue == 0)
                    {
                        // With an equal common prefix the version with more parts sorts later:
                        // "1.2" comes before "1.2.0".
                        compareValue = first.Length - second.Length;
                    }
                }

                // Handle other columns comparison
                else
                {
                    // Get the values of the columns: x and y objects are ListViewItems
                    var stringX = ((ListViewItem)x).SubItems[this.m_col].Text;
                    var stringY = ((ListViewItem)y).SubItems[this.m_col].Text;
                    compareValue = string.Compare(stringX, stringY);
                }

                // Return the result of the comparison.
                return (this.m_order == SortOrder.Ascending) ? compareValue : -compareValue;
            }
        }
        #endregion

        #region Column Arrow
        // Import function used to retrieve handle of list view header,
        // which in turn used to get/set header item info.
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        // Import function used to retrieve/set info for given column header.
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr Handle, int msg, IntPtr wParam, ref HDITEM lParam);

        // Constants for communicating with Win32 API
        private const int HDI_FORMAT = 0x4;
        private const int HDF_SORTUP = 0x400;
        private const int HDF_SORTDOWN = 0x200;
        private const int LVM_FIRST = 0x1000;
        private const int LVM_GETHEADER = LVM_FIRST + 31;
        private const int HDM_FIRST = 0x1200;
        private const int HDM_GETITEM = HDM_FIRST + 11;
        private const int HDM_SETITEM = HDM_FIRST + 12;

        // Custom enumeration for setting sort order arrows.
        // Used in HDITEM structure
        // to reference format options for drawing arrows.
        [FlagsAttribute]
        private enum Format
        {
            SortDown = 0x200,
            SortUp = 0x400,
        }

        // Custom enumeration for setting mask options,
        // used to determine what options are set
        // for HDITEM structure.
        // In this file, the only mask needed is to set
        // the column header format via HDITEM.fmt field.
        [FlagsAttribute]
        private enum Mask
        {
            Format = 0x4,   // HDI_FORMAT
        }

        // Native structure used to retrieve or update info for specified column header.
        private struct HDITEM
        {
            public Mask mask;
            public int cxy;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszText;
            public IntPtr hbm;
            public int cchTextMax;
            public Format fmt;
            public IntPtr lParam;
            // _WIN32_IE >= 0x0300
            public int iImage;
            public int iOrder;
            // _WIN32_IE >= 0x0500
            public uint type;
            public IntPtr pvFilter;
            // _WIN32_WINNT >= 0x0600
            public uint state;
        }

        private static void SetColumnArrow(ListView listView, int index, SortOrder order)
        {
            // The header is a separate native window, and its handle is needed to read and write
            // each column's format.
            var headerHandle = SendMessage(listView.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            // Loop through all column's headers,
            // clearing arrows where needed,
            // and setting arrow for specified column
            // based on specified sort order.

            for (var colNumber = 0; colNumber < listView.Columns.Count; colNumber++)
            {
                var columnHeader = new HDITEM();

                // Set flags to only retrieve column header's current format.
                columnHeader.mask = Mask.Format;

                // For these header messages wParam is the column index, not a pointer.
                var lParam = new IntPtr(colNumber);

                // Retrieve column header's current formatting.
                SendMessage(headerHandle, HDM_GETITEM, lParam, ref columnHeader);

                // Column header is not the one we want to change,
                // so ensure arrows are cleared.
                // This is important for when the user clicks on another column,
                // and you wish to remove the arrow from the previous column.
                if (colNumber != index)
                {
                    // Both arrow bits are cleared on every other column, so at most one column
                    // shows an arrow.
                    columnHeader.fmt &= ~(Format.SortDown | Format.SortUp);
                }

                // Sets the up or down arrow based on the sort order.
                // These calls modify flags to raise certain bits.
                // The modified flags are used
                // to set the new header format.
                else if (order == SortOrder.Ascending)
                {
                    // Ensure the down arrow is not set.
                    columnHeader.fmt &= ~Format.SortDown;
                    columnHeader.fmt |= Format.SortUp;
                }
                else if (order == SortOrder.Descending)
                {
                    // Ensure the up arrow is not set.
                    columnHeader.fmt &= ~Format.SortUp;
                    columnHeader.fmt |= Format.SortDown;
                }

                // Send modified column header format back to Win32 API.
                SendMessage(headerHandle, HDM_SETITEM, lParam, ref columnHeader);
            }
        }
        #endregion

        #region Dialog open
        private void m_listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            var item = this.m_listView.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            // The button is disabled for the unknown and loading placeholders by matching their
            // text; an app whose name equals one of those strings is disabled too.
            this.m_properties.Enabled = item != null && item.SubItems[0].Text != Resources.UNKNOWN && item.SubItems[0].Text != Resources.LOADING;
        }

        private void m_properties_Click(object sender, EventArgs e)
        {
            var item = this.m_listView.SelectedItems.OfType<ListViewItem>().FirstOrDefault();
            if (item == null)
            {
                return;
            }

            this.m_dialog = new DeviceInstalledAppsPageDialog
            {
                Title = item.Text + " " + Resources.TITLE_PROPERTIES
            };

            // Rows without a tag, such as the no-applications row, open the dialog empty with only
            // a title.
            if (item.Tag != null)
            {
                var app = (DeviceInstalledApp)item.Tag;
                this.m_dialog.LoadData(app);
            }

            this.m_dialog.ShowDialog(this);
        }

        private void m_Items_DoubleClick(object sender, EventArgs e)
        {
            // Activation reuses the button's rule, so a placeholder row cannot open the dialog by
            // double-click.
            if (this.m_properties.Enabled)
            {
                this.m_properties_Click(sender, e);
            }
        }
        #endregion

    }
}
