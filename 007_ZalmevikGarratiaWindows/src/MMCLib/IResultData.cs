/*
 * Imports the COM interfaces for a result list. IResultData inserts, reads, updates, sorts and
 * deletes items described by RESULTDATAITEM. IResultOwnerData declares find, cache-hint and sort
 * methods over item indexes. ISnapinHelp2 returns help file locations as raw pointers. ISnapinLink
 * is a managed interface that exposes a BaseNode.
 */
using System;
using System.Runtime.InteropServices;
using Zalmevik.Garratia.Windows.MMCLib;

namespace Zalmevik.Garratia.Windows.MMCLib
{

	[Guid("31DA5FA0-E0EB-11cf-9F21-00AA003CA9F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	ComImport]
	public interface IResultData
	{
		void InsertItem(ref RESULTDATAITEM item);
		void DeleteItem(IntPtr itemID, int nCol);
		/// <summary>
		/// PreserveSig hands back the raw HRESULT instead of throwing on failure, so the caller has
		/// to compare the result with MMC.S_OK or MMC.S_FALSE itself.
		/// </summary>
		[PreserveSig]
		int FindItemByLParam(IntPtr lParam, out IntPtr pItemID);
		void DeleteAllRsltItems();
		void SetItem(ref RESULTDATAITEM item);
		[PreserveSig]
		int GetItem(ref RESULTDATAITEM item);
		void GetNextItem(ref RESULTDATAITEM item);
		void ModifyItemState(int nIndex, IntPtr itemID, uint uAdd, uint uRemove);
		void ModifyViewStyle(int add, int remove);
		void SetViewMode(int lViewMode);
		void GetViewMode(out int lViewMode);
		void UpdateItem(IntPtr itemID);
		void Sort(int nColumn, UInt32 dwSortOptions, IntPtr lUserParam);
		void SetDescBarText([MarshalAs(UnmanagedType.BStr)]string DescText);
		/// <summary>
		/// The dwOptions bits come from MMCLV.
		/// </summary>
		void SetItemCount(int nItemCount, MMCLV dwOptions);
	}

	[Guid("9CB396D8-EA83-11d0-AEF1-00C04FB6DD2C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	         ComImport]
	public interface IResultOwnerData
	{
		[PreserveSig]
		int FindItem(
			[In] ref RESULTFINDINFO pFindInfo,
			out int pnFoundIndex);
		/// <summary>
		/// The range is given as a start and an end index into the list.
		/// </summary>
		void CacheHint([In] int    nStartIndex, [In] int nEndIndex);
		[PreserveSig]
		int SortItems([In]int nColumn, [In]RSI dwSortOptions, [In]IntPtr lUserParam);
	}

	// ISnapinHelp2
	[Guid("4861A010-20F9-11d2-A510-00C04FB6DD2C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	 ComImport]
	public interface ISnapinHelp2
	{
		/// <summary>
		/// The result is an unmanaged pointer, not a string, so the caller has to read the text
		/// from it explicitly.
		/// </summary>
		[PreserveSig]
		int GetHelpTopic(
			[Out] out IntPtr lpCompiledHelpFile);

		[PreserveSig]
		int GetLinkedTopics(
			[Out]out IntPtr lpCompiledHelpFiles);
	}

	/// <summary>
	/// It has a Guid but no ComImport, so it is an ordinary managed interface rather than an
	/// imported one.
	/// </summary>
	[Guid("320879B0-AFD9-4277-9543-788AB588EDF0")]
	public interface ISnapinLink
	{
		BaseNode ContextNode
		{
			get;
			set;
		}
	}
}
