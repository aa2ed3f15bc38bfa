using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Zalmevik.Garratia.Windows.MMCLib;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin
{
    /// <summary>
    /// MMC hands a multi-selection as one composite data object: CCF_MMC_MULTISELECT_DATAOBJECT
    /// marks it, and CCF_MULTI_SELECT_SNAPINS holds an SMMCDataObjects block (a DWORD count, then
    /// one IDataObject pointer per snap-in whose items are selected).
    /// </summary>
    static class DataObjectHelper
    {
        private const string CCF_MMC_MULTISELECT_DATAOBJECT = "CCF_MMC_MULTISELECT_DATAOBJECT";
        private const string CCF_MULTI_SELECT_SNAPINS = "CCF_MULTI_SELECT_SNAPINS";

        /// <summary>
        /// Calls the handler once for each data object inside a multi-selection, or once for the
        /// data object itself when it is a single selection.
        /// </summary>
        public static void HandleMultiSelectDataObject(Zalmevik.Garratia.Windows.MMCLib.IDataObject dataObject, Action<Zalmevik.Garratia.Windows.MMCLib.IDataObject> handler)
        {
            IntPtr multiSelect = GetHGlobal(dataObject, CCF_MMC_MULTISELECT_DATAOBJECT);
            if (multiSelect != IntPtr.Zero && Marshal.ReadInt32(multiSelect) != 0)
            {
                IntPtr snapins = GetHGlobal(dataObject, CCF_MULTI_SELECT_SNAPINS);
                if (snapins != IntPtr.Zero)
                {
                    int count = Marshal.ReadInt32(snapins);
                    for (int i = 0; i < count; i++)
                    {
                        // The pointer array is aligned to the pointer size after the count.
                        IntPtr item = Marshal.ReadIntPtr(snapins, IntPtr.Size * (i + 1));
                        handler((Zalmevik.Garratia.Windows.MMCLib.IDataObject)Marshal.GetObjectForIUnknown(item));
                    }
                    return;
                }
            }
            handler(dataObject);
        }

        private static IntPtr GetHGlobal(Zalmevik.Garratia.Windows.MMCLib.IDataObject dataObject, string formatName)
        {
            var format = new FORMATETC { cfFormat = Native.RegisterClipboardFormat(formatName), ptd = IntPtr.Zero, dwAspect = DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = TYMED.TYMED_HGLOBAL };
            var medium = new STGMEDIUM();
            return dataObject.GetData(ref format, ref medium) == MMC.S_OK ? medium.unionmember : IntPtr.Zero;
        }
    }
}
