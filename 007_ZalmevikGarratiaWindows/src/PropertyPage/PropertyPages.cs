/*
 * Keeps an ordered list of property pages and declares the comctl32 structures and flags needed to
 * show them as a native property sheet. Each entry is either a raw page handle (IntPtr) or a
 * PropertyPage control, and both kinds go into the same untyped ArrayList. Type starts as WinForm
 * and switches to PropSheetPage as soon as any handle is added. Derived classes decide how to
 * present the pages by implementing Show.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows.PropertyPage
{
    /// <summary>
    /// Abstract Property pages object. It is used to manage both the default
    /// property pages and external property pages
    /// </summary>
    public abstract class PropertyPages
    {
        /// <summary>
        /// Both fields sit at offset 0, so the union takes one pointer's space and holds either an
        /// icon handle or a pointer to an icon resource name, never both.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct UNION_ICON
        {
            [FieldOffset(0)]
            public IntPtr hIcon;

            [FieldOffset(0)]
            public IntPtr pszIcon;
        }

        /// <summary>
        /// A page index and a pointer to a start-page name share the same storage; nStartPage
        /// overlaps only the low four bytes of pStartPage.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct UNION_STARTPAGE
        {
            [FieldOffset(0)]
            public uint nStartPage;

            [FieldOffset(0)]
            public IntPtr pStartPage;
        }

        /// <summary>
        /// One slot holds either a pointer to an array of page structures or a pointer to an array
        /// of page handles, sharing the same bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct UNION_PROPSHEETPAGE
        {
            [FieldOffset(0)]
            public IntPtr ppsp;

            [FieldOffset(0)]
            public IntPtr phpage;
        }

        /// <summary>
        /// A delegate used as a prototype for the property sheet callback
        /// </summary>
        internal delegate int PropSheetProc(IntPtr hwndDlg, uint uMsg, IntPtr lParam);

        /// <summary>
        /// The field order must match the native header prefix exactly, because the structure is
        /// passed by reference to PropertySheet below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal struct PROPSHEETHEADER
        {
            public uint dwSize;
            public uint dwFlags;
            public IntPtr hwndParent;
            public IntPtr hInstance;
            public UNION_ICON iconUnion;
            public string pszCaption;
            public uint nPages;
            public UNION_STARTPAGE startpageUnion;
            public UNION_PROPSHEETPAGE pspUnion;
            public PropSheetProc pfnCallback;
        }

        [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
        internal static extern int PropertySheet(ref PROPSHEETHEADER lppsph);

        [DllImport("Kernel32.dll")]
        internal static extern uint GetLastError();

        /// <summary>
        /// Marked as flags, so values are meant to be OR-ed together into the header's dwFlags.
        /// </summary>
        [Flags]
        internal enum PSH : int
        {
            DEFAULT = 0x00000000,
            PROPTITLE = 0x00000001,
            USEHICON = 0x00000002,
            USEICONID = 0x00000004,
            PROPSHEETPAGE = 0x00000008,
            WIZARDHASFINISH = 0x00000010,
            WIZARD = 0x00000020,
            USEPSTARTPAGE = 0x00000040,
            NOAPPLYNOW = 0x00000080,
            USECALLBACK = 0x00000100,
            HASHELP = 0x00000200,
            MODELESS = 0x00000400,
            RTLREADING = 0x00000800,
            WIZARDCONTEXTHELP = 0x00001000,
            WIZARD97 = 0x01000000,
            WATERMARK = 0x00008000,
            USEHBMWATERMARK = 0x00010000,
            USEHPLWATERMARK = 0x00020000,
            STRETCHWATERMARK = 0x00040000,
            HEADER = 0x00080000,
            USEHBMHEADER = 0x00100000,
            USEPAGELANG = 0x00200000,
            WIZARD_LITE = 0x00400000,
            NOCONTEXTHELP = 0x02000000
        }

        public enum SheetType : int
        {
            WinForm,
            PropSheetPage,
        }

        /// <summary>
        /// Holds IntPtr and PropertyPage items side by side, so code reading it must check each
        /// element's type.
        /// </summary>
        protected ArrayList m_pages;
        protected SheetType m_type;

        protected PropertyPages()
        {
            m_pages = new ArrayList();
            m_type = SheetType.WinForm;
        }

        /// <summary>
        /// Type of sheet
        /// </summary>
        public SheetType Type
        {
            get
            {
                return this.m_type;
            }
        }

        /// <summary>
        /// Add a page into the property pages
        /// </summary>
        /// <param name="hPropSheetPage"></param>
        public virtual void AddPage(IntPtr hPropSheetPage)
        {
            // Adding even one handle marks the whole collection as PropSheetPage, and nothing here
            // resets it to WinForm.
            this.m_type = SheetType.PropSheetPage;
            this.m_pages.Add(hPropSheetPage);
        }

        /// <summary>
        /// Add a win form based page into the property pages
        /// </summary>
        public virtual void AddPage(PropertyPage page)
        {
            // Unlike the handle overload, this leaves m_type unchanged.
            this.m_pages.Add(page);
        }


        /// <summary>
        /// Show the property sheet in a modeless, modal or propertysheet manner
        /// </summary>
        public abstract void Show();
    }    
}
