/*
 * Declares COM interop views of Shell folder objects so managed code can call them through typed
 * interfaces instead of late-bound reflection. A Folder hands out its contents through Items, and
 * the returned FolderItems can be walked with foreach because the custom marshaler named on
 * GetEnumerator converts the COM enumerator. GetDetailsOf reads the text of one column for an
 * item; the enumerating code elsewhere passes a null item and treats the result as a column
 * header. FolderItem2 redeclares Name with the same dispatch id as FolderItem.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Shell32 {

	#region INTERFACES

	[Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
	[ComImport]
	[TypeLibType(4240)]
	[DefaultMember("Title")]
	public interface Folder
	{
		[DispId(1610743812)]
		[return: ComAliasName("Shell32.FolderItems")]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		global::Shell32.FolderItems Items();

		[DispId(0)]
		string Title
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// The item is marshalled as a VARIANT, so both a FolderItem and null can be passed. The
		/// column text comes back as a BSTR.
		/// </summary>
		[DispId(1610743817)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDetailsOf([In][MarshalAs(UnmanagedType.Struct)] object vItem, [In] int iColumn);
	}

	[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
	[ComImport]
	[TypeLibType(4320)]
	[DefaultMember("Name")]
	public interface FolderItem
	{
		[DispId(0)]
		string Name
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			set;
		}
	}

	[Guid("EDC817AA-92B8-11D1-B075-00C04FC33AA5")]
	[ComImport]
	[TypeLibType(4304)]
	[DefaultMember("Name")]
	public interface FolderItem2 : FolderItem
	{
		/// <summary>
		/// Uses the same dispatch id as FolderItem.Name, so both interfaces reach one COM property.
		/// </summary>
		[DispId(0)]
		string Name
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(0)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			set;
		}
	}

	[Guid("744129E0-CBE5-11CE-8350-444553540000")]
	[TypeLibType(512)]
	[ComImport]
	public interface FolderItems : IEnumerable
	{
		/// <summary>
		/// This new GetEnumerator hides the one inherited from IEnumerable, so the custom marshaler
		/// converts the COM enumerator.
		/// </summary>
		[DispId(-4)]
		[TypeLibFunc(64)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	}
	#endregion INTERFACES
}   // Shell32
