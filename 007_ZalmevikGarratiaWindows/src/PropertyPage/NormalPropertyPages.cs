/*
 * Displays the pages held by the base class as one property sheet. The sheet type decides between
 * a WinForms PropertySheet and the Win32 PropertySheet call, and the constructor's flag decides
 * between modal and modeless display. In the modal case the outcome is recorded as OK or Cancel in
 * DialogResult.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Windows.PropertyPage {
    public class NormalPropertyPages : PropertyPages {

        IWin32Window m_owner;
        string m_title;
        bool m_modal;
        DialogResult m_dlgres;
        /// <summary>
        /// Read only by the WinForms path; the Win32 header built below sets no help flag.
        /// </summary>
        bool m_helpButton = true;
        public NormalPropertyPages(IWin32Window owner, string title, bool modal)
            : base() {
            // A null title becomes empty, so both paths get a caption string.
            m_title = title == null ? string.Empty : title;
            m_owner = owner;
            m_modal = modal;
        }
            
        #region Property
        
        /// <summary>
        /// Stays at DialogResult.None for modeless sheets, since only modal display sets it.
        /// </summary>
        public DialogResult DialogResult {
            get {
                return m_dlgres;
            }
        }

        public bool HelpButton {
            get { return m_helpButton; }
            set { m_helpButton = value; }
        }

        #endregion

        #region Override

        override public void Show() {
            if (m_type == SheetType.WinForm) {
                    ShowWinFormPropertyPages();
            } else {
                ShowWin32PropertyPages();
            }
        }

        #endregion

        #region Private
        
        void ShowWin32PropertyPages() {
            PROPSHEETHEADER propsheetHeader = new PROPSHEETHEADER();
            propsheetHeader.dwSize = (uint)Marshal.SizeOf(typeof(PROPSHEETHEADER));
            propsheetHeader.dwFlags = (m_modal ? 0 : (uint)PSH.MODELESS);
            propsheetHeader.hwndParent = m_owner == null ? IntPtr.Zero : m_owner.Handle;
            propsheetHeader.hInstance = IntPtr.Zero;
            propsheetHeader.iconUnion.pszIcon = IntPtr.Zero;
            propsheetHeader.pszCaption = m_title;
            propsheetHeader.nPages = (uint)m_pages.Count;
            propsheetHeader.startpageUnion.pStartPage = IntPtr.Zero;
            propsheetHeader.startpageUnion.nStartPage = 0;
            propsheetHeader.pfnCallback = null;

            // Unmanaged array of page handles with one pointer-sized slot per page: three pages in
            // a 64-bit process take 24 bytes, at offsets 0, 8 and 16.
            IntPtr page_list = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)) * m_pages.Count);
            try {
                IntPtr pl = page_list;
                for (int i = 0; i < m_pages.Count; i++) {

                    if (m_pages[i] is PropertyPage) {
                        PropertyPage propPage = ((PropertyPage)m_pages[i]);
                        Marshal.WriteIntPtr(pl, propPage.PropSheetPage);
                    }
                    else {
                        // Entries that are not PropertyPage objects must already be page handles
                        // boxed as IntPtr; the unboxing throws otherwise.
                        Marshal.WriteIntPtr(pl, (IntPtr)m_pages[i]);
                    }
                    
                    pl = (IntPtr)((Int64)pl + Marshal.SizeOf(typeof(IntPtr)));
                }
                propsheetHeader.pspUnion.phpage = page_list;

                int ret = PropertySheet(ref propsheetHeader);
                if (m_modal) {
                    // A positive return counts as OK; anything else counts as Cancel.
                    m_dlgres = ret > 0 ? DialogResult.OK : DialogResult.Cancel;
                }
            } finally {
                // Freed in finally, so the block is released even if writing a handle or the sheet
                // call throws.
                Marshal.FreeHGlobal(page_list);
            }
        }

        void ShowWinFormPropertyPages() {
            PropertySheet ps = new PropertySheet();

            ps.HelpButton = HelpButton;
            ps.Text = m_title;
            // Every entry must be a PropertyPage here; the typed foreach throws on a raw handle.
            foreach (PropertyPage page in m_pages) {
                ps.AddPage(page);
            }

            if (m_modal) {
                m_dlgres = ps.ShowDialog(m_owner);
            } else {
                ps.Show(m_owner);
            }

        }
        #endregion
    }
}
