using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using FORMATETC = System.Runtime.InteropServices.ComTypes.FORMATETC;
using STGMEDIUM = System.Runtime.InteropServices.ComTypes.STGMEDIUM;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	/// <summary>
	/// Icons of a snap-in, added by the name of an embedded resource (or an .ico file) and
	/// handed to the console by index.
	/// </summary>
	public class ImageList
	{
		private readonly List<System.Drawing.Icon> m_icons = new List<System.Drawing.Icon>();

		public int Count
		{
			get { return m_icons.Count; }
		}

		/// <summary>
		/// Adds the icon of that resource name (looked up in the loaded assemblies) or file path;
		/// returns its index.
		/// </summary>
		public int Add(string name)
		{
			m_icons.Add(Load(name));
			return m_icons.Count - 1;
		}

		public IntPtr GetIconHandle(int index)
		{
			return m_icons[index].Handle;
		}

		private static System.Drawing.Icon Load(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
				{
					continue;
				}
				using (Stream stream = assembly.GetManifestResourceStream(name))
				{
					if (stream != null)
					{
						return new System.Drawing.Icon(stream);
					}
				}
			}
			if (File.Exists(name))
			{
				return new System.Drawing.Icon(name);
			}
			throw new FileNotFoundException("No icon resource or file of that name", name);
		}
	}

	/// <summary>
	/// The data object a snap-in hands the console for one of its nodes: it gives the node type
	/// (CCF_NODETYPE) into an HGLOBAL the caller supplies.
	/// </summary>
	public class DataObject : IDataObject
	{
		private const int DV_E_FORMATETC = unchecked((int)0x80040064);
		private const int E_NOTIMPL = unchecked((int)0x80004001);
		private readonly BaseNode m_node;

		public DataObject(BaseNode node)
		{
			m_node = node;
		}

		public BaseNode Node
		{
			get { return m_node; }
		}

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern ushort RegisterClipboardFormat(string format);

		public int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium)
		{
			return E_NOTIMPL;
		}

		public int GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM stgMedium)
		{
			if (m_node == null || (ushort)pFormatEtc.cfFormat != RegisterClipboardFormat("CCF_NODETYPE") || stgMedium.unionmember == IntPtr.Zero)
			{
				return DV_E_FORMATETC;
			}
			Marshal.StructureToPtr(m_node.Guid, stgMedium.unionmember, false);
			return COMErrorCodes.S_OK;
		}

		public int QueryGetData(IntPtr pFormatEtc) { return E_NOTIMPL; }
		public int GetCanonicalFormatEtc(IntPtr pFormatEtcIn, IntPtr pFormatEtcOut) { return E_NOTIMPL; }
		public int SetData(IntPtr pFormatEtc, IntPtr pStgMedium, int fRelease) { return E_NOTIMPL; }
		public int EnumFormatEtc(uint dwDirection, IntPtr ppEnumFormatEtc) { return E_NOTIMPL; }
		public int DAdvise(IntPtr pFormatEtc, uint advf, IntPtr pAdvSink, ref uint pdwConnection) { return E_NOTIMPL; }
		public int DUnadvise(uint dwConnection) { return E_NOTIMPL; }
		public int EnumDAdvise(IntPtr ppEnumAdvise) { return E_NOTIMPL; }
	}

	/// <summary>
	/// HRESULTs the console returns.
	/// </summary>
	public static class COMErrorCodes
	{
		public const int S_OK = 0;
	}

	/// <summary>
	/// Context menu insertion flags and points (CCM_*, mmc.h).
	/// </summary>
	public enum InsertionFlags : uint
	{
		CCM_INSERTIONALLOWED_TOP = 0x1,
		CCM_INSERTIONALLOWED_TASK = 0x4,
		CCM_INSERTIONPOINTID_PRIMARY_TOP = 0xA0000000,
		CCM_INSERTIONPOINTID_3RDPARTY_TASK = 0x90000002,
		CCM_SPECIAL_SUBMENU = 0x2
	}
}
