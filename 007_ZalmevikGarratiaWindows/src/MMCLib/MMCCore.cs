using System;
using System.Runtime.InteropServices;
using FORMATETC = System.Runtime.InteropServices.ComTypes.FORMATETC;
using STGMEDIUM = System.Runtime.InteropServices.ComTypes.STGMEDIUM;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	#region MMC COM interfaces (mmc.h); COM binds by vtable slot, so the method order is the native one

	/// <summary>
	/// OLE data object as MMC passes it to snap-ins.
	/// </summary>
	[ComImport, Guid("0000010E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDataObject
	{
		[PreserveSig] int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium);
		[PreserveSig] int GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium);
		[PreserveSig] int QueryGetData(IntPtr pFormatEtc);
		[PreserveSig] int GetCanonicalFormatEtc(IntPtr pFormatEtcIn, IntPtr pFormatEtcOut);
		[PreserveSig] int SetData(IntPtr pFormatEtc, IntPtr pStgMedium, int fRelease);
		[PreserveSig] int EnumFormatEtc(uint dwDirection, IntPtr ppEnumFormatEtc);
		[PreserveSig] int DAdvise(IntPtr pFormatEtc, uint advf, IntPtr pAdvSink, ref uint pdwConnection);
		[PreserveSig] int DUnadvise(uint dwConnection);
		[PreserveSig] int EnumDAdvise(IntPtr ppEnumAdvise);
	}

	[ComImport, Guid("43136EB2-D36C-11CF-ADBC-00AA00A80033"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IComponent
	{
		void Initialize([MarshalAs(UnmanagedType.Interface)] object lpConsole);
		[PreserveSig] int Notify(IDataObject lpDataObject, uint aevent, IntPtr arg, IntPtr param);
		void Destroy(int cookie);
		void QueryDataObject(int cookie, uint type, out IDataObject ppDataObject);
		[PreserveSig] int GetResultViewType(int cookie, out IntPtr ppViewType, out int pViewOptions);
		void GetDisplayInfo(ref RESULTDATAITEM ResultDataItem);
		[PreserveSig] int CompareObjects(IDataObject lpDataObjectA, IDataObject lpDataObjectB);
	}

	[ComImport, Guid("103D842A-AA63-11D1-A7E1-00C04FD8D565"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IConsole2
	{
		void SetHeader([MarshalAs(UnmanagedType.Interface)] object pHeader);
		void SetToolbar(IToolbar pToolbar);
		void QueryResultView([MarshalAs(UnmanagedType.IUnknown)] out object pUnknown);
		void QueryScopeImageList(out IImageList ppImageList);
		void QueryResultImageList(out IImageList ppImageList);
		void UpdateAllViews(IDataObject lpDataObject, int data, int hint);
		[PreserveSig] int MessageBox([MarshalAs(UnmanagedType.LPWStr)] string lpszText,
			[MarshalAs(UnmanagedType.LPWStr)] string lpszTitle, uint fuStyle, ref int piRetval);
		void QueryConsoleVerb([MarshalAs(UnmanagedType.IUnknown)] out object ppConsoleVerb);
		void SelectScopeItem(IntPtr hScopeItem);
		void GetMainWindow(out IntPtr phwnd);
		void NewWindow(IntPtr hScopeItem, uint lOptions);
		void Expand(IntPtr hItem, int bExpand);
		void IsTaskpadViewPreferred();
		void SetStatusText([MarshalAs(UnmanagedType.LPWStr)] string pszStatusText);
	}

	[ComImport, Guid("9757ABB8-1B32-11D1-A7CE-00C04FD8D565"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IHeaderCtrl2
	{
		void InsertColumn(int nCol, [MarshalAs(UnmanagedType.LPWStr)] string title, int nFormat, int nWidth);
		void DeleteColumn(int nCol);
		void SetColumnText(int nCol, [MarshalAs(UnmanagedType.LPWStr)] string title);
		void GetColumnText(int nCol, out IntPtr pText);
		void SetColumnWidth(int nCol, int nWidth);
		void GetColumnWidth(int nCol, out int pWidth);
		void SetChangeTimeOut(uint uTimeout);
		void SetColumnFilter(uint nColumn, ref MMC_FILTERDATA pFilterData);
		void GetColumnFilter(uint nColumn, ref uint pdwType, ref MMC_FILTERDATA pFilterData);
	}

	/// <summary>
	/// The console's scope pane (only its first methods, up to SetItem, are declared).
	/// </summary>
	[ComImport, Guid("BEDEB620-F24D-11CF-8AFC-00AA003CA9F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IConsoleNameSpace
	{
		void InsertItem(ref SCOPEDATAITEM item);
		void DeleteItem(IntPtr hItem, int fDeleteThis);
		void SetItem(ref SCOPEDATAITEM item);
	}

	/// <summary>
	/// The console's verb bar (cut, copy, delete, properties, refresh ...).
	/// </summary>
	[ComImport, Guid("E49F7A60-74AF-11D0-A286-00C04FD8FE93"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IConsoleVerb
	{
		void GetVerbState(MMC_CONSOLE_VERB eCmdID, MMC_BUTTON_STATE nState, out int pState);
		void SetVerbState(MMC_CONSOLE_VERB eCmdID, MMC_BUTTON_STATE nState, int bState);
		void SetDefaultVerb(MMC_CONSOLE_VERB eCmdID);
		void GetDefaultVerb(out MMC_CONSOLE_VERB peCmdID);
	}

	[ComImport, Guid("43136EB8-D36C-11CF-ADBC-00AA00A80033"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IImageList
	{
		void ImageListSetIcon(IntPtr pIcon, int nLoc);
		void ImageListSetStrip(IntPtr pBMapSm, IntPtr pBMapLg, int nStartLoc, int cMask);
	}

	[ComImport, Guid("43136EB9-D36C-11CF-ADBC-00AA00A80033"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IToolbar
	{
		void AddBitmap(int nImages, IntPtr hbmp, int cxSize, int cySize, int crMask);
		void AddButtons(int nButtons, [MarshalAs(UnmanagedType.LPArray)] MMCBUTTON[] lpButtons);
		void InsertButton(int nIndex, ref MMCBUTTON lpButton);
		void DeleteButton(int nIndex);
		void GetButtonState(int idCommand, MMC_BUTTON_STATE nState, out int pState);
		void SetButtonState(int idCommand, MMC_BUTTON_STATE nState, int bState);
	}

	[ComImport, Guid("69FB811E-6C1C-11D0-A2CB-00C04FD909DD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IControlbar
	{
		void Create(MMC_CONTROL_TYPE nType, [MarshalAs(UnmanagedType.Interface)] object pExtendControlbar,
			[MarshalAs(UnmanagedType.IUnknown)] out object ppUnknown);
		void Attach(MMC_CONTROL_TYPE nType, [MarshalAs(UnmanagedType.IUnknown)] object lpUnknown);
		void Detach([MarshalAs(UnmanagedType.IUnknown)] object lpUnknown);
	}

	[ComImport, Guid("85DE64DD-EF21-11CF-A285-00C04FD8DBE6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPropertySheetCallback
	{
		void AddPage(IntPtr hPage);
		void RemovePage(IntPtr hPage);
	}

	[ComImport, Guid("85DE64DC-EF21-11CF-A285-00C04FD8DBE6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IExtendPropertySheet
	{
		[PreserveSig] int CreatePropertyPages(IPropertySheetCallback lpProvider, IntPtr handle, IDataObject lpIDataObject);
		[PreserveSig] int QueryPagesFor(IDataObject lpDataObject);
	}

	[ComImport, Guid("43136EB7-D36C-11CF-ADBC-00AA00A80033"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IContextMenuCallback
	{
		void AddItem(ref CONTEXTMENUITEM pItem);
	}

	#endregion

	#region Structures and enumerations

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct CONTEXTMENUITEM
	{
		[MarshalAs(UnmanagedType.LPWStr)] public string strName;
		[MarshalAs(UnmanagedType.LPWStr)] public string strStatusBarText;
		public int lCommandID;
		public uint lInsertionPointID;
		public int fFlags;
		public int fSpecialFlags;
	}

	/// <summary>
	/// Context menu item flags (MF_*).
	/// </summary>
	public enum CONTEXTMENU_FLAGS : int
	{
		GRAYED = 0x0001,
		CHECKED = 0x0008,
		POPUP = 0x0010
	}

	/// <summary>
	/// Context menu item special flags (CCM_SPECIAL_*).
	/// </summary>
	public enum CONTEXTMENU_SPECIAL_FLAGS : int
	{
		SEPARATOR = 0x0001,
		POPUPGOODIFENABLED = 0x0002,
		DEFAULTITEM = 0x0004
	}

	/// <summary>
	/// Where the console allows items in a context menu (CCM_INSERTIONALLOWED_*).
	/// </summary>
	public enum CONTEXTMENU_INSERTIONPOINTS : uint
	{
		TOP = 0x0001
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct RESULTFINDINFO
	{
		[MarshalAs(UnmanagedType.LPWStr)] public string psz;
		public int nStart;
		public uint dwOptions;
	}

	/// <summary>
	/// Result pane column alignment (LVCFMT_*). The capitalised names are the same values.
	/// </summary>
	public enum ColumnHeaderFormat : int
	{
		LEFT = 0x0000,
		RIGHT = 0x0001,
		CENTER = 0x0002,
		Left = LEFT,
		Right = RIGHT,
		Center = CENTER
	}

	#endregion

	/// <summary>
	/// Handler of a menu command that takes no arguments.
	/// </summary>
	public delegate void CommandHandler();
}
