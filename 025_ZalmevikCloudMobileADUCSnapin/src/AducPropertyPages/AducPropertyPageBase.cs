using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.DirectoryServices;

using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

#pragma warning disable 672, 809

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.AducPropertyPages
{
    /// <summary>
    /// base class for ADUC property pages
    /// </summary>
    public abstract class AducPropertyPageBase : Native.IShellExtInit, Native.IShellPropSheetExt
    {
        // Holds propsheet pages to add
        private ArrayList m_pages = new ArrayList();

        /// <summary>
        /// Constructor
        /// </summary>
        public AducPropertyPageBase()
        {
        }

        /// <summary>
        /// The static constructor runs once before any derived page is created, so logging is ready
        /// before Initialize or AddPages run.
        /// </summary>
        static AducPropertyPageBase()
        {
            Log.Initialize();
        }

        /// <summary>
        /// Add a propsheet page
        /// </summary>
        /// <param name="page"></param>
        protected void AddPage(Zalmevik.Garratia.Windows.PropertyPage.PropertyPage page)
        {
            // Pages are only collected here. They reach the sheet after the derived AddPages
            // returns.
            m_pages.Add(page);
        }

        //
        // C++ native methods
        //

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        protected static extern UInt16 RegisterClipboardFormat(string format);

        /// <summary>
        /// Implementations may receive a null array, or an array with null slots for objects whose
        /// cache refresh failed.
        /// </summary>
        protected abstract void AddPages(DirectoryEntry[] entries);

        Native.IDataObject m_dataObj;

        /// <summary>
        /// Initialize the extension
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="dataObj"></param>
        /// <param name="keyID"></param>
        public void Initialize(IntPtr folder, IntPtr dataObj, uint keyID)
        {
            // Get data object
            m_dataObj = (Native.IDataObject)Marshal.GetObjectForIUnknown(dataObj);
        }

        /// <summary>
        /// Get list of objects selected in ADUC
        /// </summary>
        /// <param name="entries"></param>
        /// <returns></returns>
        private int GetDirectoryObjects(out DirectoryEntry[] entries)
        {
            // Value name used to retrieve object names
            ushort format = RegisterClipboardFormat("DsObjectNames");

            // Configure used to retrieve data
            Native.FORMATETC format_etc = new Native.FORMATETC();
            // The constants follow the standard COM meanings: DVASPECT_CONTENT, lindex -1 for all
            // data, and TYMED_HGLOBAL.
            format_etc.cfFormat = format;
            format_etc.ptd = IntPtr.Zero;
            format_etc.dwAspect = 1;
            format_etc.lindex = -1;
            format_etc.tymed = 1;
            Native.STGMEDIUM medium = new Native.STGMEDIUM();

            // Get data
            int ret = m_dataObj.GetData(ref format_etc, ref medium);
            // The method returns 1, which is not a failure HRESULT. The caller gets no exception
            // from it and continues with entries left null.
            if (ret != 0)
            {
                Log.Error(Resources.ERROR_DSOBJECTNAMES_GETDATA);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.ERROR_DSOBJECTNAMES_GETDATA);
                entries = null;
                return 1;
            }

            // The HGLOBAL starts with a DSOBJECTNAMES header, and the DSOBJECT records follow it
            // directly.
            Native.DSOBJECTNAMES names = (Native.DSOBJECTNAMES)Marshal.PtrToStructure(medium.hGlobal, typeof(Native.DSOBJECTNAMES));

            // Number of objects
            uint count = names.cItems;
            Log.Information("Property page data object namespace: {0}", names.clsidNamespace);

            // Address of first object
            IntPtr offset = Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.hGlobal, Marshal.SizeOf(typeof(Native.DSOBJECTNAMES)));

            // Create objects
            entries = new DirectoryEntry[count];

            for (int i = 0; i < (int)count; ++i)
            {
                // Get unmanaged data at offset
                Native.DSOBJECT d = (Native.DSOBJECT)Marshal.PtrToStructure(offset, typeof(Native.DSOBJECT));
                offset = Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(offset, Marshal.SizeOf(typeof(Native.DSOBJECT)));

                // Get object pointers
                string name = Marshal.PtrToStringUni(Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.hGlobal, d.offsetName));
                Log.Information("Property page object: {0}", name); // NOTE: LDAP path

                string type = Marshal.PtrToStringUni(Zalmevik.DirectControl.Util.Interop.OffsetIntPtr(medium.hGlobal, d.offsetClass));
                Log.Information("Property page Object class: {0}", type);

                // Update array
                entries[i] = ADHelper.GetDirectoryEntryFromSpecifiedDC(name);
                // A failed refresh leaves a null slot, which keeps indexes aligned with the
                // selection. The continue skips the log line that would dereference it.
                try
                {
                    entries[i].RefreshCache();
                }
                catch (Exception exp)
                {
                    Log.Error("Could not get the Directory Entry, ldap path : {0} : {1}", name, exp);
                    entries[i] = null;
                    continue;
                }
                Log.Information("Display specifier - Property page loaded object: {0} : {1}", entries[i].Path, entries[i].SchemaClassName);
            }

            // Only 0 reaches this line, since a nonzero GetData result returns earlier.
            return ret;
        }

        /// <summary>
        /// Add property pages
        /// </summary>
        /// <param name="addPage"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public int AddPages(IntPtr addPage, IntPtr param)
        {
            try
            {
                // Get Active Directory Object
                DirectoryEntry[] entries;
                // GetExceptionForHR returns null for 0 and for other non-failure codes.
                Exception ex = Marshal.GetExceptionForHR(GetDirectoryObjects(out entries));
                if (ex != null)
                {
                    Log.Error("Could not get the Directory Entry {0}", ex);
                    entries = null;
                }

                // Allow derived class to add property page
                AddPages(entries);

                // Add to Active Directory's propsheet
                foreach (Zalmevik.Garratia.Windows.PropertyPage.PropertyPage page in m_pages)
                {
                    IntPtr pPage = page.PropSheetPage;
                    // Each page's native PROPSHEETPAGE is passed to the shell's add-page callback
                    // together with the caller's param.
                    Zalmevik.DirectControl.Util.Interop.Invoke(addPage, new[] { pPage, param });
                }

                // The first entry can be null, as described for AddPages(DirectoryEntry[]).
                if (entries != null && entries.Length > 0 && entries[0] != null)
                {
                    Log.Information("Display Specifier - Load Property page for object: {0} : {1}", entries[0].Path, entries[0].SchemaClassName);
                }
            }
            catch (COMException e)
            {
                // A COMException is logged but still falls through to return 0. Any other
                // exception returns 1.
                Log.Error(Resources.ERROR_ISHELLPROSHEETEXT_ADDPAGES, e);
            }
            catch (Exception e)
            {
                Log.Error(Resources.ERROR_ISHELLPROSHEETEXT_ADDPAGES, e);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Replace property page
        /// </summary>
        /// <param name="pageID"></param>
        /// <param name="replaceWith"></param>
        /// <param name="param"></param>
        public void ReplacePage(uint pageID, IntPtr replaceWith, IntPtr param)
        {

        }
    }
}
