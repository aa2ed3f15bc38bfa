/*
 * Presents a category of policies as an MMC scope node whose result pane lists one row per policy.
 * Each row has a Policy column with the title and a Setting column with the current value, read
 * from the group policy registry section. Refresh does nothing until the node has been expanded
 * once. After that it reconciles child category nodes with the category's subcategories and
 * rebuilds the result rows as nested PolicyItem objects. Each PolicyItem resolves its registry key
 * through the shared GpeInformation and section on every read. Selection, double-click and the
 * Properties menu command hand the selected PolicyItem to the snapin, while GetNextItem and
 * GetPreviousItem walk the result pane order by cookie.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.DirectControl.MMC;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.Util;
using CO = Zalmevik.DirectControl.MMC.CustomReportNode;
using RegistryKey = Zalmevik.DirectControl.GroupPolicy.API.RegistryKey;
using TagsRDI = Zalmevik.Garratia.Windows.MMCLib.RDI;

namespace Zalmevik.DirectControl.GroupPolicy.MMC
{
    /// <summary>
    /// Category node of the tree.
    /// </summary>
    internal class CategoryNode : CustomReportNode
    {
        /// <summary>
        /// Command ids for result-pane context menu entries; Command dispatches on these values, so
        /// they must match the lCommandID assigned in GetResultMenu.
        /// </summary>
        private enum MenuItemID
        {
            Properties = 0
        }

        /// <summary>
        /// Structure to hold information about the policy that associated with a policy item when
        /// a property sheet is created.
        /// </summary>
        public class PolicyItem : ResultItem
        {
            /// <summary>
            /// Policy that supplies this row's title, registry key name, state, setting text and
            /// property pages.
            /// </summary>
            private IPolicy m_policy;
            /// <summary>
            /// Group policy object whose registry root for m_section anchors every key this item
            /// opens.
            /// </summary>
            private GpeInformation m_gpe;
            private Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS m_section;
            /// <summary>
            /// Indices into the result pane image list: either a snapin default or the position
            /// returned when Refresh added the policy's own icon.
            /// </summary>
            private int m_smallIconIndex;
            private int m_largeIconIndex;

            public PolicyItem(
                GpeInformation gpe,
                Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS section,
                IPolicy policy,
                int largeIcon,
                int smallIcon
                )
            {
                m_gpe = gpe;
                m_section = section;
                m_policy = policy;
                m_largeIconIndex = largeIcon;
                m_smallIconIndex = smallIcon;
            }

            /// <summary>
            /// Name of policy.
            /// </summary>
            public string Name
            {
                get
                {
                    return m_policy.Title;
                }
            }

            /// <summary>
            /// Title of the property page.
            /// </summary>
            public string PropertiesTitle
            {
                get
                {
                    return m_policy.PropertiesTitle;
                }
            }

            /// <summary>
            /// The saved state of policy.
            /// </summary>
            public PolicyState State
            {
                get
                {
                    // The key is opened or created on each read, so the state comes from the
                    // registry at that moment rather than from a cached value.
                    RegistryKey key = GetRegistryKey();
                    return m_policy.GetState(key);
                }
            }

            public IPolicy Policy
            {
                get
                {
                    return m_policy;
                }
            }

            /// <summary>
            /// Section to put registry setting.
            /// </summary>
            public Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS Section
            {
                get
                {
                    return m_section;
                }
            }

            /// <summary>
            /// Create a globally-unique key.
            /// </summary>
            public override object GetKey()
            {
                // NewGuid yields a fresh value on every call, so repeated calls on the same item
                // return different keys.
                return System.Guid.NewGuid();
            }

            /// <summary>
            /// Return column value.
            /// </summary>
            public override string GetColumn(Column column)
            {
                string strColumn = string.Empty;

                // Ids 0 and 1 line up with GPNode.ColumnID.Policy and Setting as used by
                // GetColumns; any other id yields an empty string.
                switch (column.ID)
                {
                    case 0:   // Policy column
                        strColumn = Name;
                        break;
                    case 1:   // Setting column
                        // Reads the registry on each call, so the Setting text reflects the key at
                        // the time the column is requested.
                        strColumn = GetDisplaySetting();
                        break;
                }

                return strColumn;
            }

            /// <summary>
            /// Get the index to image.
            /// </summary>
            public override int GetImageIndex(bool smallIcons)
            {
                if (smallIcons)
                    return m_smallIconIndex;
                else
                    return m_largeIconIndex;
            }

            /// <summary>
            /// Clone
            /// </summary>
            /// <returns>New object.</returns>
            public override object Clone()
            {
                // The copy refers to the same GpeInformation and policy objects; only the section
                // and icon indices are plain values.
                return new PolicyItem(m_gpe, m_section, m_policy, m_largeIconIndex, m_smallIconIndex);
            }

            private string GetDisplaySetting()
            {
                RegistryKey key = GetRegistryKey();
                return m_policy.GetSetting(key);
            }

            /// <summary>
            /// Builds one page per sheet the policy reports. TemplatePage sheets become PolicyPage
            /// bound to the policy as TemplatePolicy, and all other sheets become BlankPage. Every
            /// page shares the single registry key opened here.
            /// </summary>
            internal List<BasePage> GetPropertyPages()
            {
                List<BasePage> pages = new List<BasePage>();

                System.Collections.IList sheets = Policy.GetPropertyPages();
                RegistryKey key = GetRegistryKey();

                // The foreach casts each entry to PropertyPage, so an entry of any other type
                // raises InvalidCastException.
                foreach (PropertyPage sheet in sheets)
                {
                    BasePage page = null;
                    if (sheet is TemplatePage)
                    {
                        page = new PolicyPage(sheet as TemplatePage, m_policy as TemplatePolicy, key, m_gpe);
                    }
                    else
                    {
                        page = new BlankPage(sheet, key, m_gpe);
                    }
                    pages.Add(page);
                }
                return pages;
            }

            /// <summary>
            /// Opens the policy's subkey for writing under the root for m_section and creates it
            /// when the open returns null. Because State and GetDisplaySetting both call this,
            /// merely displaying a policy can create its key.
            /// </summary>
            private RegistryKey GetRegistryKey()
            {
                RegistryKey root = m_gpe.GetRegistryKey(m_section);
                RegistryKey key = root.OpenSubKey(m_policy.KeyName, true);
                if (key == null)
                {
                    key = root.CreateSubKey(m_policy.KeyName);
                }

                return key;
            }
        }

        /// <summary>
        /// Category whose SubCategories and Policies drive Refresh; m_gpe and m_section are passed
        /// unchanged to every child node and PolicyItem.
        /// </summary>
        protected Category m_category;
        protected GpeInformation m_gpe;
        protected Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS m_section;
        /// <summary>
        /// Items as returned by ResultAdd. GetNextItem and GetPreviousItem search this list by
        /// cookie, so Refresh clears and rebuilds it together with the pane.
        /// </summary>
        private List<PolicyItem> m_policyItems;
        /// <summary>
        /// Set on the first expansion and never cleared; until then Refresh does nothing.
        /// </summary>
        private bool m_expanded;

        /// <summary>
        /// Constructor, create an instance.
        /// </summary>
        /// <param name="snapin">instance to MMC snapin</param>
        /// <param name="gpe">Group policy to operate in.</param>
        /// <param name="section">section in gpe to operate in</param>
        /// <param name="category">Category instance.</param>
        public CategoryNode(GroupPolicyMmcSnapin snapin,
            GpeInformation gpe,
            Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS section,
            Category category)
            :
            base(snapin)
        {
            m_gpe = gpe;
            m_section = section;
            m_category = category;
            m_policyItems = new List<PolicyItem>();

            // The title comes from the category, and ResultPaneImages is the snapin's shared list,
            // to which Refresh appends policy-specific icons.
            DisplayName = category.Title;
            ResultPaneImages = snapin.ImageList;

            // A double-click opens properties through the same PropertyHandler as the menu
            // command.
            OnDblClickEvent += new NodeNotificationHandler(DblClickHandler);
        }

        /// <summary>
        /// Closed icon.
        /// </summary>
        public override int ClosedImageIndex
        {
            get
            {
                return SmallImageIndex;
            }
            set
            {
                // SmallImageIndex discards assignments in this class, so setting ClosedImageIndex
                // has no effect.
                SmallImageIndex = value;
            }
        }

        /// <summary>
        /// Open icon
        /// </summary>
        public override int OpenImageIndex
        {
            get
            {
                return (int)(GroupPolicyMmcSnapin.ImageIndex.CategoryOpen);
            }
            set
            {
                // Icon indices are fixed by node type; assigned values are discarded.
                ;
            }
        }

        /// <summary>
        /// Small icon.
        /// </summary>
        public override int SmallImageIndex
        {
            get
            {
                return (int)(GroupPolicyMmcSnapin.ImageIndex.CategoryClosed);
            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Large icon.
        /// </summary>
        public override int LargeImageIndex
        {
            get
            {
                return (int)(GroupPolicyMmcSnapin.ImageIndex.CategoryLargeIcon);
            }
            set
            {
                ;
            }
        }

        internal Category Category
        {
            get
            {
                return m_category;
            }
        }

        protected override CO.Column[] GetColumns()
        {
            // Widths 350 and 120 size the Policy and Setting columns. The ids come from
            // GPNode.ColumnID, so they match the 0 and 1 handled in PolicyItem.GetColumn.
            CO.Column[] cols = new CO.Column[2];

            cols[0] = new CO.Column(
                    (int)GPNode.ColumnID.Policy,
                    Strings.Get("ColumnPolicy"),
                    0,
                    350,
                    0);
            cols[1] = new CO.Column(
                    (int)GPNode.ColumnID.Setting,
                    Strings.Get("ColumnSetting"),
                    0,
                    120,
                    0);

            return cols;
        }

        protected override string GetColumn(CO.Column column)
        {
            string strColumn = string.Empty;

            // For the node's own row only the Policy column is filled; Setting stays empty.
            switch (column.ID)
            {
                case (int)GPNode.ColumnID.Policy:
                    strColumn = DisplayName;
                    break;
                default:
                    break;
            }

            return strColumn;
        }

        /// <summary>
        /// Called when a node is being expanded.
        /// </summary>
        public override void OnExpand()
        {
            m_expanded = true;
            base.OnExpand();
        }

        /// <summary>
        /// Refresh content of node.
        /// </summary>
        protected override void Refresh()
        {
            // Before the first expansion nothing is built, so children and result rows are created
            // lazily.
            if (m_expanded)
            {
                // Starts with every subcategory as a candidate to add; those already shown are
                // removed in the loop below, leaving only new ones.
                ArrayList newSubNodes = new ArrayList(m_category.SubCategories.Values);
                ArrayList delSubNodes = new ArrayList();

                // Populate scope item first
                foreach (CategoryNode node in Children)
                {
                    // A child whose category is still present is kept and refreshed in place; any
                    // other child is collected and removed after the loop rather than during
                    // enumeration of Children.
                    Category cat = node.Category;
                    if (m_category.SubCategories.ContainsValue(cat))
                    {
                        // Remove node from add list and do refresh in place.
                        newSubNodes.Remove(cat);
                        // Recursively refreshes the retained subtree.
                        node.OnRefresh();
                    }
                    else
                    {
                        // Remove node from tree.
                        delSubNodes.Add(node);
                    }
                }

                // Remove not needed node here.
                foreach (CategoryNode node in delSubNodes)
                {
                    node.Remove(false);
                }

                // Insert new node in proper order.
                newSubNodes.Sort();
                // Sort uses Category's own comparison. Each new node is then positioned among the
                // existing children by comparing titles.
                foreach (Category cat in newSubNodes)
                {
                    CategoryNode newNode = new CategoryNode(
                        (GroupPolicyMmcSnapin)Snapin,
                        m_gpe,
                        m_section,
                        cat);
                    bool inserted = false;
                    foreach (CategoryNode node in Children)
                    {
                        // The first existing child whose title sorts after the new one becomes the
                        // anchor for InsertAfter(node, true). For example, with children A and C,
                        // a new B anchors on C. If no child sorts after it, the node is inserted
                        // under this node.
                        if (node.Category.Title.CompareTo(cat.Title) > 0)
                        {
                            newNode.InsertAfter(node, true);
                            inserted = true;
                            break;
                        }
                    }
                    if (!inserted)
                    {
                        newNode.Insert(this);
                    }
                    // Adds the node to Children, so later iterations of this loop and later
                    // refreshes compare against it.
                    this.AddChild(newNode);
                }

                // Populate results
                // Clear list first.
                ResultClear();
                // The pane and the list are cleared together, so m_policyItems holds only the rows
                // currently displayed.
                m_policyItems.Clear();

                foreach(IPolicy p in m_category.Policies)
                {
                    // Policies without their own icon use the snapin default indices. Otherwise
                    // the icon is appended to the shared image list on every refresh, and the
                    // returned index is used.
                    int largeIcon = p.LargeIcon == null ? ((int)GroupPolicyMmcSnapin.ImageIndex.PolicyLargeIcon) : ResultPaneImages.Add(p.LargeIcon);
                    int smallIcon = p.SmallIcon == null ? ((int)GroupPolicyMmcSnapin.ImageIndex.Policy) : ResultPaneImages.Add(p.SmallIcon);
                    PolicyItem item = new PolicyItem(m_gpe, m_section, p, largeIcon, smallIcon);
                    // Stores the object returned by ResultAdd, whose Cookie is later matched
                    // against the pane's lParam values; if the returned object is not a
                    // PolicyItem, null is stored.
                    item = ResultAdd(item) as PolicyItem;
                    m_policyItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Called when an item is selected in result panel.
        /// </summary>
        public override void OnSelectResult()
        {
            // Only a single selected PolicyItem switches the snapin's property page; multiple or
            // non-policy selections go straight to the base handler.
            IList selectedItems = GetSelectedResultItems();
            if (selectedItems.Count == 1)
            {
                PolicyItem item = selectedItems[0] as PolicyItem;
                if (item != null)
                    ((GroupPolicyMmcSnapin)(Snapin)).SwitchPropertyPage(this, item);
            }

            base.OnSelectResult();
        }

        /// <summary>
        /// Return list of context menu items for result pane.
        /// </summary>
        /// <param name="insertionAllowed">indication of what can be inserted in this menu.</param>
        /// <returns>IList object</returns>
        protected override IList GetResultMenu(UInt32 insertionAllowed)
        {
            List<CONTEXTMENUITEM> menuItems = new List<CONTEXTMENUITEM>();

            IList selectedItems = GetSelectedResultItems();
            // Properties is offered only when top insertion is allowed and exactly one PolicyItem
            // is selected.
            if (IsInsertionAllowed((uint)InsertionFlags.CCM_INSERTIONALLOWED_TOP, insertionAllowed) &&
                selectedItems.Count == 1 &&
                selectedItems[0] as PolicyItem != null)
            {
                // "Properties"
                CONTEXTMENUITEM menuItem = new CONTEXTMENUITEM();
                menuItem.strName = Strings.Get("MenuProperties");
                menuItem.strStatusBarText = Strings.Get("StatusProperties");
                // Command id 0, which Command routes to PropertyHandler.
                menuItem.lCommandID = (int)MenuItemID.Properties;
                menuItem.lInsertionPointID = (uint)InsertionFlags.CCM_INSERTIONPOINTID_PRIMARY_TOP;

                menuItems.Add(menuItem);
            }

            return menuItems;
        }

        /// <summary>
        /// Receives messages from context menu items.
        /// </summary>
        /// <param name="nCommandId">Command id</param>
        public override void Command(int nCommandId)
        {
            switch (nCommandId)
            {
                case (int)MenuItemID.Properties:
                    PropertyHandler();
                    break;
            }
        }

        /// <summary>
        /// Called when result item help page is requested
        /// </summary>
        /// <param name="cookies">cookies of passed in items.</param>
        public override void OnContextHelp(IList cookies)
        {
            // Exactly one cookie shows that policy's own help, and the cast requires the cookie to
            // map to a PolicyItem. Any other count, including zero, shows the default home page.
            if(cookies.Count == 1)
            {
                IPolicy policy = ((PolicyItem)GetResultItem((IntPtr)cookies[0])).Policy;
                string helpPath = policy.HelpPath;
                string helpPage = policy.HelpPage;
                Help.ShowHelp(Snapin, helpPath, helpPage);
            }
            else
               Help.ShowHelp(Snapin, HelpPage.DEFAULT_PATH, HelpPage.HOME_PAGE);            
        }

        /// <summary>
        /// Errors from launching the property sheet are shown in a message box instead of reaching
        /// the caller.
        /// </summary>
        protected virtual void PropertyHandler()
        {
            try
            {
                IList items = GetSelectedResultItems();
                if (items.Count == 1)
                {
                    PolicyItem item = items[0] as PolicyItem;
                    if (item != null)
                        ((GroupPolicyMmcSnapin)Snapin).LaunchPropertyPage(this, item);
                }
            }
            catch (Exception ex)
            {
                MessageBox.ShowError(Strings.Get("ErrorCreateProperties"), ex);
            }
        }

        /// <summary>
        /// Walks the result pane by index from 0 until GetItem fails, skipping scope rows. Once the
        /// row whose lParam equals item's Cookie is passed, the next result row is looked up in
        /// m_policyItems. Returns null if item is last or not found. Example: rows with cookies 5,
        /// 7 and 9 and an item with cookie 7 return the item with cookie 9.
        /// </summary>
        internal PolicyItem GetNextItem(PolicyItem item)
        {
            int index = 0;
            bool foundCurrent = false;

            while (true)
            {
                RESULTDATAITEM rdi = new RESULTDATAITEM();

                // Only lParam is requested; nIndex selects the row.
                rdi.mask = (uint)TagsRDI.PARAM;
                rdi.nIndex = index++;

                if (ResultData.GetItem(ref rdi) != COMErrorCodes.S_OK)
                    return null;

                if (!rdi.bScopeItem)
                {
                    if (foundCurrent)
                        return m_policyItems.Find(policyItem => (policyItem.Cookie == rdi.lParam));
                    else if (rdi.lParam == item.Cookie)
                        foundCurrent = true;
                }
            }
        }

        /// <summary>
        /// Same walk as GetNextItem, but it remembers the previous result row's cookie and returns
        /// its item when item's row is reached. Example: cookies 5, 7 and 9 with item cookie 7
        /// return cookie 5. For the first row the search is for IntPtr.Zero.
        /// </summary>
        internal PolicyItem GetPreviousItem(PolicyItem item)
        {
            int index = 0;
            IntPtr lastCookie = IntPtr.Zero;

            while (true)
            {
                RESULTDATAITEM rdi = new RESULTDATAITEM();

                rdi.mask = (uint)TagsRDI.PARAM;
                rdi.nIndex = index++;

                if (ResultData.GetItem(ref rdi) != COMErrorCodes.S_OK)
                    return null;

                if (!rdi.bScopeItem)
                {
                    if (rdi.lParam == item.Cookie)
                        return m_policyItems.Find(policyItem => (policyItem.Cookie == lastCookie));

                    lastCookie = rdi.lParam;
                }
            }
        }

        // Help function for delegate
        private void DblClickHandler(object sender, NodeEventArgs e)
        {
            // The event arguments are ignored; the handler acts on the current selection.
            PropertyHandler(); 
        }
    }
}
