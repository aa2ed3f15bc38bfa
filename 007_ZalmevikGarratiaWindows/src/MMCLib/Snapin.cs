using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	/// <summary>
	/// Names the snap-in an About object describes; SnapinRegistration writes the About object's
	/// CLSID under that snap-in's registry key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class AboutSnapinAttribute : Attribute
	{
		private readonly Type m_snapinType;

		public AboutSnapinAttribute(Type snapinType)
		{
			m_snapinType = snapinType;
		}

		public Type SnapinType
		{
			get { return m_snapinType; }
		}
	}

	/// <summary>
	/// ISnapinAbout (mmc.h): the text and images MMC shows for a snap-in in its About box and
	/// in the Add/Remove Snap-in dialog.
	/// </summary>
	[ComImport, Guid("1245208C-A151-11D0-A7D7-00C04FD909DD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISnapinAbout
	{
		void GetSnapinDescription(out IntPtr lpDescription);
		void GetProvider(out IntPtr lpName);
		void GetSnapinVersion(out IntPtr lpVersion);
		void GetSnapinImage(out IntPtr hAppIcon);
		void GetStaticFolderImage(out IntPtr hSmallImage, out IntPtr hSmallImageOpen, out IntPtr hLargeImage, out int cMask);
	}

	/// <summary>
	/// Base of a snap-in's About object. Strings are handed to MMC in CoTaskMem (MMC frees
	/// them); images are icons embedded in the derived class's assembly under the given names.
	/// </summary>
	public class About : ISnapinAbout
	{
		private string m_description = String.Empty;
		private string m_provider = String.Empty;
		private string m_version = String.Empty;

		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public string Provider
		{
			get { return m_provider; }
			set { m_provider = value; }
		}

		public string Version
		{
			get { return m_version; }
			set { m_version = value; }
		}

		public string MainIconName { get; set; }
		public string SmallOpenImageName { get; set; }
		public string SmallClosedImageName { get; set; }
		public string LargeImageName { get; set; }

		public void GetSnapinDescription(out IntPtr lpDescription)
		{
			lpDescription = Marshal.StringToCoTaskMemUni(m_description);
		}

		public void GetProvider(out IntPtr lpName)
		{
			lpName = Marshal.StringToCoTaskMemUni(m_provider);
		}

		public void GetSnapinVersion(out IntPtr lpVersion)
		{
			lpVersion = Marshal.StringToCoTaskMemUni(m_version);
		}

		public void GetSnapinImage(out IntPtr hAppIcon)
		{
			hAppIcon = LoadIcon(MainIconName);
		}

		public void GetStaticFolderImage(out IntPtr hSmallImage, out IntPtr hSmallImageOpen, out IntPtr hLargeImage, out int cMask)
		{
			hSmallImage = LoadBitmap(SmallClosedImageName);
			hSmallImageOpen = LoadBitmap(SmallOpenImageName);
			hLargeImage = LoadBitmap(LargeImageName);
			cMask = 0;
		}

		private System.Drawing.Icon GetIcon(string name)
		{
			if (String.IsNullOrEmpty(name))
			{
				return null;
			}
			using (System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream(name))
			{
				return stream == null ? null : new System.Drawing.Icon(stream);
			}
		}

		private IntPtr LoadIcon(string name)
		{
			System.Drawing.Icon icon = GetIcon(name);
			return icon == null ? IntPtr.Zero : icon.Handle;
		}

		private IntPtr LoadBitmap(string name)
		{
			System.Drawing.Icon icon = GetIcon(name);
			return icon == null ? IntPtr.Zero : icon.ToBitmap().GetHbitmap();
		}
	}

	/// <summary>
	/// Base of a snap-in: MMC calls it to add property pages and context menu items and to
	/// notify it of console events. The defaults add nothing and leave each event to MMC.
	/// </summary>
	public abstract class SnapinBase : IDisposable
	{
		protected const int S_OK = 0;
		protected const int S_FALSE = 1;

		private BaseNode m_rootNode;

		public BaseNode RootNode
		{
			get { return m_rootNode; }
			set { m_rootNode = value; }
		}

		/// <summary>
		/// Property pages for the data object; S_FALSE when the snap-in adds none.
		/// </summary>
		protected virtual int CreatePropertyPages(IPropertySheetCallback lpProvider, IntPtr handle, IDataObject lpDataObject)
		{
			return S_FALSE;
		}

		public virtual void AddMenuItems(IntPtr piDataObject, IContextMenuCallback piCallback, ref int pInsertionAllowed)
		{
		}

		public virtual void Command(int lCommandId, IntPtr piDataObject)
		{
		}

		/// <summary>
		/// Console event; S_FALSE lets MMC do its default handling.
		/// </summary>
		public virtual int Notify(IDataObject lpDataObject, uint aevent, IntPtr arg, IntPtr param)
		{
			return S_FALSE;
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// A node of a snap-in's scope tree.
	/// </summary>
	public class BaseNode
	{
		protected SnapinBase m_Snapin;
		protected BaseNode m_ParentNode;

		public BaseNode(SnapinBase snapin)
			: this(snapin, null)
		{
		}

		public BaseNode(SnapinBase snapin, BaseNode parentNode)
		{
			m_Snapin = snapin;
			m_ParentNode = parentNode;
		}

		public SnapinBase Snapin
		{
			get { return m_Snapin; }
		}

		public BaseNode Parent
		{
			get { return m_ParentNode; }
		}
	}
}
