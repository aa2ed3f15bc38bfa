namespace Zalmevik.DirectAudit.Common
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.InteropServices;
	using Zalmevik.Garratia;
	using Zalmevik.Garratia.Windows.MMCLib;
	using Zalmevik.DirectControl.MMC;
	using System.Security.Permissions;

    /// <summary>
    /// Report tree node.
    /// </summary>
	public abstract class ReportNode : CustomReportNode
	{
		/// <summary>
		/// Insertion point ID passed for top-level items; submenu items use their parent's command
		/// ID instead.
		/// </summary>
		const uint MENU_INSERTION_POINT = 0xA0000000;

		Icon m_icon;
		ColumnCollection m_columns;
		VerbCollection m_verbs;
		MenuCollection m_menus;
		List<Menu> m_currentMenus;
		int m_resultPaneOptions = 0;
		IntPtr m_displayText = IntPtr.Zero;

        /// <summary>
        /// Construct function.
        /// </summary>
        /// <param name="snapin">Required, the root snap-in object.</param>
		protected ReportNode(SnapinBase snapin)
			: base(snapin)
		{
			m_Images = snapin.Images; //make sure images are copied to the snapin UI
			m_columns = new ColumnCollection();
			m_verbs = new VerbCollection();
			m_menus = new MenuCollection();
			m_currentMenus = new List<Menu>();
		}

		/// <summary>
		/// The icon image to be shown.
		/// </summary>
		protected Icon Icon
		{
			get { return m_icon; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				m_nClosedImage = m_nOpenImage = m_nSmallImage = Snapin.ScopePaneGetIcon(value.Small);
				m_nLargeImage = Snapin.ScopePaneGetIcon(value.Large);
				m_icon = value;
			}
		}

		/// <summary>
		/// The columns to be hidden.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
		public ColumnCollection Columns
		{
			get { return m_columns; }
		}

		protected MenuCollection Menus
		{
			get { return m_menus; }
		}

		protected VerbCollection Verbs
		{
			get { return m_verbs; }
		}

		public int ResultPaneOptions
		{
			get { return m_resultPaneOptions; }
			set { m_resultPaneOptions = value; } 
		}

        /// <summary>
        /// Set the result pane view mode. If the node content are filtered, data there must be a filter
        /// UI to allow the user to set query condition.
        /// </summary>
        /// <param name="filtered">True to enable filter mode, False to disable filter mode.</param>
		protected void SetFilteredViewMode(bool filtered)
		{
			if(filtered)
				SetViewMode(ViewMode.Filtered);
			else
				SetViewMode(ViewMode.Report);
		}

		/// <summary>
		/// Flattens visible menus depth-first. Each command ID is the menu's index in
		/// m_currentMenus, which Command later uses to find the handler. Hidden menus and their
		/// submenus are skipped.
		/// </summary>
		List<CONTEXTMENUITEM> GetMenuItems(uint insertionPoint, MenuCollection menus)
		{
			List<CONTEXTMENUITEM> list = new List<CONTEXTMENUITEM>();
			foreach (Menu menu in menus)
			{
				if (menu.Visible)
				{
					CONTEXTMENUITEM m = new CONTEXTMENUITEM();
					m.strName = menu.Name;
					m.strStatusBarText = menu.Description;
					m_currentMenus.Add(menu);
					// IndexOf returns the first match, so a Menu instance that appears twice gets
					// the ID of its first occurrence.
					m.lCommandID = m_currentMenus.IndexOf(menu);
					m.lInsertionPointID = insertionPoint;
					int enabledChecked = menu.Enabled ? 0 : (int)CONTEXTMENU_FLAGS.GRAYED;
					enabledChecked |= menu.Checked ? (int)CONTEXTMENU_FLAGS.CHECKED : 0;
					m.fFlags = menu.Submenus.Count > 0 ? (int)CONTEXTMENU_FLAGS.POPUP | enabledChecked : enabledChecked;
					int specialFlags = menu.Submenus.Count > 0 ? (int)CONTEXTMENU_SPECIAL_FLAGS.POPUPGOODIFENABLED : 0;
					specialFlags |= menu.Equals(menus.DefaultMenu) ? (int)CONTEXTMENU_SPECIAL_FLAGS.DEFAULTITEM : 0;

					//separetors are handled here.
					if (menu.IsSeparator)
					{
						// The separator flag replaces the popup and default flags instead of being
						// combined with them.
						specialFlags = (int)CONTEXTMENU_SPECIAL_FLAGS.SEPARATOR;
					}
					m.fSpecialFlags = specialFlags;

					list.Add(m);
					if (menu.Submenus.Count > 0)
					{
						List<CONTEXTMENUITEM> addedMenus = GetMenuItems((uint)m.lCommandID, menu.Submenus);
						list.AddRange(addedMenus);
					}
				}
			}
			return list;
		}

        /// <summary>
        /// GetResultMenus overriden function. Please add menu handling codes here to register
        /// the custom menu items.
        /// </summary>
        /// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		protected virtual MenuCollection GetResultMenus()
		{
			return null;
		}

        /// <summary>
        /// Update the node. This should be called if any node data changed.
        /// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode = true)]
		protected void Update()
		{
			// Does nothing until the node has been inserted in the console namespace.
			if (Snapin.ConsoleNameSpace != null && HScopeItem != IntPtr.Zero)
			{
				IntPtr pName = Marshal.StringToHGlobalUni(DisplayName);
				try
				{
					SCOPEDATAITEM di = new SCOPEDATAITEM();
					di.displayname = pName;
					di.nImage = m_nClosedImage;
					di.nOpenImage = m_nOpenImage;
					di.mask = (uint)(SDI.STR | SDI.IMAGE | SDI.OPENIMAGE);
					di.ID = HScopeItem;
					Snapin.ConsoleNameSpace.SetItem(ref di);
				}
				catch (ArgumentException)
				{
					//Current node has been removed already.
					if (Snapin.FindNodeByHScope(HScopeItem) == null)
					{
						Log.Information("Cannot update node '{0}'. This node has been removed already.", HScopeItem);
					}
					else
					{
						throw;
					}
				}
				finally
				{
					if (pName != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(pName);
					}
				}
			}
		}

		public override void OnAddResultPaneImages(IImageList il)
		{
			Snapin.Images.LoadImageList(il);
			m_events.Fire(OnAddResultPaneImagesKey, this, new AddImagesArgs(il));
		}

		protected override sealed IList GetScopeMenus(uint insertionAllowed)
		{
			// Command IDs are rebuilt each time a menu is requested, so IDs from an earlier menu
			// are no longer valid.
			m_currentMenus.Clear();
			List<CONTEXTMENUITEM> list = new List<CONTEXTMENUITEM>();
			if (IsInsertionAllowed((uint)CONTEXTMENU_INSERTIONPOINTS.TOP, insertionAllowed))
			{
				list = GetMenuItems(MENU_INSERTION_POINT, m_menus);
			}
			return list;
		}

		protected override sealed IList GetResultMenu(uint insertionAllowed)
		{
			m_currentMenus.Clear();
			List<CONTEXTMENUITEM> list = new List<CONTEXTMENUITEM>();
			if (IsInsertionAllowed((uint)CONTEXTMENU_INSERTIONPOINTS.TOP, insertionAllowed))
			{
				MenuCollection menus = GetResultMenus();
				if (menus != null) 
				{
					list = GetMenuItems(MENU_INSERTION_POINT, menus);
				}
			}
			return list;
		}

        /// <summary>
        /// The DisplayInfo function. In this funciton, GetColumn and GetImageIndex will be called
        /// to get information from result pane items.
        /// </summary>
        /// <param name="rdi">Result display data.</param>
		[SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
		[SuppressMessage("Microsoft.Naming", "CA1725:ParameterNamesShouldMatchBaseDeclaration")]
		public override sealed void GetDisplayInfo(ref RESULTDATAITEM rdi)
		{
			base.GetDisplayInfo(ref rdi);
			
			IntPtr lParam = rdi.lParam;
			// The item whose lParam is this node's own cookie is the node listed as a row; other
			// lParams are looked up in m_data as result items.
			if ((rdi.mask & (uint)RDI.IMAGE) > 0)
			{
				if (lParam == m_iCookie)//process the node icon
				{
					if (IsUseSmallIcons())
					{
						rdi.nImage = Icon != null ? Snapin.ResultPaneGetIcon(Icon.Small) : -1;
					}
					else
					{
						rdi.nImage = Icon != null ? Snapin.ResultPaneGetIcon(Icon.Large) : -1;
					}
				}
				else if (m_data.Contains(lParam))
				{
					//process result pane item icons
					ReportItem item = m_data[lParam] as ReportItem;
					if (item != null)
					{
						if (IsUseSmallIcons())
						{
							rdi.nImage = item.Icon != null ? Snapin.ResultPaneGetIcon(item.Icon.Small) : -1;
						}
						else
						{
							rdi.nImage = item.Icon != null ? Snapin.ResultPaneGetIcon(item.Icon.Large) : -1;
						}
					}
				}
			}
			if ((rdi.mask & (int)RDI.STR) > 0)
			{
				//process result pane item display names
				string displayName = string.Empty;
				if (lParam == m_iCookie)
				{
					if (m_ParentNode is ReportNode)
					{
						// When the parent is also a ReportNode, this node's row text comes from
						// the parent's column definitions.
						displayName = ((ReportNode)m_ParentNode).Columns[rdi.nCol].GetValue(this);
					}
					else
					{
						if (rdi.nCol == 0)
						{
							displayName = base.DisplayName;
						}
						else
						{
							displayName = string.Empty;
						}
					}
				}
				else if (m_data.Contains(lParam))
				{
					ReportItem item = m_data[lParam] as ReportItem;
					if (item != null)
					{
						displayName = Columns[rdi.nCol].GetValue(item);
					}
				}
				// The string is allocated with CoTaskMem, as the console expects for display text;
				// the console does not free it, so the previous copy is freed before a new one is made.
				if (m_displayText != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(m_displayText);
				}
				m_displayText = Marshal.StringToCoTaskMemUni(displayName);
				rdi.str = m_displayText;
			}
		}

        /// <summary>
        /// The menu handler functions. The menu click handler functions will be called here.
        /// </summary>
        /// <param name="nCommandId">The command id, using to locate the action handle function.</param>
		public override sealed void Command(int nCommandId)
		{
			// nCommandId is an index into the list built by the most recent menu request, so it
			// must come from that same request.
			Menu menu = m_currentMenus[nCommandId];
			if (menu.Handler != null)
			{
				Log.Verbose("Node: {0}", DisplayName);
				Log.Verbose("Menu name: {0}", menu.Name);
				menu.Handler();
			}
		}

		protected override sealed void SetScopeVerbs()
		{
			foreach (Verb v in m_verbs)
			{
				// Disabled verbs are set to INDETERMINATE rather than just having ENABLED cleared.
				MMC_BUTTON_STATE status = v.Visible ? 0 : MMC_BUTTON_STATE.HIDDEN;
				status |= v.Enabled ? MMC_BUTTON_STATE.ENABLED : MMC_BUTTON_STATE.INDETERMINATE;
				status |= v.Checked ? MMC_BUTTON_STATE.CHECKED : 0;
				SetVerbState(v.MmcVerb, status, v.Visible);
			}
			if (m_verbs.DefaultVerb != 0)
			{
				SetDefaultVerb(m_verbs.DefaultVerb);
			}
		}

		protected override sealed string GetColumn(Column column)
		{
			return string.Empty;
		}

		protected override sealed Column[] GetColumns()
		{
			List<Column> list = new List<Column>();
			int i = 0;
			// Column IDs are the positions in m_columns, matching the nCol index used in
			// GetDisplayInfo.
			foreach (DirectAudit.Common.Column c in m_columns)
			{
				list.Add(new Column(i, c.Title, (int)c.Format, c.Width, c.Filter, c.ColumnSortType));
				i++;
			}
			return list.ToArray();
		}

		public override sealed string GetResultViewType(ref int pViewOptions)
		{
			pViewOptions = m_resultPaneOptions;
			return string.Empty;
		}
	}

    /// <summary>
    /// Report tree node.
    /// </summary>
    /// <typeparam name="TSnapin">The type of the root snap-in object</typeparam>
	public abstract class ReportNode<TSnapin> : ReportNode where TSnapin : SnapinBase
	{
		TSnapin m_snapin;

        /// <summary>
        /// Construct function.
        /// </summary>
        /// <param name="snapin">The root snap-in object.</param>
		protected ReportNode(TSnapin snapin)
			: base(snapin)
		{
			m_snapin = snapin;
		}

		/// <summary>
		/// The root snap-in object.
		/// </summary>
		public TSnapin Snapin
		{
			get { return m_snapin; }
		}
	}
}
