/*
 * Declares managed views of the Windows Shell automation COM interfaces for folders, their items
 * and item collections. With ComImport, fixed GUIDs and TypeIdentifier, these declarations are
 * type-equivalent to the shell's own interfaces, so calls go through COM by the given DispIds. A
 * caller gets a Folder, enumerates Items() with foreach, and reads column text per item through
 * GetDetailsOf.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport]
    [DefaultMember("Title")]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [TypeIdentifier]
    public interface Folder
    {
        /// <summary>
        /// DispId 0 is the default dispatch member, matching DefaultMember("Title").
        /// </summary>
        [DispId(0)]
        string Title
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Returns the folder's contents as a FolderItems collection, marshalled as a COM interface
        /// pointer.
        /// </summary>
        [DispId(1610743812)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FolderItems Items();

        /// <summary>
        /// vItem is marshalled as a VARIANT, so an item from Items() is passed as object; the
        /// column index selects which detail string comes back as a BSTR.
        /// </summary>
        [DispId(1610743817)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDetailsOf([In][MarshalAs(UnmanagedType.Struct)] object vItem, [In] int iColumn);
    }

    [ComImport]
    [Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface FolderItem
    {
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [ComImport]
    [DefaultMember("Name")]
    [Guid("EDC817AA-92B8-11D1-B075-00C04FC33AA5")]
    [TypeIdentifier]
    public interface FolderItem2 : FolderItem
    {
        /// <summary>
        /// COM interop does not carry base interface members into a derived interface's vtable, so
        /// Name is redeclared with new.
        /// </summary>
        [DispId(0)]
        new string Name
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [ComImport]
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [TypeIdentifier]
    public interface FolderItems : IEnumerable
    {
        /// <summary>
        /// DispId -4 is DISPID_NEWENUM; the custom marshaler wraps the returned COM enumerator as
        /// an IEnumerator so foreach works on FolderItems.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
