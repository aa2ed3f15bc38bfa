using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectControl.Util.UI
{
	/// <summary>
	/// Instance of NormalPropertyPages is used as popping out a win32/winform UI of multiple pages.
	/// It must be created and manipulated in same thread.
	/// Note: normal property pages doesn't include the pages for Active Directory z-profile extension.
	/// </summary>
	public class NormalPropertyPages : PropertyPages
	{
		IWin32Window m_owner;
		string m_title;
		bool m_modal;
		DialogResult m_dlgres;

	    /// <summary>
	    /// A null title is stored as empty; owner may be null, giving a dialog with no parent.
	    /// </summary>
	    public NormalPropertyPages(IWin32Window owner, string title, bool modal)
		{
			if (title == null)
			{
				m_title = String.Empty;
			}
			else
			{
				m_title = title;
			}

			// We don't care which one is owner, so I used general terminilogy instead of "parent".
			m_owner = owner;

			m_modal = modal;
		}

		/// <summary>
		/// Result of the modal UI. The value is valid only for modal UI
		/// </summary>
		public DialogResult DialogResult
		{
			get {return m_dlgres;}
		}

		/// <summary>
		/// Show the Dialog
		/// PageType can be ignored because our usage is different from the system as follows and we
		/// don't need a neturual page to initially active pages.
		/// In system, there is a "Owner" property with two tabs as "Security" and "General".
		/// The situation can be represented as follows
		/// If we have such tabs: P1, P2 and P3: P1-P2-P3, we need to choose which tab initially active. So
		/// at first, we need a neutural tab to hold such tab selection and also this neutural tab don't need to
		/// have any UI besides several "Add" buttons.
		///     P0--------------------
		///                            |
		///     P1-P2-P3           -------------
		///                        |P1|P2|P3|P4|
		///                        |------------
		///                        |   UI-page  |
		///                        | for current|
		///                        | selection  |
		///                        --------------
        /// So UI should always be swicthed (by clicking on the tab selection) and the neutural
		/// page said above doesn't have an explict GUI
		/// </summary>
		public override void Show()
		{
			if (SheetType.WinForm == m_type)
			{
				ShowWinFormPropertyPages();
			}
			else
			{
				ShowWin32PropertyPages();
			}			
		}

		/// <summary>
		/// Use win32 API to pop out the UI
		/// </summary>
		private void ShowWin32PropertyPages()
		{
			PROPSHEETHEADER header = new PROPSHEETHEADER();
			header.dwSize = (uint)Marshal.SizeOf(typeof(PROPSHEETHEADER));
			// 0x400 is passed only for a modeless sheet; a modal sheet uses no flags.
			header.dwFlags = 0 | (uint)(m_modal?0:0x00000400);
			header.hwndParent = (null == m_owner)?IntPtr.Zero:m_owner.Handle;
			header.hInstance = IntPtr.Zero;
			header.iconUnion.pszIcon = IntPtr.Zero;
			header.pszCaption = m_title;
			header.nPages = (uint)m_pages.Count;
			header.startpageUnion.pStartPage = IntPtr.Zero;
			header.startpageUnion.nStartPage = 0;
			header.pfnCallback = null;

			// One native handle slot per page; the block is freed after PropertySheet returns, on
			// success or failure.
			IntPtr pages = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)) * m_pages.Count);

			try
			{
				IntPtr pageToWrite = pages;
				for (int i = 0; i < m_pages.Count; i++)
				{
					// Entries are either PropertyPage objects, whose native page is created on
					// demand, or raw page handles already held as IntPtr.
					if (m_pages[i] is PropertyPage)
					{
						PropertyPage p = (PropertyPage)m_pages[i];
						Marshal.WriteIntPtr(pageToWrite, p.PropSheetPage);
					}
					else
					{
						Marshal.WriteIntPtr(pageToWrite, (IntPtr)m_pages[i]);
					}
					// Advances by pointer size, so the layout matches on both 32- and 64-bit
					// processes.
					pageToWrite = (IntPtr)((pageToWrite.ToInt64() + Marshal.SizeOf(typeof(IntPtr))));
				}
				header.pspUnion.phpage = pages;
				long ret = PropertySheet(ref header);
				if (m_modal)
				{
					// A modal sheet returns a positive value when the user accepted the pages.
					m_dlgres = (ret > 0) ? DialogResult.OK : DialogResult.Cancel;
				}
			}
			finally
			{
				// Free the page array
				Marshal.FreeHGlobal(pages);
			}
		}

		/// <summary>
		/// Use WinForm to pop out the UI
		/// </summary>
		private void ShowWinFormPropertyPages()
		{
			//Create propertypage control and add pages
			PropertySheet sheet = new PropertySheet();
            sheet.Text = m_title;
            // Every entry must be a PropertyPage here; a raw handle in the list makes the cast in
            // the loop throw.
            foreach (PropertyPage page in m_pages)
            {
                sheet.AddPage(page);
            }

			if (m_modal)
			{
				// Only the modal path sets DialogResult; a modeless sheet leaves it at its
				// default.
				this.m_dlgres = sheet.ShowDialog(m_owner);
			}
			else
			{
				sheet.Show(m_owner);
			}
		}	
	}
}
