/*
 * Describes one toolbar button in a form native code can read. The layout is sequential and
 * Unicode, and both text fields are marshalled as BSTRs. The short constructor always sets the
 * state to TBSTATE.ENABLED and the type byte to the literal 4. The long constructor takes explicit
 * state and style enums and narrows each one to a byte.
 */
using System;
using System.Runtime.InteropServices;
using LPCWSTR = System.String;
using LPCTSTR = System.String;
using BSTR = System.String;
using LPTSTR = System.Text.StringBuilder;
using CCSTR = System.String;
using VOID = System.UInt32;
using DWORD = System.Int32;
using ULONG = System.UInt32;
using HRESULT = System.UInt32;
using INT = System.Int32;
using UINT = System.UInt32;
using BOOL = System.Boolean;
using LPARAM = System.Int32;
using HWND = System.IntPtr;
using OLE_TRISTATE = System.UInt16;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct MMCBUTTON
	{
		public MMCBUTTON(INT nBitmap, INT idCommand, string lpButtonText, string lpTooltipText)
		{
			this.nBitmap = nBitmap;
			this.idCommand = idCommand;
			fsState = (Byte)TBSTATE.ENABLED;
			fsType = 4;
			this.lpButtonText = lpButtonText;
			this.lpTooltipText = lpTooltipText;
		}

		public MMCBUTTON(INT nBitmap, INT idCommand, 
			TBSTATE fsState, TBSTYLE fsType,
			string lpButtonText,
			string lpTooltipText)
		{
			this.nBitmap = nBitmap;
			this.idCommand = idCommand;
			// The explicit casts to Byte run unchecked, so only the low eight bits of each enum
			// value reach the struct.
			this.fsState = (Byte)fsState;
			this.fsType = (Byte)fsType;
			this.lpButtonText = lpButtonText;
			this.lpTooltipText = lpTooltipText;
		}


		/// <summary>
		/// Because the layout is sequential, these fields must stay in this order and keep these
		/// types to match the native struct field by field.
		/// </summary>
		public INT		 nBitmap;
		public INT       idCommand;
		public Byte      fsState;
		public Byte      fsType;
		/// <summary>
		/// Both strings are marshalled as BSTRs rather than plain wide-character pointers.
		/// </summary>
		[MarshalAs(UnmanagedType.BStr)]
		public String       lpButtonText;
		[MarshalAs(UnmanagedType.BStr)]
		public String       lpTooltipText;		
	}




}
