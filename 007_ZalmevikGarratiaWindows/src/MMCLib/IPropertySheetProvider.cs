/*
 * Imports an unmanaged COM interface, identified by its GUID, for creating, finding, filling and
 * showing a property sheet. Because it derives from IUnknown, the runtime maps each method to a
 * vtable slot in declaration order, so the order of the methods must match the native interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	[Guid("85DE64DE-EF21-11cf-A285-00C04FD8DBE6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImport]
	public interface IPropertySheetProvider
	{
		void CreatePropertySheet([MarshalAs(UnmanagedType.LPWStr)]string title,
		                         int type, IntPtr cookie, IDataObject pIDataObjectm, UInt32 dwOptions);
		void FindPropertySheet(IntPtr hScopeItem, IComponent lpComponent , IDataObject lpDataObject);
		void AddPrimaryPages([MarshalAs(UnmanagedType.Interface)]object  lpUnknown,
		                     Int32 bCreateHandle, IntPtr hNotifyWindow, Int32 bScopePane);
		void AddExtensionPages();
		void Show(IntPtr window, Int32 page);
	}
}
