using System;
using System.Collections;
using System.Runtime.InteropServices;
using Zalmevik.DirectControl.Util.UI;

namespace Zalmevik.DirectControl.Util
{
    /// <summary>
    /// The property sheet half of PropSheetHost: shows the given page handles in a comctl32
    /// property sheet owned by the parent window.
    /// </summary>
    public partial class PropSheetHost
    {
        /// <param name="ADsPath">ADsPath of the object; it is the sheet's caption when none is given</param>
        /// <param name="hPropSheetPage">HPROPSHEETPAGE handles (IntPtr) of the pages</param>
        /// <param name="caption">Sheet caption, or null</param>
        /// <param name="callback">Property sheet callback, or null</param>
        internal void Show(string ADsPath, IList hPropSheetPage, string caption, PropertyPages.PropSheetProc callback)
        {
            PropertyPages.PROPSHEETHEADER header = new PropertyPages.PROPSHEETHEADER();
            header.dwSize = (uint)Marshal.SizeOf(typeof(PropertyPages.PROPSHEETHEADER));
            header.dwFlags = (uint)PropertyPages.PSH.PROPTITLE | (callback != null ? (uint)PropertyPages.PSH.USECALLBACK : 0);
            header.hwndParent = m_hwndParent;
            header.hInstance = m_hInstance;
            header.pszCaption = caption ?? ADsPath;
            header.nPages = (uint)hPropSheetPage.Count;
            header.pfnCallback = callback;

            IntPtr pages = Marshal.AllocHGlobal(IntPtr.Size * hPropSheetPage.Count);
            try
            {
                for (int i = 0; i < hPropSheetPage.Count; i++)
                {
                    Marshal.WriteIntPtr(pages, i * IntPtr.Size, (IntPtr)hPropSheetPage[i]);
                }
                header.pspUnion.phpage = pages;
                PropertyPages.PropertySheet(ref header);
            }
            finally
            {
                Marshal.FreeHGlobal(pages);
            }
        }
    }
}
