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
	/// It is a (never shown) control so that dialogs and help can name it as their owner.
	/// </summary>
	public abstract class SnapinBase : System.Windows.Forms.Control, IExtendPropertySheet
	{
		protected const int S_OK = 0;
		protected const int S_FALSE = 1;

		private BaseNode m_rootNode;
		private readonly System.Collections.Generic.List<System.Drawing.Icon> m_images = new System.Collections.Generic.List<System.Drawing.Icon>();

		public BaseNode RootNode
		{
			get { return m_rootNode; }
			set { m_rootNode = value; }
		}

		/// <summary>
		/// The snap-in's CLSID.
		/// </summary>
		public Guid Guid
		{
			get { return GetType().GUID; }
		}

		/// <summary>
		/// Icons handed to the console's scope pane, in the order they were added.
		/// </summary>
		public System.Collections.Generic.IList<System.Drawing.Icon> Images
		{
			get { return m_images; }
		}

		/// <summary>
		/// Adds an icon to the snap-in's images; returns its index.
		/// </summary>
		public int AddImage(System.Drawing.Icon icon)
		{
			m_images.Add(icon);
			return m_images.Count - 1;
		}

		/// <summary>
		/// The console's scope pane while the snap-in is loaded; null otherwise.
		/// </summary>
		public IConsoleNameSpace ConsoleNameSpace { get; set; }

		/// <summary>
		/// The index of icon among the snap-in's images (added when it is not there yet), which
		/// both panes are loaded from.
		/// </summary>
		public int ScopePaneGetIcon(System.Drawing.Icon icon)
		{
			int index = m_images.IndexOf(icon);
			return index >= 0 ? index : AddImage(icon);
		}

		/// <summary>
		/// The result pane is loaded from the same images as the scope pane.
		/// </summary>
		public int ResultPaneGetIcon(System.Drawing.Icon icon)
		{
			return ScopePaneGetIcon(icon);
		}

		/// <summary>
		/// The node under the root whose console scope item is hScopeItem; null when none is.
		/// </summary>
		public BaseNode FindNodeByHScope(IntPtr hScopeItem)
		{
			return m_rootNode == null ? null : m_rootNode.FindByHScope(hScopeItem);
		}

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		protected static extern ushort RegisterClipboardFormat(string format);

		/// <summary>
		/// Property pages for the data object; S_FALSE when the snap-in adds none.
		/// </summary>
		protected virtual int CreatePropertyPages(IPropertySheetCallback lpProvider, IntPtr handle, IDataObject lpDataObject)
		{
			return S_FALSE;
		}

		int IExtendPropertySheet.CreatePropertyPages(IPropertySheetCallback lpProvider, IntPtr handle, IDataObject lpIDataObject)
		{
			return CreatePropertyPages(lpProvider, handle, lpIDataObject);
		}

		int IExtendPropertySheet.QueryPagesFor(IDataObject lpDataObject)
		{
			return S_OK;
		}

		public virtual void AddMenuItems(IntPtr piDataObject, IContextMenuCallback piCallback, ref int pInsertionAllowed)
		{
		}

		public virtual void Command(int lCommandId, IntPtr piDataObject)
		{
		}

		/// <summary>
		/// Console event; an expanding node (a DataObject of this snap-in) fills itself, anything
		/// else gets S_FALSE so MMC does its default handling.
		/// </summary>
		public virtual int Notify(IDataObject lpDataObject, uint aevent, IntPtr arg, IntPtr param)
		{
			DataObject data = lpDataObject as DataObject;
			MMCN_Notify notify = (MMCN_Notify)aevent;
			if (data != null && data.Node != null && arg != IntPtr.Zero &&
				(notify == MMCN_Notify.EXPAND || notify == MMCN_Notify.EXPANDSYNC))
			{
				data.Node.OnExpand();
				return S_OK;
			}
			return S_FALSE;
		}
	}

	/// <summary>
	/// A node of a snap-in's scope tree: its console item, node type, name, images and children.
	/// </summary>
	public class BaseNode
	{
		protected SnapinBase m_Snapin;
		protected BaseNode m_ParentNode;
		private readonly System.Collections.Generic.List<BaseNode> m_children = new System.Collections.Generic.List<BaseNode>();
		private string m_displayName;
		protected int m_nSmallImage;
		protected int m_nLargeImage;
		protected int m_nOpenImage;
		protected int m_nClosedImage;
		/// <summary>
		/// Images of the node's panes.
		/// </summary>
		protected System.Collections.Generic.IList<System.Drawing.Icon> m_Images;
		/// <summary>
		/// The node's cookie: the lParam of its row when it is listed in a result pane. Node
		/// cookies count down from the top of the range, result item cookies up from 1.
		/// </summary>
		protected IntPtr m_iCookie = new IntPtr(System.Threading.Interlocked.Decrement(ref g_lastCookie));
		private static int g_lastCookie = int.MaxValue;
		protected static readonly object OnAddResultPaneImagesKey = new object();
		protected readonly NodeEvents m_events = new NodeEvents();

		public BaseNode(SnapinBase snapin)
			: this(snapin, (BaseNode)null)
		{
		}

		public BaseNode(SnapinBase snapin, BaseNode parentNode)
		{
			m_Snapin = snapin;
			m_ParentNode = parentNode;
		}

		public BaseNode(SnapinBase snapin, string displayName)
			: this(snapin, (BaseNode)null)
		{
			m_displayName = displayName;
		}

		public SnapinBase Snapin
		{
			get { return m_Snapin; }
		}

		public BaseNode Parent
		{
			get { return m_ParentNode; }
		}

		/// <summary>
		/// The console's HSCOPEITEM of this node (zero until the console shows it).
		/// </summary>
		public IntPtr HScopeItem { get; set; }

		/// <summary>
		/// The node type GUID.
		/// </summary>
		public Guid Guid { get; set; }

		public string DisplayName
		{
			get { return m_displayName; }
			set { m_displayName = value; }
		}

		/// <summary>
		/// Images of the result pane items under this node.
		/// </summary>
		public ImageList ResultPaneImages { get; set; }

		public virtual int SmallImageIndex
		{
			get { return m_nSmallImage; }
			set { m_nSmallImage = value; }
		}

		public virtual int LargeImageIndex
		{
			get { return m_nLargeImage; }
			set { m_nLargeImage = value; }
		}

		public virtual int OpenImageIndex
		{
			get { return m_nOpenImage; }
			set { m_nOpenImage = value; }
		}

		public virtual int ClosedImageIndex
		{
			get { return m_nClosedImage; }
			set { m_nClosedImage = value; }
		}

		public System.Collections.Generic.IList<BaseNode> Children
		{
			get { return m_children.AsReadOnly(); }
		}

		public event NodeNotificationHandler OnDblClickEvent;

		/// <summary>
		/// Raised when the console asks the node for the images of its result pane.
		/// </summary>
		public event NodeNotificationHandler AddResultPaneImages
		{
			add { m_events.AddHandler(OnAddResultPaneImagesKey, value); }
			remove { m_events.RemoveHandler(OnAddResultPaneImagesKey, value); }
		}

		/// <summary>
		/// The console asks for the images of the result pane.
		/// </summary>
		public virtual void OnAddResultPaneImages(IImageList il)
		{
			m_events.Fire(OnAddResultPaneImagesKey, this, new AddImagesArgs(il));
		}

		/// <summary>
		/// Makes node a child of this node.
		/// </summary>
		public void AddChild(BaseNode node)
		{
			// A node already placed under this one keeps its place.
			if (node.m_ParentNode == this)
			{
				return;
			}
			node.Remove(false);
			node.m_ParentNode = this;
			m_children.Add(node);
		}

		/// <summary>
		/// Takes the node out of its parent (and, with removeChildren, its children out of it).
		/// </summary>
		public void Remove(bool removeChildren)
		{
			if (removeChildren)
			{
				foreach (BaseNode child in m_children.ToArray())
				{
					child.Remove(true);
				}
			}
			if (m_ParentNode != null)
			{
				m_ParentNode.m_children.Remove(this);
				m_ParentNode = null;
			}
		}

		/// <summary>
		/// Places this node under parent, last.
		/// </summary>
		public void Insert(BaseNode parent)
		{
			parent.AddChild(this);
		}

		/// <summary>
		/// Places this node next to sibling: after it, or before it when after is false.
		/// </summary>
		public void InsertAfter(BaseNode sibling, bool after)
		{
			BaseNode parent = sibling.m_ParentNode;
			Remove(false);
			m_ParentNode = parent;
			int index = parent.m_children.IndexOf(sibling);
			parent.m_children.Insert(after ? index + 1 : index, this);
		}

		internal BaseNode FindByHScope(IntPtr hScopeItem)
		{
			if (HScopeItem == hScopeItem)
			{
				return this;
			}
			foreach (BaseNode child in m_children)
			{
				BaseNode found = child.FindByHScope(hScopeItem);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The node is expanding: it fills its children and results.
		/// </summary>
		public virtual void OnExpand()
		{
			Refresh();
		}

		/// <summary>
		/// Fills the node again.
		/// </summary>
		public virtual void OnRefresh()
		{
			Refresh();
		}

		protected virtual void Refresh()
		{
		}

		/// <summary>
		/// A result item of the node was double-clicked.
		/// </summary>
		public virtual void OnDblClick()
		{
			if (OnDblClickEvent != null)
			{
				OnDblClickEvent(this, new NodeEventArgs());
			}
		}

		/// <summary>
		/// A context menu command of this node.
		/// </summary>
		public virtual void Command(int nCommandId)
		{
		}

		/// <summary>
		/// Context menu items (CONTEXTMENUITEM) of the scope pane.
		/// </summary>
		protected virtual System.Collections.IList GetScopeMenus(uint insertionAllowed)
		{
			return new System.Collections.ArrayList();
		}

		/// <summary>
		/// True when the console allows the item flag (CCM_INSERTIONALLOWED_*) in its menu.
		/// </summary>
		protected bool IsInsertionAllowed(uint flag, uint insertionAllowed)
		{
			return (flag & insertionAllowed) != 0;
		}
	}

	/// <summary>
	/// A node's event handlers, by key.
	/// </summary>
	public class NodeEvents
	{
		private readonly System.Collections.Generic.Dictionary<object, NodeNotificationHandler> m_handlers = new System.Collections.Generic.Dictionary<object, NodeNotificationHandler>();

		public void AddHandler(object key, NodeNotificationHandler value)
		{
			NodeNotificationHandler handler;
			m_handlers.TryGetValue(key, out handler);
			m_handlers[key] = handler + value;
		}

		public void RemoveHandler(object key, NodeNotificationHandler value)
		{
			NodeNotificationHandler handler;
			if (m_handlers.TryGetValue(key, out handler))
			{
				m_handlers[key] = handler - value;
			}
		}

		public void Fire(object key, object sender, NodeEventArgs args)
		{
			NodeNotificationHandler handler;
			m_handlers.TryGetValue(key, out handler);
			if (handler != null)
			{
				handler(sender, args);
			}
		}
	}

	/// <summary>
	/// Loading the snap-in's images into a console image list.
	/// </summary>
	public static class ImageListLoader
	{
		/// <summary>
		/// Sets each icon into the console's image list at its own index.
		/// </summary>
		public static void LoadImageList(this System.Collections.Generic.IList<System.Drawing.Icon> images, IImageList il)
		{
			for (int i = 0; i < images.Count; i++)
			{
				il.ImageListSetIcon(images[i].Handle, i);
			}
		}
	}
}
