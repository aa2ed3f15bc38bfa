using System;
using System.Collections;
using System.Runtime.InteropServices;
using Zalmevik.Garratia.Windows.MMCLib;

namespace Zalmevik.DirectControl.Util.UI
{
    /////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Property sheet.
    /// </summary>
    public abstract class PropertyPages
    {
        // Member variables
        protected ArrayList m_pages;    // array of either win32 propsheet pages or PropertyPage's
        /// <summary>
        /// Becomes PropSheetPage as soon as any Win32 handle is added and never switches back.
        /// Adding a PropertyPage leaves it unchanged.
        /// </summary>
        protected SheetType m_type;     // current type of the sheet

        // Member methods
        /// <summary>
        /// Display the property sheet.
        /// </summary>
        public abstract void Show();
        /// <summary>
        /// Constructor.
        /// </summary>
        protected PropertyPages()
        {
            m_pages = new ArrayList();
            // An empty sheet, or one holding only PropertyPages, reports WinForm.
            m_type = SheetType.WinForm;
        }
        /// <summary>
        /// Get the type of the property sheet.
        /// </summary>
        public SheetType Type { get { return m_type; } }
        /// <summary>
        /// Add a property sheet page.
        /// </summary>
        /// <param name="hPropSheetPage">Property sheet page.</param>
        public virtual void AddPage(IntPtr hPropSheetPage)
        {
            // A sheet contains either all win32 propsheet pages or PropertyPages
            m_type = SheetType.PropSheetPage;
            // Only this overload changes the type. A sheet that got one handle reports
            // PropSheetPage even if PropertyPages are also added.
            m_pages.Add(hPropSheetPage);
        }
        /// <summary>
        /// Add a property sheet page.
        /// </summary>
        /// <param name="page">Property sheet page.</param>
        public virtual void AddPage(PropertyPage page)
        {
            m_pages.Add(page);
        }
        /// <summary>
        /// Add pages to MMC property sheet.
        /// </summary>
        public virtual void AddPagesToMMCPropertySheet(IPropertySheetCallback psCallback)
        {
            // Pages go to MMC in AddPage order. Every element must be a PropertyPage or a boxed
            // IntPtr, because anything else fails the unboxing cast in the else branch.
            for (int i = 0; i < m_pages.Count; i++)
            {
                if (m_pages[i] is PropertyPage)
                {
                    // Win Forms .NET property sheet page
                    PropertyPage page = (PropertyPage)m_pages[i];
                    // MMC receives the page's own PropSheetPage handle, not the managed object.
                    psCallback.AddPage(page.PropSheetPage);
                }
                else
                {
                    // NOTE: for Win32 property sheet page we need to call MMCPropertyChangeNotify()
                    // after the sheet was dismissed - see MMCShowContextMenu() for details.
                    psCallback.AddPage((IntPtr)m_pages[i]);
                }
            }
        }

        //////////////////////////////////////////////////////////////////////////////////
        //
        // Win32 PropertySheet declarations
        //

        // enum PROPSHEETHEADER.dwFlags() values
        [Flags]
        internal enum PSH
        {
            DEFAULT             = 0x00000000,
            PROPTITLE           = 0x00000001,
            USEHICON            = 0x00000002,
            USEICONID           = 0x00000004,
            PROPSHEETPAGE       = 0x00000008,
            WIZARDHASFINISH     = 0x00000010,
            WIZARD              = 0x00000020,
            USEPSTARTPAGE       = 0x00000040,
            NOAPPLYNOW          = 0x00000080,
            USECALLBACK         = 0x00000100,
            HASHELP             = 0x00000200,
            MODELESS            = 0x00000400,
            RTLREADING          = 0x00000800,
            WIZARDCONTEXTHELP   = 0x00001000,
            /// <summary>
            /// These are bit flags combined with OR, not a sequence, so their order in this list
            /// carries no meaning.
            /// </summary>
            WIZARD97            = 0x01000000,
            WATERMARK           = 0x00008000,
            USEHBMWATERMARK     = 0x00010000,   // user pass hbmWatermark instead of pszbmWatermark
            USEHPLWATERMARK     = 0x00020000,
            STRETCHWATERMARK    = 0x00040000,
            HEADER              = 0x00080000,
            USEHBMHEADER        = 0x00100000,
            USEPAGELANG         = 0x00200000,  // use frame dialog template matched to page
            WIZARD_LITE         = 0x00400000,
            NOCONTEXTHELP       = 0x02000000,
        }
        // layout structure to PROPSHEETHEADER.pszIcon and PROPSHEETHEADER.hIcon
        [StructLayout(LayoutKind.Explicit)]
        internal struct UNION_ICON
        {
            /// <summary>
            /// Both fields at offset 0 share one slot, as in a C union. dwFlags decides which one
            /// is read.
            /// </summary>
            [FieldOffset(0)]
            public IntPtr hIcon;        // icon when PSH_USEHICON is set
            [FieldOffset(0)]
            public IntPtr pszIcon;      // id of the icon when PSH_USEICON is set
        }
        // layout structure to PROPSHEETHEADER.startpageUnion
	    [StructLayout(LayoutKind.Explicit)]
        internal struct UNION_STARTPAGE
	    {
            /// <summary>
            /// A 32-bit index and a pointer overlap here. The union is pointer-sized, so it is 8
            /// bytes in a 64-bit process.
            /// </summary>
            [FieldOffset(0)]
            public UInt32 nStartPage;        // index of the page when PSH_USEPSTARTPAGE is set
            [FieldOffset(0)]
            public IntPtr pStartPage;    // identify of the page when PSH_USEPSTARTPAGE is set
	    }
        // layout structure to PROPSHEETHEADER.pspUnion
	    [StructLayout(LayoutKind.Explicit)]
        internal struct UNION_PROPSHEETPAGE
	    {
            /// <summary>
            /// Which pointer is meant depends on PSH.PROPSHEETPAGE being set in dwFlags.
            /// </summary>
            [FieldOffset(0)]
            public IntPtr ppsp;              // pts to an array of page 
            [FieldOffset(0)]
            public IntPtr phpage;            // pts to an array of hPages
	    }
        // struct PROPSHEETHEADER
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        internal struct PROPSHEETHEADER
        {
            /// <summary>
            /// Must hold Marshal.SizeOf of this struct before the call, or PropertySheet rejects
            /// the header.
            /// </summary>
            public UInt32 dwSize;
            public UInt32 dwFlags;
            public IntPtr hwndParent;
            public IntPtr hInstance;
            public UNION_ICON iconUnion;
            /// <summary>
            /// CharSet.Auto marshals this as a Unicode string on Windows NT-based systems.
            /// </summary>
            public string pszCaption;
            public UInt32 nPages;
            public UNION_STARTPAGE startpageUnion;
            public UNION_PROPSHEETPAGE pspUnion;
            /// <summary>
            /// The delegate must stay referenced while the sheet is open, or the GC may collect it
            /// while native code still calls it.
            /// </summary>
            public PropSheetProc pfnCallback;
        }
        // vaild types for the pProc parameter of the property sheet page callback
        internal delegate int PropSheetProc(IntPtr hwndDlg, uint uMsg, IntPtr lParam);
        // create a permanent property sheet. See prsht.h
        [DllImport("comctl32.dll", CharSet=CharSet.Auto)]
        internal static extern int PropertySheet([In]ref PROPSHEETHEADER lppsph);
        // declared in WinBase.h
        [DllImport("Kernel32.dll")]
        internal static extern uint GetLastError();

        //////////////////////////////////////////////////////////////////////////////////
        //
        // Enumerations
        //

        /// <summary>
        /// A property sheet may contain either PropSheetPages (i.e. win32 property sheet
        /// pages) or propert sheet pages that .NET Win Forms application provides. To
        /// avoid extra casts the pages are stored in an ArrayList as System.Object's and
        /// the enumeration is used to determine the type of the object of which the pages
        /// in the collection consist of right away.
        /// </summary>
        public enum SheetType
        {
            /// <summary>
            /// WinForm is 0, so a new sheet starts as WinForm.
            /// </summary>
            WinForm         = 0,
            PropSheetPage   = 1,
        };
    }
}
