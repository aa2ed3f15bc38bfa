/*
 * Shows a node's rows in the MMC result pane as a report-style list. OnShow takes the snapin's
 * result-view console, adds one column per header title, then inserts one item per entry of the
 * sorted list. Item text is not stored: each item carries only a text-callback marker and an
 * lParam that packs the node's cookie with a one-based row number. The set, update, delete and
 * row-ID methods all find items again through that same lParam.
 */
using System;
using System.Collections;

using Zalmevik.Garratia.Windows.CCW;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	public class SortListNode : BaseNode
	{
		/// <summary>
		/// Set on every OnShow; HeaderCtrl and ResultData both cast this one console object, so
		/// they are usable only after OnShow has run.
		/// </summary>
		protected IConsole2 m_Console;
		protected SortedList m_List;
		/// <summary>
		/// Column titles in display order; an entry that is not a string gives a null title.
		/// </summary>
		protected ArrayList m_HeaderInfo;

		public IHeaderCtrl2 HeaderCtrl
		{
			get{ return (IHeaderCtrl2)m_Console; }
		}
		public IResultData ResultData
		{
			get{ return (IResultData)m_Console; }
		}
		public SortListNode(SnapinBase snapin) 
			: base(snapin)
		{
		}
		public SortListNode(SnapinBase snapin, BaseNode parentNode) 
			: base(snapin, parentNode)
		{
		}
		public SortedList DataList
		{
			get { return m_List; }
			set	{ m_List = value; }
		}
		public ArrayList HeaderInfo
		{
			get { return m_HeaderInfo; }
			set { m_HeaderInfo = value; }
		}
		public override void OnShow()
		{
			m_Console = m_Snapin.ResultViewConsole;
			OnShowHeader(HeaderCtrl);
			OnShowData(ResultData);

			ResultData.SetViewMode((int)VIEW_MODE.VIEW_REPORT);
			base.OnShow();
		}
		public virtual void OnShowHeader( IHeaderCtrl2 header ) 
		{
			try 
			{
				if (m_HeaderInfo != null ) 
				{ 
					for (int i = 0; i < m_HeaderInfo.Count; i++)
					{
						string strTitle = m_HeaderInfo[i] as string;					
						int Format = (int)COLUMN_FORMAT.LEFT;
						// -1 auto-size header column based on title
						int Width = -1;
						// Set the name of the right panel column label
						header.InsertColumn( i, strTitle, Format, Width);
					}
				} 
			} 
			catch(System.Runtime.InteropServices.COMException uie) 
			{
				Log.Error( uie.Message);
				// Exceptions the snapin does not handle go to the global handler rather than
				// propagating into the COM caller.
				if(!m_Snapin.HandleException(uie))
					CustomExceptionHandler.OnThreadException(this,new System.Threading.ThreadExceptionEventArgs(uie));
			} 
			catch(System.Exception e) 
			{
				Log.Error( e.Message);
				if(!m_Snapin.HandleException(e))
					CustomExceptionHandler.OnThreadException(this,new System.Threading.ThreadExceptionEventArgs(e));
			}
		}
		public virtual void OnShowData( IResultData ResultData) 
		{
			if (m_List != null)
			{
				for (int i=0; i< m_List.Count; i++)
				{
					// Row numbers start at 1, so entry i becomes row i+1; GetTableRowID subtracts
					// the 1 again.
					InsertItem(m_List.GetByIndex(i), i+1);
				}
			}
		}
		public virtual void InsertItem( object row, int nRow )
		{
			if (row != null)
			{
				RESULTDATAITEM item = new RESULTDATAITEM();
				item.mask = (uint)(	RDI_MASK.RDI_STR |
									RDI_MASK.RDI_IMAGE |
									RDI_MASK.RDI_PARAM ) ;
				item.nImage = -1;
				// The display text is requested from the snapin when the pane draws the item, so
				// nothing but the lParam identifies the row.
				item.str = (IntPtr)MMCLIB_CALLBACK_PARAM.MMC_TEXTCALLBACK;
				item.nCol = 0;
				item.lParam = GetItemLParam(nRow);
				ResultData.InsertItem( ref item );
			}
		}
		public virtual void SetItem(object row, int nRow)
		{
			if ( row != null)
			{
				IntPtr lparam = GetItemLParam(nRow);
				IntPtr itemID;
				// The item ID is found from the lParam built at insert time, so nRow must be the
				// same one-based row used then.
				ResultData.FindItemByLParam(lparam, out itemID);

				// Setup the result item
				RESULTDATAITEM item = new RESULTDATAITEM();
				item.mask = (uint)(	RDI_MASK.RDI_STR |
									RDI_MASK.RDI_PARAM ) ;

				item.str = (IntPtr)MMCLIB_CALLBACK_PARAM.MMC_TEXTCALLBACK;
				item.nCol = 0;

				item.lParam = lparam;
				item.itemID = itemID;

				ResultData.SetItem( ref item );
			}
		}
		public virtual void UpdateItem(IntPtr lParam )
		{
			IntPtr itemID;
			ResultData.FindItemByLParam( lParam, out itemID);
			ResultData.UpdateItem(itemID);
		}
		public virtual void DeleteItem( IntPtr lParam)
		{
			IntPtr itemID;
			ResultData.FindItemByLParam( lParam, out itemID);
			ResultData.DeleteItem(itemID,  0);
		}
		public virtual void GetItem(out RESULTDATAITEM ResultDataItem, IntPtr pItemID) 
		{			
			RESULTDATAITEM rdi = new RESULTDATAITEM();
			rdi.mask = (uint)RDI_MASK.RDI_STR;
			rdi.itemID = pItemID;
			rdi.nCol = 0;
			ResultData.GetItem(ref rdi);
			ResultDataItem = rdi;
		}
		public virtual RESULTDATAITEM GetSelectedItem() 
		{
			// -1 as the start index makes the search begin at the first item.
			return GetSelectedItem(-1);
		}
		public virtual RESULTDATAITEM GetSelectedItem(int nIndex) 
		{
			RESULTDATAITEM rdi = new RESULTDATAITEM();
			rdi.mask = (uint)RDI_MASK.RDI_STATE;
			rdi.nCol = 0;
			rdi.nIndex = nIndex;
			rdi.nState = (uint)LVITEM_STATE.LVIS_SELECTED;
			ResultData.GetNextItem (ref rdi);
			return rdi;
		}
		public virtual int GetTableRowID(int lParam)
		{
			int row;	
			// Undoes GetItemLParam: lParam 0x30005 gives 3 - 1 = 2, the zero-based index into the
			// sorted list.
			row = (lParam >> 16) - 1;
			return row;
		}
		// Get the Item Param (lParam), as determined by the specified row index.
		public virtual System.IntPtr GetItemLParam(int nRow)
		{
			System.IntPtr ptr;
			// The cookie sits in the low 16 bits and the row above it: cookie 5 and row 3 give 5 |
			// 0x30000 = 0x30005. The round trip holds only while the cookie stays below 0x10000.
			ptr = new System.IntPtr ( ((IntPtr)m_iCookie).ToInt32() | (nRow<<16) ) ;
			return ptr;
		}
	}
}
