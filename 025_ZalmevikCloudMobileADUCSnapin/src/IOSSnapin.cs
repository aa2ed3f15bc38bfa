/*
 * Extends Active Directory Users and Computers with property pages and a task context menu for
 * directory objects, built on the MMC library's snapin base. The constructor opens a per-session
 * named mutex, hooks process-wide exception handlers and starts the background GP mode fetch,
 * which Dispose cancels. CreatePropertyPages and AddMenuItems both read each selected object's
 * path and class from the DsObjectNames clipboard format. AddMenuItems records every menu item it
 * registers in m_menuItems, so Command can map the id that MMC returns back to that item and run
 * it.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.DirectControl.Util;
using Zalmevik.Garratia.Windows.PropertyPage;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.PropertyPages;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Log = Zalmevik.Cloud.Mobile.ProxyClient.Log;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin
{
    /// <summary>
    ///     Implementation of the ZalmevikAD snapin using MMC SnapInLib
    /// </summary>
    /// <remarks>
    ///     MMC Extension Library -- Microsoft Management Console Extension Library
    /// </remarks>
    [SnapinAttribute(PRODUCT_NAME, COMPANY_NAME, VERSION, false)]
    [ComVisible(true)]
    [ProgId("Zalmevik.iOS.Aduc")]
    [Guid(GUID)]
    [SnapinType("PropertySheet",
        new string[] { },
        new String[] { "{BF967ABA-0DE6-11D0-A285-00AA003049E2}",  //organization unit
                       "{BF967A86-0DE6-11D0-A285-00AA003049E2}",  //computer component
                       "{4828CC14-1437-45bc-9B07-AD6F015E5F28}"}  //connection point
    )]
    [SnapinType("ContextMenu", new string[] { }, new string[] { "{BF967A86-0DE6-11D0-A285-00AA003049E2}" } //computer component
    )]

    public class IOSSnapin : SnapinBase
    {
        private const string GUID = "2354ABD4-A1F4-43D5-B221-CB1620258CC3";
        private const string PROG_ID = "Zalmevik.iOS.Aduc";
        internal const string PRODUCT_NAME = "Zalmevik Cloud Management ADUC extension";
        internal const string COMPANY_NAME = "Zalmevik Corporation";
        internal const string VERSION = "1.0";
        private const string DSOBJECTNAMES = "DsObjectNames";
        private const string USER = "user";
        private const string COMPUTER = "computer";
        private const string OPERATING_SYSTEM = "operatingSystem";
        // A command id is the list index plus this base, so the first registered item gets id 1
        // rather than 0; Command subtracts the base again.
        private const int COMMAND_ID_BASE = 1;
        // Rebuilt on each AddMenuItems call; its indexes must match the ids given to MMC until the
        // next rebuild.
        private readonly IList<ContextMenuItem> m_menuItems = new List<ContextMenuItem>();
        private Mutex m_mutex;
        private FetchGpModeWorker m_gpworker;
       
        static IOSSnapin()
        {
            // Runs once before the first instance is created, so logging is ready for the
            // constructor and for the fetch worker it starts.
            Log.Initialize();
        }

        public IOSSnapin()
        {
            bool createNewMutex;
            int sessionId = Process.GetCurrentProcess().SessionId;
            // initiallyOwned is false, so the mutex is only opened and never acquired. Because the
            // name ends with the session id, each session gets its own object in the Global
            // namespace; session 2, for example, ends in "_2".
            m_mutex = new Mutex(false, string.Format(@"Global\Zalmevik_Cloud_Management_Suite$_{0}", sessionId), out createNewMutex);
            // UI-thread exceptions show an error dialog, while domain-level unhandled exceptions
            // are only logged, because the runtime ends the process after that event fires.
            Application.ThreadException += HandleApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += HandleCurrentDomainUnhandledException;
            AutoUpdateNotify.Show();
            m_gpworker = new FetchGpModeWorker();
            m_gpworker.StartFetchGpModeForTenants();
        }

        /// <summary>
        /// Cancels the pending GpMode fetch and keeps the mutex alive until disposal.
        /// </summary>
        /// <param name="disposing">Whether or not to dispose</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops the fetch from querying further hosts once the snap-in is being disposed.
                m_gpworker.CancelFetchGpMode();
                if (m_mutex != null)
                {
                    GC.KeepAlive(m_mutex);
                    Log.Trace("Expiring mutex");
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Create property pages
        /// </summary>
        /// <param name="lpProvider">Call back interface to add property page</param>
        /// <param name="handle">Parameter for all the pages</param>
        /// <param name="lpDataObject">Property page data object</param>
        /// <returns>1 if an error occurred; otherwise 0</returns>
        protected override int CreatePropertyPages(IPropertySheetCallback lpProvider, IntPtr handle,
            Zalmevik.Garratia.Windows.MMCLib.IDataObject lpDataObject)
        {
            int ret = MMC.S_OK;

            try
            {
                // RegisterClipboardFormat returns the same id for the same name on every call, so
                // registering again on each request yields the id the data object uses.
                short rootCookie = Native.RegisterClipboardFormat(DSOBJECTNAMES);
                var format = new FORMATETC {cfFormat = rootCookie, ptd = IntPtr.Zero, dwAspect = DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = TYMED.TYMED_HGLOBAL};
                var medium = new STGMEDIUM();
                // On a non-success result no pages are added and S_FALSE is returned.
                ret = lpDataObject.GetData(ref format, ref medium);
                if (ret != MMC.S_OK)
                {
                    Log.Error("Failed to retrieve data from medium.");
                    return MMC.S_FALSE;
                }

                // The medium holds a DSOBJECTNAMES header followed by an array of DSOBJECT
                // entries; the name and class offsets in each entry count from the start of the
                // block, not from the entry.
                var names = (Native.DSOBJECTNAMES)Marshal.PtrToStructure(medium.unionmember, typeof(Native.DSOBJECTNAMES));
                Log.Information("Property page data object namespace: {0}", names.clsidNamespace);
                // Only the first DSOBJECT is read, so with several objects selected the pages
                // describe the first one.
                var name = (Native.DSOBJECT)Marshal.PtrToStructure(Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.unionmember, Marshal.SizeOf(typeof(Native.DSOBJECTNAMES))), typeof(Native.DSOBJECT));
                var objPtr = Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.unionmember, name.offsetName);
                var strObj = Marshal.PtrToStringUni(objPtr);
                Log.Information("Property page object: {0}", strObj);
                objPtr = Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.unionmember, name.offsetClass);
                var objClass = Marshal.PtrToStringUni(objPtr);
                Log.Information("Property page Object class: {0}", objClass);

                // Add assigned devices page
                PropertyPageFactory.GetFactory<AssignedDevicesPage>().AddPage(this, () => AssignedDevicesPage.CreatePage(strObj, objClass), page => lpProvider.AddPage(page.PropSheetPage),
                    Resx.GetString(() => Resources.ASSIGNED_DEVICES_PAGE_TITLE), null);

                // Add device profile page
                PropertyPageFactory.GetFactory<DevicePropertyPage>().AddPage(this, () => DevicePropertyPage.CreatePage(strObj, objClass), page => lpProvider.AddPage(page.PropSheetPage),
                    Resx.GetString(() => Resources.DEVICE_PROPERTY_PAGE_TITLE), null);

                // Add device installed apps page
                PropertyPageFactory.GetFactory<DeviceInstalledAppsPage>().AddPage(this, () => DeviceInstalledAppsPage.CreatePage(strObj, objClass), page => lpProvider.AddPage(page.PropSheetPage),
                    Resx.GetString(() => Resources.DEVICE_INSTALLED_APPS_PAGE_TITLE), null);
            }
            catch (Exception ex)
            {
                // Any exception while reading the medium or adding pages is logged and reported as
                // S_FALSE.
                Log.Error("Cannot create property page : {0}", ex);
                ret = MMC.S_FALSE;
            }

            return ret;
        }

        public override void AddMenuItems(IntPtr piDataObject, IContextMenuCallback piCallback, ref int pInsertionAllowed)
        {
            try
            {
                var obj = (Zalmevik.Garratia.Windows.MMCLib.IDataObject)Marshal.GetObjectForIUnknown(piDataObject);
                // Starts true and is cleared by the first object whose class is not computer; a
                // data object whose GetData fails is skipped and leaves the flag unchanged.
                bool allComputers = true;
                List<string> paths = new List<string>();
                // For a multiple selection the callback runs once per contained data object, and
                // all of them add their paths to the shared list.
                DataObjectHelper.HandleMultiSelectDataObject(obj, dataObject =>
                {
                    short rootCookie = Native.RegisterClipboardFormat(DSOBJECTNAMES);
                    var format = new FORMATETC { cfFormat = rootCookie, ptd = IntPtr.Zero, dwAspect = DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = TYMED.TYMED_HGLOBAL };
                    var medium = new STGMEDIUM();
                    int ret = dataObject.GetData(ref format, ref medium);
                    if (ret != MMC.S_OK)
                    {
                        Log.Error("Failed to retrieve data from medium.");
                        return;
                    }

                    var names = (Native.DSOBJECTNAMES)Marshal.PtrToStructure(medium.unionmember, typeof(Native.DSOBJECTNAMES));
                    uint count = names.cItems;
                    Log.Information("Property page data object namespace: {0}", names.clsidNamespace);
                    var dsObjectArray = Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.unionmember, Marshal.SizeOf(typeof(Native.DSOBJECTNAMES)));
                    Log.Information("Number of selected items: {0}", count);
                    Native.DSOBJECT name;
                    for (int i = 0; i < count; i++)
                    {
                        // Entries lie back to back after the header, so entry i starts i DSOBJECT
                        // sizes past the start of the array.
                        int dsObjectArrayOffset = i * Marshal.SizeOf(typeof(Native.DSOBJECT));
                        name = (Native.DSOBJECT)Marshal.PtrToStructure(Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(dsObjectArray, dsObjectArrayOffset), typeof(Native.DSOBJECT));
                        var objPtr = Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.unionmember, name.offsetName);
                        var strObj = Marshal.PtrToStringUni(objPtr);
                        Log.Information("Property page object: {0}", strObj);
                        objPtr = Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.unionmember, name.offsetClass);
                        var objClass = Marshal.PtrToStringUni(objPtr);
                        Log.Information("Property page Object class: {0}", objClass);
                        // The comparison ignores case. A user or any other class ends this
                        // object's loop and, through allComputers, stops the whole menu from being
                        // added.
                        if (string.Compare(objClass, COMPUTER, true) != 0)
                        {
                            allComputers = false;
                            break;
                        }
                        // Repeats across data objects are dropped regardless of case, so a
                        // computer selected twice yields one Computer.
                        if (!paths.Contains(strObj, StringComparer.OrdinalIgnoreCase))
                        {
                            paths.Add(strObj);
                        }
                    }
                });

                // Cleared even when no menu is added, so a later Command with an old id finds no
                // item.
                m_menuItems.Clear();

                // The menu is added only when every selected object is a computer and MMC allows
                // task items. With no collected paths, All is true on the empty list and the menu
                // is built from an empty sequence.
                if (allComputers &&
                    (pInsertionAllowed & (uint)InsertionFlags.CCM_INSERTIONALLOWED_TASK) > 0)
                {
                    // Get all the computers by paths
                    var computers = paths.Select(path => ADHelper.GetDirectoryEntryFromSpecifiedDC(path)).Select(de => new Computer(de)).ToList();

                    // All computers are iOS
                    if (computers.All(c => c.IsiOS))
                    {
                        // Build the menu
                        var items = DeviceMenu.GetMenuItems(computers.Where(c => c.IsiOS),null,false);

                        // Add all menus
                        foreach (var item in GetMenuItems(items, (uint)InsertionFlags.CCM_INSERTIONPOINTID_3RDPARTY_TASK))
                        {
                            // Add the whole menu to the UI
                            var menu = item;
                            // Items arrive parent first, each followed by its subitems, so a popup
                            // is added before the children that name it as their insertion point.
                            piCallback.AddItem(ref menu);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Cannot add menu items : {0}", ex);
            }
        }

        // Flattens the menu tree depth first, appends each item to m_menuItems and gives it the id
        // list index plus COMMAND_ID_BASE. For top-level A with children A1 and A2, followed by B,
        // the ids are A=1, A1=2, A2=3 and B=4, given a list cleared beforehand.
        private IEnumerable<CONTEXTMENUITEM> GetMenuItems(IEnumerable<ContextMenuItem> items, uint insertionPointId)
        {
            var ret = new List<CONTEXTMENUITEM>();

            // Add each menu
            foreach (var item in items)
            {
                m_menuItems.Add(item);

                // Items with children become popups; a disabled item also gets DISABLED and
                // GRAYED.
                var uFlags = item.SubItems.Any() ? MF.POPUP : MF.ENABLED;
                if (!item.IsEnabled)
                {
                    uFlags = uFlags | MF.DISABLED | MF.GRAYED;
                }

                int fSpecialFlags = item.SubItems.Any()
                        ? (int)InsertionFlags.CCM_SPECIAL_SUBMENU
                        : 0;

                var cmdId = m_menuItems.Count - 1 + COMMAND_ID_BASE;
                ret.Add(new CONTEXTMENUITEM
                {
                    strName = item.Name,
                    strStatusBarText = item.Desc,
                    lCommandID = cmdId,
                    lInsertionPointID = insertionPointId,
                    fFlags = (int)uFlags,
                    fSpecialFlags = fSpecialFlags
                });

                // The recursion passes the parent's command id as the insertion point, so the
                // children are placed under the submenu that CCM_SPECIAL_SUBMENU marks on the
                // parent.
                ret.AddRange(GetMenuItems(item.SubItems, (uint)cmdId));
            }

            return ret;
        }

        public override void Command(int lCommandId, IntPtr piDataObject)
        {
            // Converts the id back to a list index; ids outside the last built menu, such as 0 or
            // anything past the count, are ignored.
            lCommandId -= COMMAND_ID_BASE;
            if (lCommandId >= 0 && lCommandId < m_menuItems.Count)
            {
                using (new CursorSwitch(this, Cursors.WaitCursor))
                {
                    m_menuItems[lCommandId].Invoke();
                }
            }
        }

        private static void HandleApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Zalmevik.Garratia.Windows.MessageBox.ShowUnexpectedError(e.Exception);
        }

        private static void HandleCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs; by the time this fires the process is already terminating.
            Log.Critical("Program is terminating because there is an unhandled exception from worker thread.  Details:{0}", e.ExceptionObject);
        }
    }
}
