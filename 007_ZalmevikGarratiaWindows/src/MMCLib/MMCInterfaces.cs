/*
 * Mirrors unmanaged MMC, property sheet and window structures, flag sets and constants so they can
 * be passed through COM and P/Invoke calls. Sequential layout keeps the fields in declared order,
 * so field order and types must match the native definitions. CharSet.Unicode makes string fields
 * marshal as UTF-16. The enumerations carry the native numeric values. The delegates give managed
 * signatures for menu commands, node notifications and the page callback that PROPSHEETPAGE
 * marshals as a function pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows.MMCLib
{

#region Implementation Internal Unmanaged Structures

[StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct RESULTDATAITEM
{
	/// <summary>
	/// The mask bits are the RDI values, which are also typed uint, so they combine without casts.
	/// </summary>
	public uint      mask;
	/// <summary>
	/// MarshalAs Bool makes this a 4-byte Win32 BOOL, matching the native layout.
	/// </summary>
	[MarshalAsAttribute(UnmanagedType.Bool)] public bool   bScopeItem;
	public IntPtr    itemID;
	public int       nIndex;
	public int       nCol;
	/// <summary>
	/// Being an IntPtr, the text is not converted by the marshaller and has to be written to or
	/// read from unmanaged memory explicitly.
	/// </summary>
	public IntPtr    str;  // unicode
	public int       nImage;
	public uint      nState; // see LVIS_FOCUSED
	/// <summary>
	/// IntPtr follows the process pointer width, so the struct layout fits both 32-bit and 64-bit
	/// hosts.
	/// </summary>
	public IntPtr       lParam;
	public int       iIndent;
}

[StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct SCOPEDATAITEM
{
	public uint mask;
	public IntPtr   displayname;     // [in] Ptr to String. Set to MMC_TEXTCALLBACK for non-static text.
	public int nImage;          // [in] Icon for nonselected state. Set to I_IMAGECALLBACK for dynamic icon.
	public int nOpenImage;      // [in] Icon for selected state. Set to I_IMAGECALLBACK for dynamic icon.
	public uint  nState;          // [in] Defined in winuser.h. One of TVIS_CUT, TVIS_DROPHILITED, TVIS_SELECTED, TVIS_BOLD, TVIS_EXPANDED, TVIS_EXPANDEDONCE, TVIS_OVERLAYMASK, TVIS_STATEIMAGEMASK
	public int cChildren;       // [in] Number of children (-1 for dynamic callback).
	public IntPtr lParam;           // [in] Pointer to a 32-bit Cookie.
	public IntPtr relativeID;   // [in] Handle to the parent of (above, below) the newly inserted scope item. Null means the root.
	public IntPtr ID;           // [out] Scope item handle identifying the new scope item.
}

// API PROPSHEETPAGE
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct PROPSHEETPAGE
{
	/// <summary>
	/// By the Win32 convention, this is set to the marshalled size of the struct, for example
	/// Marshal.SizeOf(typeof(PROPSHEETPAGE)), before the struct is passed.
	/// </summary>
	public uint           dwSize;
	public uint           dwFlags;
	public IntPtr         hInstance;
	public IntPtr         pResource;
	public IntPtr         hIcon;        // also pszIconName
	/// <summary>
	/// Under CharSet.Unicode, a String field marshals as a pointer to UTF-16 text.
	/// </summary>
	public String         pszTitle;     // Unicode
	/// <summary>
	/// A delegate field marshals as a function pointer, so the delegate must stay referenced from
	/// managed code for as long as native code may call it; otherwise the garbage collector can
	/// reclaim it.
	/// </summary>
	public PropertyPage.PropertyPage.DialogProc pfnDlgProc;

	//
    // This fields are valid if PSP_USECALLBACK is set
	//
	public IntPtr         lParam;
	/// <summary>
	/// Typed as PropSheetPageProc, so it marshals as a native callback pointer and is subject to
	/// the same lifetime rule as pfnDlgProc.
	/// </summary>
	public PropSheetPageProc   pfnCallback;
	public int            pcRefParent;
	//
	// These fields are valid only if PSP_USEHEADERTITLE is set
	//
	public String         pszHeaderTitle;
	public String         pszHeaderSubTitle;
}

// API RDCOMPARE
[StructLayout(LayoutKind.Sequential)]
public struct RDCOMPARE
{
	/// <summary>
	/// As with other Win32 structs, this holds the struct's own byte size.
	/// </summary>
	public uint    cbSize;
	public uint    dwFlags;
	public int     nColumn;       // column index or scope item ID
	public IntPtr  lUserParam;
	public IntPtr  prdch1;        // LPARAM from relevant RESULTDATAITEM
	public IntPtr  prdch2;        // LPARAM from relevant RESULTDATAITEM;
}

// API RECT
[StructLayout(LayoutKind.Sequential)]
public struct RECT
{
	public int left;
	public int top;
	public int right;
	public int bottom;
}

// API NMHDR
[StructLayout(LayoutKind.Sequential)]
public struct NMHDR
{
	public int    hwndFrom;
	public uint    idFrom;
	public uint    code;
}

// API RDCITEMHDR
[StructLayout(LayoutKind.Sequential)]
public struct RDCITEMHDR
{
	public int     dwFlags;
	public IntPtr  cookie;
	public IntPtr  lpReserved;
};

// API MMC_FILTERDATA
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct MMC_FILTERDATA
{
	public IntPtr  pszText;
	/// <summary>
	/// This is the capacity of the pszText buffer, counted in characters.
	/// </summary>
	public int     cchTextMax;
	public int     lValue;
};

// MENUBUTTONDATA
[StructLayout(LayoutKind.Sequential)]
public struct MENUBUTTONDATA
{
	public int   idCommand;
	public int   x;
	public int   y;
}

[StructLayout(LayoutKind.Sequential)]
public struct userFLAG_STGMEDIUM
{
	public int ContextFlags;
	public int fPassOwnership;
	public System.Runtime.InteropServices.ComTypes.STGMEDIUM Stgmed;
}

#endregion Implementation Internal Unmanaged Structures

#region Implementation Internal Unmanaged Enumerations

/// <summary>
/// Only the numeric values matter, since they must equal the Win32 message numbers; the members are
/// not in numeric order.
/// </summary>
public enum WM : int
{
	WINDOWPOSCHANGING = 0x0046,
    CHILDACTIVATE = 0x0022,
	WINDOWPOSCHANGED = 0x0047,
	NOTIFY = 0x004e,
    SHOWWINDOW = 0x0018,
	NCPAINT = 0x0085,
    PAINT = 0x000F,
	ERASEBKGND = 0x0014,
	CTLCOLORDLG = 0x0136,
	INITDIALOG = 0x0110,
	COMMAND = 0x0111,
	DESTROY = 2,
	CREATE = 1,
	MOVE = 3,
	SIZE = 5,
	ACTIVATEAPP = 28,
	ACTIVATE = 6,
	NCDESTROY = 0x82
}

public enum MF : int
{
	SEPARATOR = 0x00000800,
	CHECKED = 0x00000008,
	DISABLED = 0x00000002,
	ENABLED = 0,
	GRAYED = 0x00000001,
	UNCHECKED = 0,
	POPUP = 0x00000010,
}

public enum ViewMode : int
{
	Icon = 0,
	Report = 1,
	SmallIcon = 2,
	List = 3,
	Filtered = 4,
}
public enum SortType : int
{
	None = 0,
	DateTime = 1
}

public enum  MMCN_Notify : int           // values for protocol member
{
	ACTIVATE         = 0x8001,
	ADD_IMAGES       = 0x8002,
	BTN_CLICK        = 0x8003,
	CLICK            = 0x8004,
	COLUMN_CLICK     = 0x8005,
	CONTEXTMENU      = 0x8006,
	CUTORMOVE        = 0x8007,
	COLUMNS_CHANGED  = 0x8022,
	DBLCLICK         = 0x8008,
	DELETE           = 0x8009,
	DESELECT_ALL     = 0x800A,
	EXPAND           = 0x800B,
	HELP             = 0x800C,
	MENU_BTNCLICK    = 0x800D,
	MINIMIZED        = 0x800E,
	PASTE            = 0x800F,
	PROPERTY_CHANGE  = 0x8010,
	QUERY_PASTE      = 0x8011,
	REFRESH          = 0x8012,
	REMOVE_CHILDREN  = 0x8013,
	RENAME           = 0x8014,
	SELECT           = 0x8015,
	SHOW             = 0x8016,
	VIEW_CHANGE      = 0x8017,
	SNAPINHELP       = 0x8018,
	CONTEXTHELP      = 0x8019,
	INITOCX          = 0x801A,
	FILTER_CHANGE    = 0x801B,
	GET_FILTER_MENU  = 0x801C,
	FILTER_OPERATOR  = 0x801D,
    PRINT            = 0x801E,
	PRELOAD          = 0x801F,
	LISTPAD          = 0x8020,
	EXPANDSYNC       = 0x8021,
	CANPASTE_OUTOFPROC = 0x8023
}

/// <summary>
/// These are offsets from WM_USER (0x0400); for example, SETCURSEL is 0x0400 + 101 = 0x465.
/// </summary>
public enum PSM : int
{
	SETCURSEL =       (0x0400 + 101),
	REMOVEPAGE =      (0x0400 + 102),
    ADDPAGE =     (0x0400 + 103),
	CHANGED  =   (0x0400 + 104),
}

public enum PSNRET : int
{
	NOERROR = 0,
	INVALID = 1,
	INVALID_NOCHANGEPAGE = 2,
}

public enum PSP : int
{
	DEFAULT           = 0x00000000,
	DLGINDIRECT       = 0x00000001,
	USEHICON          = 0x00000002,
	USEICONID         = 0x00000004,
	USETITLE          = 0x00000008,
	RTLREADING        = 0x00000010,
	HASHELP           = 0x00000020,
	USEREFPARENT      = 0x00000040,
	USECALLBACK       = 0x00000080,
	PREMATURE         = 0x00000400,
	HIDEHEADER        = 0x00000800,
	USEHEADERTITLE    = 0x00001000,
	USEHEADERSUBTITLE = 0x00002000
}

public enum PSPCB : int
{
	ADDREF   = 0,
	RELEASE  = 1,
	CREATE   = 2,
}

/// <summary>
/// Members are single bits that can be OR-ed together; ACTIVATE is MULTISELECT | OWNERDATALIST =
/// 0x2 | 0x4 = 0x6.
/// </summary>
[FlagsAttribute]
public enum MMC_VIEW_OPTIONS : int
{
	NONE				   = 0,
	CREATENEW              = 0x00000010,
	EXCLUDE_SCOPE_ITEMS_FROM_LIST = 0x00000040,
	FILTERED			   = 0x00000008,
	LEXICAL_SORT           = 0x00000080,
	NOLISTVIEWS            = 0x00000001,
	MULTISELECT            = 0x00000002,
	OWNERDATALIST          = 0x00000004,
	USEFONTLINKING         = 0x00000020,
    // common combination
	ACTIVATE               = MULTISELECT | OWNERDATALIST,
}

public enum MMC_CONTROL_TYPE : int // TOOLBAR specific
{
	TOOLBAR      = 0,
	MENUBUTTON   = 1,
	COMBOBOXBAR  = 2
}

/// <summary>
/// The verbs run consecutively from OPEN at 0x8000 to CUT at 0x8008, with MAX one past the end.
/// FIRST and LAST alias the two ends, so a loop from FIRST to LAST inclusive visits nine verbs.
/// </summary>
public enum MMC_CONSOLE_VERB : int
{
	NONE                = 0x0000,
	OPEN                = 0x8000 ,
	COPY                = 0x8000 + 1,
	PASTE               = 0x8000 + 2,
	DELETE              = 0x8000 + 3,
	PROPERTIES          = 0x8000 + 4,
	RENAME              = 0x8000 + 5,
	REFRESH             = 0x8000 + 6,
	PRINT               = 0x8000 + 7,
	CUT                 = 0x8000 + 8,
	MAX                 = 0x8000 + 9,
	FIRST     = OPEN,
	LAST      = CUT
}

[FlagsAttribute]
public enum MMCLV : int
{
	/// <summary>
	/// AUTO is -1 and so has every bit set, which means it should be tested by equality rather than
	/// as a flag.
	/// </summary>
	AUTO               = -1,
	NOPTR              = 0,
	UPDATE_NOINVALIDATEALL      = 0x00000001,
	UPDATE_NOSCROLL       =        0x00000002
}

/// <summary>
/// S_OK and S_FALSE are the HRESULT values that the PreserveSig methods return as plain ints.
/// </summary>
public static class MMC
{
	public const int MULTI_SELECT_COOKIE  = -2;
	public const int S_OK = 0;
	public const int S_FALSE = 1;
}

public enum ImageListOptions : int
{
    LEAVE_LARGE_ICON    = 0x40000000,
    /// <summary>
    /// 1 &lt;&lt; 29 is 0x20000000, one bit below LEAVE_LARGE_ICON's 0x40000000, so both can be
    /// combined.
    /// </summary>
    LEAVE_SMALL_ICON    = (1 << 29)
}

[FlagsAttribute]
public enum RFI : int
{
    PARTIAL    = 0x00000001,
    WARP       = 0x00000002
}

/// <summary>
/// These are the mask bits for RESULTDATAITEM.mask and are declared as uint to match that field.
/// </summary>
[FlagsAttribute]
public enum RDI : uint
{
    STR   =   0x00000002,
    IMAGE =   0x00000004,
    STATE =   0x00000008,
    PARAM =   0x00000010,
    INDEX =   0x00000020,
    INDENT =  0x00000040
}

public enum LVIS : int
{
	FOCUSED       = 0x0001,
	SELECTED      = 0x0002
}

public enum TBSTATE : int
{
    CHECKED         = 0x01,
    PRESSED         = 0x02,
    ENABLED         = 0x04,
    HIDDEN          = 0x08,
    INDETERMINATE   = 0x10,
    WRAP            = 0x20,
    ELLIPSES        = 0x40,
    MARKED          = 0x80,
}

public enum TBSTYLE : int
{
    BUTTON          = 0x00,
    SEP             = 0x01,
    CHECK           = 0x02,
    GROUP           = 0x04,
    /// <summary>
    /// Combines the two styles: 0x04 | 0x02 = 0x06.
    /// </summary>
    CHECKGROUP      = (GROUP | CHECK),
    DROPDOWN        = 0x08,
    AUTOSIZE        = 0x10,
    NOPREFIX        = 0x20,
}

/// <summary>
/// These are the bits passed as dwSortOptions to IResultOwnerData.SortItems.
/// </summary>
[FlagsAttribute]
public enum RSI : int
{
    DESCENDING               = 0x00000001,
    NOSORTICON               = 0x00000002,
}

public enum MMC_BUTTON_STATE : int
{
    ENABLED = 0x1,
    CHECKED = 0x2,
    HIDDEN = 0x4,
    INDETERMINATE = 0x8,
    BUTTONPRESSED = 0x10,
}

public enum MMC_FILTER_TYPE : int
{
    MMC_STRING_FILTER       = 0x0000,
    MMC_INT_FILTER          = 0x0001,
    /// <summary>
    /// This is a high bit separate from the type values, so it can sit beside either of them; for
    /// example, 0x0001 | 0x8000 = 0x8001.
    /// </summary>
    MMC_FILTER_NOVALUE      = 0x8000,
}

public enum MMC_FILTER_CHANGE_CODE : int
{
    MFCC_DISABLE             = 0x0000,
    MFCC_ENABLE              = 0x0001,
    MFCC_VALUE_CHANGE        = 0x0002,
}

#endregion Implementation Internal Unmanaged Enumerations


#region Implementation Callback functions

public delegate void MenuCommandHandler(object item, BaseNode node);

public delegate void NodeNotificationHandler(object sender, NodeEventArgs args);
/// <summary>
/// This is the managed signature behind PROPSHEETPAGE.pfnCallback, which native code invokes
/// through a marshalled function pointer.
/// </summary>
public delegate uint PropSheetPageProc(IntPtr hwnd, uint uMsg, IntPtr lParam);

#endregion Implementation Callback functions

}
