/*
 * Shows an installer's features as a tree in which each feature can be fully enabled, enabled
 * without its subfeatures, or disabled, and reports the disk space the chosen features still need.
 * UpdateView must run first: it loads the localized texts and size units, builds the two context
 * menus from those texts, and then rebuilds the tree from the feature XML and the set of installed
 * feature GUIDs. Menu clicks, mouse clicks and the Space key change a node's Checked flag and its
 * image index, which always move together. Status changes flow down to descendants and up to
 * ancestors, and the space label is recomputed each time. SelectedFeatures reads back the GUIDs of
 * every checked node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;

namespace InstallerBootstrapperUI.View
{
    /// <summary>
    /// Keeps each node's Checked flag and its image index in step, because later status logic reads
    /// the image index back as a FeatureStatus.
    /// </summary>
    public class FeatureSelectionTree : UserControl
    {
        private const int ERROR_SUCCESS = 0;

        /// <summary>
        /// The numeric values double as image indices into m_featureImageList, whose images are
        /// keyed in the same order (disabled, all enabled, partially enabled), so the order must
        /// not change.
        /// </summary>
        private enum FeatureStatus
        {
            Disabled = 0,
            Enabled = 1,
            PartiallyEnabled = 2,
        }

        /// <summary>
        /// Menu for non-root nodes; the root menu has no disable entry, so the top feature can't be
        /// switched off.
        /// </summary>
        private ContextMenuStrip m_childrenMenu;
        private ContextMenuStrip m_rootMenu;

        /// <summary>
        /// Components already on disk, built by UpdateTreeView; CalculateRequiredSpace leaves these
        /// out, so it must be set before any space label is computed.
        /// </summary>
        private HashSet<string> m_installedComponentGUIDs;

        // UI text properties initialize begin
        string m_featureRequiredSpaceText;
        /// <summary>
        /// Format string with two placeholders: {0} for the feature's own size and {1} for its
        /// subfeatures; the other text takes only {0}.
        /// </summary>
        string m_featureAndsubFeatureRequiredSpaceText;

        private string m_menuEnableStandaloneFeatureText;
        private string m_menuEnableEntireFeatureText;
        private string m_menuDisableEntireFeatureText;

        /// <summary>
        /// Ordered KB, MB, GB; ConvertFileSize relies on index 0 being KB.
        /// </summary>
        private List<string> m_fileSizeUnits;
        // UI text properties initialize end

        private Label m_lblHeader;
        private GroupBox m_GroupBox;
        private Label m_lblRequiredSpace;
        private Label m_lblFeatureDescription;
        /// <summary>
        /// Images 0, 1 and 2 match the FeatureStatus values and are shown on the nodes.
        /// </summary>
        private ImageList m_featureImageList;
        private SingleClickTreeView m_treeView;
        private ImageList m_menuImageList;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Walks the tree depth first from the root, parent before children, so partially enabled
        /// features are returned too; gives an empty list when the tree has no nodes.
        /// </summary>
        public List<string> SelectedFeatures
        {
            get
            {
                if (m_treeView.Nodes.Count > 0)
                    if (m_treeView.Nodes[0] is FeatureTreeNode){
                        return GetSelectedFeatures((FeatureTreeNode)m_treeView.Nodes[0]);
                    }
                return new List<string>();
            }
        }

        /// <summary>
        /// Reads the menu texts, so it only gives labeled items after UpdateView has loaded them.
        /// </summary>
        private void InitializeChildrenContextMenuStrip()
        {
            var menuStrip = new ContextMenuStrip();
            menuStrip.ImageScalingSize = new Size(32, 14); // Workaround for image not fully visible in DPI > 150%

            var enableStandaloneFeatureMenu = menuStrip.Items.Add(m_menuEnableStandaloneFeatureText);
            enableStandaloneFeatureMenu.Image = new System.Drawing.Bitmap(m_menuImageList.Images[0]);
            enableStandaloneFeatureMenu.Click += OnClickEnableStandaloneFeature;

            var enableEntireFeatureMenu = menuStrip.Items.Add(m_menuEnableEntireFeatureText);
            enableEntireFeatureMenu.Image = new System.Drawing.Bitmap(m_menuImageList.Images[1]);
            enableEntireFeatureMenu.Click += OnClickEnableEntireFeature;

            // Passing "-" to Items.Add makes the strip create a separator instead of a text item.
            var seprator = menuStrip.Items.Add("-");

            var disableFeatureMenu = menuStrip.Items.Add(m_menuDisableEntireFeatureText);
            disableFeatureMenu.Image = new System.Drawing.Bitmap(m_menuImageList.Images[2]);
            disableFeatureMenu.Click += OnClickDisableFeature;
            disableFeatureMenu.AutoSize = false; // Workaround for image not visible under certain DPI
            disableFeatureMenu.BackgroundImageLayout = ImageLayout.Stretch; // Workaround for image not visible under certain DPI

            this.m_childrenMenu = menuStrip;
        }

        private void InitializeRootContextMenuStrip()
        {
            var menuStrip = new ContextMenuStrip();
            menuStrip.ImageScalingSize = new Size(32, 14); // Workaround for image not fully visible in DPI > 150%

            var enableStandaloneFeatureMenu = menuStrip.Items.Add(m_menuEnableStandaloneFeatureText);
            enableStandaloneFeatureMenu.Image = new System.Drawing.Bitmap(m_menuImageList.Images[0]);
            enableStandaloneFeatureMenu.Click += OnClickEnableStandaloneFeature;

            var enableEntireFeatureMenu = menuStrip.Items.Add(m_menuEnableEntireFeatureText);
            enableEntireFeatureMenu.Image = new System.Drawing.Bitmap(m_menuImageList.Images[1]);
            enableEntireFeatureMenu.Click += OnClickEnableEntireFeature;

            this.m_rootMenu = menuStrip;
        }

        /// <summary>
        /// Texts start empty and the unit list has no entries until UpdateView fills them, so no
        /// size label can be formatted before then.
        /// </summary>
        public FeatureSelectionTree()
        {
            InitializeComponent();

            m_featureRequiredSpaceText = string.Empty;
            m_featureAndsubFeatureRequiredSpaceText = string.Empty;

            m_menuEnableStandaloneFeatureText = string.Empty;
            m_menuEnableEntireFeatureText = string.Empty;
            m_menuDisableEntireFeatureText = string.Empty;

            m_fileSizeUnits = new List<string>();
        }

        /// <summary>
        /// Runs in a fixed order: texts and units first, then the menus that use the texts, then
        /// the tree, whose last step formats the space label with those units. Any missing string
        /// stops it with an ArgumentNullException before anything is rebuilt.
        /// </summary>
        public void UpdateView(IUiString uiStringHelper, XDocument msiResourceXML, HashSet<string> installedFeatures)
        {
            m_featureRequiredSpaceText = uiStringHelper.GetString("FeatureSelectionUcFeatureRequiredSpaceDescription");
            m_featureAndsubFeatureRequiredSpaceText = uiStringHelper.GetString("FeatureSelectionUcFeatureAndSubFeatureRequiredSpaceDescription");

            m_menuEnableStandaloneFeatureText = uiStringHelper.GetString("UITextMenuLocal");
            m_menuEnableEntireFeatureText = uiStringHelper.GetString("UITextMenuAllLocal");
            m_menuDisableEntireFeatureText = uiStringHelper.GetString("UITextMenuAbsent");

            var fileSizeUnitsMBText = uiStringHelper.GetString("UITextMB");
            var fileSizeUnitsKBText = uiStringHelper.GetString("UITextKB");
            var fileSizeUnitsGBText = uiStringHelper.GetString("UITextGB");

            if (m_featureRequiredSpaceText == null)
            {
                var errorMsg = "FeatureSelectionUcFeatureRequiredSpaceDescription is not found";
                throw new ArgumentNullException("m_featureRequiredSpace", errorMsg);
            }
            if (m_featureAndsubFeatureRequiredSpaceText == null)
            {
                var errorMsg = "FeatureSelectionUcFeatureAndSubFeatureRequiredSpaceDescription is not found";
                throw new ArgumentNullException("m_subFeatureRequiredSpace", errorMsg);
            }

            if (m_menuEnableStandaloneFeatureText == null)
            {
                var errorMsg = "UITextMenuLocal is not found";
                throw new ArgumentNullException("m_menuEnableStandaloneFeatureText", errorMsg);
            }
            if (m_menuEnableEntireFeatureText == null)
            {
                var errorMsg = "UITextMenuAllLocal is not found";
                throw new ArgumentNullException("m_menuEnableEntireFeatureText", errorMsg);
            }
            if (m_menuDisableEntireFeatureText == null)
            {
                var errorMsg = "UITextMenuAbsent is not found";
                throw new ArgumentNullException("m_menuDisableEntireFeatureText", errorMsg);
            }

            if (fileSizeUnitsMBText == null)
            {
                var errorMsg = "UITextMB is not found";
                throw new ArgumentNullException("fileSizeUnitsMBText", errorMsg);
            }
            if (fileSizeUnitsKBText == null)
            {
                var errorMsg = "UITextKB is not found";
                throw new ArgumentNullException("fileSizeUnitsKBText", errorMsg);
            }
            if (fileSizeUnitsGBText == null)
            {
                var errorMsg = "UITextGB is not found";
                throw new ArgumentNullException("fileSizeUnitsGBText", errorMsg);
            }

            // Ordered by size, smallest first, so that each division by 1024 in ConvertFileSize
            // moves one place up the list.
            m_fileSizeUnits = new List<string>() { fileSizeUnitsKBText, fileSizeUnitsMBText, fileSizeUnitsGBText };

            // Rebuilt on each call so that the menus show the newly loaded texts.
            InitializeRootContextMenuStrip();
            InitializeChildrenContextMenuStrip();

            UpdateTreeView(installedFeatures, msiResourceXML);
        }

        /// <summary>
        /// A component counts as installed when any installed feature holding it lists it; results
        /// from all subtrees are merged, so a component shared by two features appears once.
        /// </summary>
        private HashSet<string> GetInstalledComponentGUIDs(FeatureTreeNode treeNode, HashSet<string> installedFeatures)
        {
            var result = new HashSet<string>();

            // If the given node is already installed, all of its child components is installed
            if (installedFeatures.Contains(treeNode.Guid))
            {
                foreach (var childComponent in treeNode.ComponentItems)
                {
                    result.Add(childComponent.Guid);
                }
            }

            foreach (FeatureTreeNode childItem in treeNode.Nodes)
            {
                result.UnionWith(GetInstalledComponentGUIDs(childItem, installedFeatures));
            }

            return result;
        }

        /// <summary>
        /// Works bottom up: children are resolved before their parent, because the parent reads
        /// their image index. An installed node becomes Enabled only if every child is Enabled, and
        /// PartiallyEnabled otherwise; a node that is not installed is Disabled whatever its
        /// children are. A leaf that is installed is therefore Enabled.
        /// </summary>
        private void InitChildNodes(FeatureTreeNode treeNode, HashSet<string> installedFeatures)
        {
            var isAllFeatureEnabled = true;
            foreach (FeatureTreeNode childNode in treeNode.Nodes)
            {
                InitChildNodes(childNode, installedFeatures);
                if (childNode.SelectedImageIndex != (int)FeatureStatus.Enabled)
                {
                    isAllFeatureEnabled = false;
                }
            }

            treeNode.Checked = installedFeatures.Contains(treeNode.Guid);

            FeatureStatus status;
            if (!treeNode.Checked)
            {
                status = FeatureStatus.Disabled;
            }
            else
            {
                if (isAllFeatureEnabled)
                {
                    status = FeatureStatus.Enabled;
                }
                else
                { // We should have Checked == true and isAllFeatureEnabled == false to match this 'else'.
                    status = FeatureStatus.PartiallyEnabled;
                }
            }
            treeNode.SelectedImageIndex = treeNode.ImageIndex = (int)status;
        }

        /// <summary>
        /// Rebuilds the tree from the XML and sets the node states from installedFeatures, then
        /// computes the installed components and the root's space label; the label must come last
        /// because the space calculation reads m_installedComponentGUIDs.
        /// </summary>
        public void UpdateTreeView(HashSet<string> installedFeatures, XDocument msiResourceXML)
        {
            // Init tree view
            var rootNode = GetFeatureTreeNode(msiResourceXML);

            // Kept disabled while the nodes are swapped, and only enabled again once a new root is
            // in place.
            m_treeView.Enabled = false;
            // Clear previous feature's description text
            m_lblFeatureDescription.Text = "";

            // When there is no root the view is left disabled, and the old nodes are not cleared.
            if (rootNode == null)
                return;

            // Clear existing tree nodes
            m_treeView.Nodes.Clear();

            // Refresh treeview
            m_treeView.Nodes.Add(rootNode);
            m_treeView.ExpandAll();
            m_treeView.Enabled = true;
            

            if (installedFeatures.Count == 0)
            {
                UpdateCurrentAndChildNodeStatuses(rootNode, true);
                // If there is no feature installed (the repair mode don't have this information), display the require space of whole features
                
            }
            else
            {
                // This function will get the installed features information and set the select status on the treenode
                InitChildNodes(rootNode, installedFeatures);
            }

            // The root is shown as if it were selected, so both labels describe the whole product
            // until the user picks a node.
            m_lblFeatureDescription.Text = rootNode.Description;

            // Get installed component GUIDs in tree
            m_installedComponentGUIDs = GetInstalledComponentGUIDs(rootNode, installedFeatures);
            // Update Root space
            UpdateRequiredSpaceLabel(rootNode);
        }

        /// <summary>
        /// Pre-order walk: a checked node's GUID comes before those of its checked descendants; a
        /// checked child under an unchecked parent is still returned.
        /// </summary>
        private List<string> GetSelectedFeatures(FeatureTreeNode treeNode)
        {
            var result = new List<string>();

            if (treeNode.Checked)
            {
                result.Add(treeNode.Guid);
            }

            foreach (FeatureTreeNode item in treeNode.Nodes)
            {
                result.AddRange(GetSelectedFeatures(item));
            }

            return result;
        }

        /// <summary>
        /// Space opens the same menu that a click on the node's icon opens, so features can be set
        /// from the keyboard.
        /// </summary>
        private void OnPressKeyDownTreeView(object sender, KeyEventArgs e)
        {
            var selectedNode = m_treeView.SelectedNode as FeatureTreeNode;
            if (selectedNode == null)
                return;

            if (e.KeyCode == Keys.Space)
            {
                ShowMenu(selectedNode);
            }
        }

        /// <summary>
        /// The strip is attached to the node only while Show is called and is then detached, so a
        /// right-click on the node does not open it on its own. The point is shifted left by one
        /// image width and down by one image height; with 16×16 images and a node at (40, 20) the
        /// menu opens at (24, 36), under the icon.
        /// </summary>
        private void ShowMenu(FeatureTreeNode node)
        {
            bool isRootNode = (node.Level == 0);
            node.ContextMenuStrip = isRootNode ? m_rootMenu : m_childrenMenu;

            int width = m_featureImageList.ImageSize.Width;
            int height = m_featureImageList.ImageSize.Height;

            var point = new Point(node.Bounds.X - width, node.Bounds.Y + height);

            node.ContextMenuStrip.Show(m_treeView, point);
            node.ContextMenuStrip = null;
        }

        /// <summary>
        /// Enables only the selected feature: the children keep their states, and the node is
        /// PartiallyEnabled if any direct child is unchecked, Enabled otherwise. Ancestors are then
        /// recomputed from their children.
        /// </summary>
        private void OnClickEnableStandaloneFeature(object sender, EventArgs e)
        {
            var selectedNode = m_treeView.SelectedNode as FeatureTreeNode;
            if (selectedNode == null)
                return;

            var status = selectedNode.Nodes.Cast<TreeNode>().Any(n => !n.Checked) ? FeatureStatus.PartiallyEnabled : FeatureStatus.Enabled;
            selectedNode.SelectedImageIndex = selectedNode.ImageIndex = (int)status;
            selectedNode.Checked = true;

            if (selectedNode.Parent != null)
            {
                UpdateParentNodeStatus(selectedNode.Parent);
            }

            UpdateRequiredSpaceLabel(selectedNode);
        }

        /// <summary>
        /// Checks the node, and UpdateNodeStatuses then enables the whole subtree and recomputes
        /// the ancestors.
        /// </summary>
        private void OnClickEnableEntireFeature(object sender, EventArgs e)
        {
            var selectedNode = m_treeView.SelectedNode as FeatureTreeNode;
            if (selectedNode == null)
                return;

            selectedNode.Checked = true;
            UpdateNodeStatuses(selectedNode);
        }

        /// <summary>
        /// Unchecks the node, and UpdateNodeStatuses then disables the whole subtree and recomputes
        /// the ancestors.
        /// </summary>
        private void OnClickDisableFeature(object sender, EventArgs e)
        {
            var selectedNode = m_treeView.SelectedNode as FeatureTreeNode;
            if (selectedNode == null)
                return;

            selectedNode.Checked = false;
            UpdateNodeStatuses(selectedNode);
        }

        /// <summary>
        /// Opens the menu only for a left click on the icon, which lies between the indent plus one
        /// image width and the start of the node's text. With Indent 19, 16-pixel images and a
        /// level-1 node whose text starts at X 56, clicks at X 36 to 56 open the menu.
        /// </summary>
        private void OnMouseClickTreeView(object sender, TreeNodeMouseClickEventArgs e)
        {
            var node = e.Node as FeatureTreeNode;
            if (node == null)
                return;

            var clickedPoint = e.Location;

            int width = m_featureImageList.ImageSize.Width;
            int minimumX = width + (node.Level * m_treeView.Indent);

            bool showMenu = e.Button == MouseButtons.Left && (clickedPoint.X > minimumX) && !(clickedPoint.X > node.Bounds.X);
            if (showMenu)
            {
                ShowMenu(node);
            }
        }

        /// <summary>
        /// Each newly selected node updates the description and the space label, so both follow the
        /// keyboard and the mouse.
        /// </summary>
        private void OnAfterSelectTreeView(object sender, TreeViewEventArgs e)
        {
            var node = e.Node as FeatureTreeNode;
            if (node == null)
                return;

            m_lblFeatureDescription.Text = node.Description;
            UpdateRequiredSpaceLabel(node);
        }

        /// <summary>
        /// A leaf fills only the feature-size placeholder; a node with children also gets the
        /// subfeature total. An unchecked node shows zero for both.
        /// </summary>
        void UpdateRequiredSpaceLabel(FeatureTreeNode target)
        {
            var result = CalculateRequiredSpace(target);

            if (target.Nodes.Count == 0)
            {
                string featureRequiredSpaceText = m_featureRequiredSpaceText;
                m_lblRequiredSpace.Text = string.Format(featureRequiredSpaceText, ConvertFileSize(result.FeatureSizeInBytes));
            }
            else
            {
                string featureAndsubFeatureRequiredSpaceText = m_featureAndsubFeatureRequiredSpaceText;
                m_lblRequiredSpace.Text = string.Format(featureAndsubFeatureRequiredSpaceText, ConvertFileSize(result.FeatureSizeInBytes), ConvertFileSize(result.SubFeaturesSizeInBytes));
            }
        }

        /// <summary>
        /// Sets every descendant to the same state first, then the node itself, so the node ends
        /// Enabled when isChecked is true and Disabled when it is false.
        /// </summary>
        void UpdateCurrentAndChildNodeStatuses(TreeNode treeNode, bool isChecked)
        {
            foreach (TreeNode item in treeNode.Nodes)
            {
                item.Checked = isChecked;
                item.ImageIndex = isChecked ? (int)FeatureStatus.Enabled : (int)FeatureStatus.Disabled;
                item.SelectedImageIndex = item.ImageIndex;

                UpdateCurrentAndChildNodeStatuses(item, isChecked);
            }

            var status = FeatureStatus.Disabled;
            if (isChecked)
            {
                status = treeNode.Nodes.Cast<TreeNode>().Any(n => !n.Checked) ? FeatureStatus.PartiallyEnabled : FeatureStatus.Enabled;
            }
            treeNode.SelectedImageIndex = treeNode.ImageIndex = (int)status;
            treeNode.Checked = (status == FeatureStatus.Enabled || status == FeatureStatus.PartiallyEnabled);
        }

        /// <summary>
        /// Looks only at direct children: if all are Disabled the node keeps its current status, if
        /// all are Enabled it becomes Enabled, and any other mix, including a PartiallyEnabled
        /// child, gives PartiallyEnabled. With children Enabled, Disabled, Disabled the node
        /// becomes PartiallyEnabled and checked, so enabling a subfeature also checks an unchecked
        /// parent. The walk continues up to the root.
        /// </summary>
        void UpdateParentNodeStatus(TreeNode treeNode)
        {
            uint enabledCount = 0, disabledCount = 0;
            foreach (TreeNode node in treeNode.Nodes)
            {
                switch ((FeatureStatus)node.ImageIndex)
                {
                    case FeatureStatus.Disabled:
                        disabledCount++;
                        break;
                    case FeatureStatus.Enabled:
                        enabledCount++;
                        break;
                }
            }

            var status = FeatureStatus.PartiallyEnabled;
            if (disabledCount == treeNode.Nodes.Count)
            {
                status = (FeatureStatus)treeNode.SelectedImageIndex;
            }
            else if (enabledCount == treeNode.Nodes.Count)
            {
                status = FeatureStatus.Enabled;
            }

            treeNode.SelectedImageIndex = treeNode.ImageIndex = (int)status;
            treeNode.Checked = (status == FeatureStatus.Enabled || status == FeatureStatus.PartiallyEnabled);

            if (treeNode.Parent != null)
            {
                UpdateParentNodeStatus(treeNode.Parent);
            }
        }

        /// <summary>
        /// Order matters: the subtree is set first so that the ancestors are recomputed from final
        /// child states, and the label is computed last.
        /// </summary>
        void UpdateNodeStatuses(FeatureTreeNode node)
        {
            var isChecked = node.Checked;
            UpdateCurrentAndChildNodeStatuses(node, isChecked);

            if (node.Parent != null)
            {
                UpdateParentNodeStatus(node.Parent);
            }

            UpdateRequiredSpaceLabel(node);
        }

        /// <summary>
        /// FeatureSizeInBytes is what the node's own components need; SubFeaturesSizeInBytes is the
        /// total of its checked descendants.
        /// </summary>
        private class FileSizeInfo
        {
            public ulong FeatureSizeInBytes { get; private set; }
            public ulong SubFeaturesSizeInBytes { get; private set; }

            public FileSizeInfo(ulong featureSizeInBytes = 0, ulong subFeaturesSizeInBytes = 0)
            {
                FeatureSizeInBytes = featureSizeInBytes;
                SubFeaturesSizeInBytes = subFeaturesSizeInBytes;
            }
        }
        /// <summary>
        /// A fresh set for each calculation ensures a component is charged only once within one
        /// subtree.
        /// </summary>
        private FileSizeInfo CalculateRequiredSpace(FeatureTreeNode node)
        {
            var requiredChildItems = new HashSet<string>();
            return CalculateRequiredSpace(node, requiredChildItems);
        }

        /// <summary>
        /// Unchecked nodes and everything under them count as zero. Children are processed before
        /// the node's own components, so a shared component is charged to the child: if a child
        /// holds A (1000 bytes) and the parent holds A and B (500 bytes), the parent reports 500
        /// for itself and 1000 for its subfeatures. Components already installed are never counted.
        /// </summary>
        private FileSizeInfo CalculateRequiredSpace(FeatureTreeNode node, HashSet<string> requiredChildItems)
        {
            if (node == null || node.Checked == false)
            {
                return new FileSizeInfo(0, 0);
            }

            ulong featureSizeInBytes = 0, subFeaturesSizeInBytes = 0;

            foreach (FeatureTreeNode childNode in node.Nodes)
            {
                var childResult = CalculateRequiredSpace(childNode, requiredChildItems);
                // A child's full total, its own size plus its subfeatures, goes into this node's
                // subfeature size.
                subFeaturesSizeInBytes += childResult.FeatureSizeInBytes + childResult.SubFeaturesSizeInBytes;
            }

            var requiredComponentItems = node.ComponentItems
                .Where(x => !m_installedComponentGUIDs.Contains(x.Guid) && !requiredChildItems.Contains(x.Guid));

            foreach (var childItem in requiredComponentItems)
            {
                requiredChildItems.Add(childItem.Guid);
                featureSizeInBytes += childItem.FileSizeInBytes;
            }

            return new FileSizeInfo(featureSizeInBytes, subFeaturesSizeInBytes);
        }

        /// <summary>
        /// Anything under 1024 bytes shows as 0 KB. Otherwise it divides by 1024 while the rounded
        /// value is still at least 1024, counting the divisions. For 5,000,000 bytes: 4882.8 after
        /// one division and 4.77 after two, so the result is "5" with units[1] (MB). After three
        /// divisions it stops and stays in GB even if the value is still large.
        /// </summary>
        private string ConvertFileSize(ulong value)
        {
            if (value < 1024)
            {
                return "0" + m_fileSizeUnits[0];
            }

            var resultIndex = 0;
            var result = (decimal)value;
            while (resultIndex < m_fileSizeUnits.Count)
            {
                if (Math.Round(result, 0) >= 1024)
                {
                    result = result / 1024;
                    resultIndex++;
                    continue;
                }

                break;
            }

            // The division count is one ahead of the unit index, because units[0] is already
            // kilobytes.
            return result.ToString("0") + m_fileSizeUnits[resultIndex - 1];
        }

        /// <summary>
        /// The top feature is the first FeatureItem directly under Root; any failure while building
        /// the tree is rethrown as an ApplicationException that wraps the original error.
        /// </summary>
        private FeatureTreeNode GetFeatureTreeNode(XDocument msiResourceXML)
        {
            // Query top feature item.
            try
            {
                var featureElement = msiResourceXML.XPathSelectElement("/Root/FeatureItem");
                return GetFeatureTreeNode(featureElement);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to get feature item", ex);
            }
        }

        /// <summary>
        /// Builds a node and its subtree from the Feature, Title and Description attributes; a
        /// missing attribute, or a component size that is not a valid unsigned number, throws, and
        /// the caller wraps that. Child features come from Children/FeatureItem and components from
        /// ComponentItems/ComponentItem, in document order.
        /// </summary>
        private FeatureTreeNode GetFeatureTreeNode(XElement feature)
        {
            string guid = feature.Attribute("Feature").Value;
            string title = feature.Attribute("Title").Value;
            string description = feature.Attribute("Description").Value;

            var node = new FeatureTreeNode(guid, title, description);

            foreach (var child in feature.XPathSelectElements("Children/FeatureItem"))
            {
                var treeNode = GetFeatureTreeNode(child);
                node.Nodes.Add(treeNode);
            }

            foreach (var child in feature.XPathSelectElements("ComponentItems/ComponentItem"))
            {
                string name = child.Attribute("Name").Value;
                string componentGuid = child.Attribute("Guid").Value;
                ulong fileSizeInBytes = Convert.ToUInt64(child.Attribute("FileSizeInBytes").Value);
                var item = new ComponentItem(name, componentGuid, fileSizeInBytes);
                node.ComponentItems.Add(item);
            }

            return node;
        }

        /// <summary>
        /// Disposes the container that owns both image lists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the header, the tree on the left and the group box on the right, which holds
        /// the description and space labels. Both image lists load their images from resources and
        /// are keyed in FeatureStatus and menu-item order, and the tree's key, click and selection
        /// events are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeatureSelectionTree));
            this.m_lblHeader = new System.Windows.Forms.Label();
            this.m_treeView = new SingleClickTreeView();
            this.m_GroupBox = new System.Windows.Forms.GroupBox();
            this.m_lblRequiredSpace = new System.Windows.Forms.Label();
            this.m_lblFeatureDescription = new System.Windows.Forms.Label();
            this.m_featureImageList = new System.Windows.Forms.ImageList(this.components);
            this.m_menuImageList = new System.Windows.Forms.ImageList(this.components);
            this.m_GroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_lblHeader
            // 
            this.m_lblHeader.Location = new System.Drawing.Point(13, 13);
            this.m_lblHeader.Name = "m_lblHeader";
            this.m_lblHeader.Size = new System.Drawing.Size(458, 21);
            this.m_lblHeader.TabIndex = 5;
            this.m_lblHeader.Text = "CustomizeDlgText";
            // 
            // m_treeView
            // 
            this.m_treeView.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left);
            this.m_treeView.Location = new System.Drawing.Point(13, 37);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.ShowNodeToolTips = true;
            this.m_treeView.Size = new System.Drawing.Size(234, 127);
            this.m_treeView.TabIndex = 4;
            this.m_treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnPressKeyDownTreeView);
            this.m_treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.OnMouseClickTreeView);
            this.m_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelectTreeView);
            this.m_treeView.HideSelection = true;
            this.m_treeView.ShowLines = true;
            this.m_treeView.ImageList = this.m_featureImageList;
            this.m_treeView.ImageIndex = 1;
            this.m_treeView.SelectedImageIndex = 1;
            // 
            // m_GroupBox
            // 
            this.m_GroupBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_GroupBox.Controls.Add(this.m_lblRequiredSpace);
            this.m_GroupBox.Controls.Add(this.m_lblFeatureDescription);
            this.m_GroupBox.Location = new System.Drawing.Point(258, 30);
            this.m_GroupBox.Name = "m_GroupBox";
            this.m_GroupBox.Size = new System.Drawing.Size(201, 135);
            this.m_GroupBox.TabIndex = 3;
            this.m_GroupBox.TabStop = false;
            // 
            // m_lblRequiredSpace
            // 
            this.m_lblRequiredSpace.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_lblRequiredSpace.Location = new System.Drawing.Point(6, 77);
            this.m_lblRequiredSpace.Name = "m_lblRequiredSpace";
            this.m_lblRequiredSpace.Size = new System.Drawing.Size(189, 55);
            this.m_lblRequiredSpace.TabIndex = 1;
            this.m_lblRequiredSpace.Text = "This feature requires 0KB more on your hard drive. The subfeatures require 0KB more on your hard drive.";
            // 
            // m_lblFeatureDescription
            // 
            this.m_lblFeatureDescription.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_lblFeatureDescription.Location = new System.Drawing.Point(6, 16);
            this.m_lblFeatureDescription.Name = "m_lblFeatureDescription";
            this.m_lblFeatureDescription.Size = new System.Drawing.Size(189, 47);
            this.m_lblFeatureDescription.TabIndex = 0;
            this.m_lblFeatureDescription.Text = "CustomizeDlgDescription";
            // 
            // m_featureImageList
            // 
            this.m_featureImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_featureImageList.ImageStream")));
            this.m_featureImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_featureImageList.Images.SetKeyName(0, "feature_disabled.PNG");
            this.m_featureImageList.Images.SetKeyName(1, "feature_all_enabled.PNG");
            this.m_featureImageList.Images.SetKeyName(2, "feature_partial_enabled.PNG");
            // 
            // m_menuImageList
            // 
            this.m_menuImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_menuImageList.ImageStream")));
            this.m_menuImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_menuImageList.Images.SetKeyName(0, "menu_standalone_feature_enabled.PNG");
            this.m_menuImageList.Images.SetKeyName(1, "menu_entire_features_enabled.PNG");
            this.m_menuImageList.Images.SetKeyName(2, "menu_feature_disabled.PNG");
            // 
            // FeatureSelectionTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_lblHeader);
            this.Controls.Add(this.m_treeView);
            this.Controls.Add(this.m_GroupBox);
            this.Name = "FeatureSelection";
            this.Size = new System.Drawing.Size(469, 175);
            this.m_GroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Text holds the feature title; Guid is the identifier used in the installed and selected
        /// sets.
        /// </summary>
        private class FeatureTreeNode : TreeNode
        {
            public string Guid { get; set; }
            public string Description { get; set; }
            public List<ComponentItem> ComponentItems { get; set; }

            public FeatureTreeNode(string guid, string name, string description)
                : base(name)
            {
                Guid = guid;
                Description = description;
                ComponentItems = new List<ComponentItem>();
            }
        }

        /// <summary>
        /// One installable component; FileSizeInBytes is what it adds to its feature's required
        /// space when not already installed.
        /// </summary>
        private class ComponentItem
        {
            public string Name { get; set; }
            public string Guid { get; set; }
            public ulong FileSizeInBytes { get; set; }

            public ComponentItem(string name, string guid, ulong fileSizeInBytes)
            {
                Name = name;
                Guid = guid;
                FileSizeInBytes = fileSizeInBytes;
            }
        }

        /// <summary>
        /// Revert WndProce to enable single-click checkbox on tree view.
        /// </summary>
        private class SingleClickTreeView : TreeView
        {
            /// <summary>
            /// 0x0203 is the Win32 left-button double-click message; it is answered without passing
            /// it on, so a double-click does not reach the base TreeView.
            /// </summary>
            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x0203) { m.Result = IntPtr.Zero; }
                else
                {
                    base.WndProc(ref m);
                }
            }
        }
    }
}
