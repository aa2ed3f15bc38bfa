using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

using Zalmevik.Garratia.Windows.MMCLib;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.GroupPolicy.MMC.Branding;

namespace Zalmevik.DirectControl.GroupPolicy.MMC
{
    /// <summary>
    /// Group policy node of the tree and top level node of snapin.
    /// </summary>
    internal class GPNode : CategoryNode
    {
        public enum ColumnID
        {
            Policy,
            Setting
        }

        /// <summary>
        /// These IDs are local to this node; Properties is 0, matching the base class value so both
        /// route to the same handler.
        /// </summary>
        private enum MenuItemID
        {
            Properties,
            AddRemoveTemplates
        }

        private PropertyPages m_propertyPages;

        /// <summary>
        /// Constructor, create a group policy node.
        /// </summary>
        /// <param name="snapin">MMC snapin instance.</param>
        /// <param name="gpe">Group policy to operate in.</param>
        /// <param name="section">section in gpe to operate in</param>
        public GPNode(GroupPolicyMmcSnapin snapin, 
            GpeInformation gpe,
            Zalmevik.DirectControl.Interface.GROUP_POLICY_OBJECT_SECTION_FLAGS section,
            Category category)
            :
            base(snapin, gpe, section, category)
        {
            // The property page set belongs to the root node and is created once per snap-in root.
            m_propertyPages = new PropertyPages(Snapin);
            // The root shows the product name instead of the category title set by the base
            // constructor.
            DisplayName = Resources.RootNodeName;
        }

        /// <summary>
        /// Closed icon
        /// </summary>
        public override int ClosedImageIndex
        {
            get
            {
                return SmallImageIndex;
            }
            set
            {
                SmallImageIndex = value;
            }
        }

        /// <summary>
        /// Open icon.
        /// </summary>
        public override int OpenImageIndex
        {
            get
            {
                // The root uses the same icon open or closed.
                return SmallImageIndex;
            }
            set
            {
                SmallImageIndex = value;
            }
        }

        /// <summary>
        /// Small icon.
        /// </summary>
        public override int SmallImageIndex
        {
            get
            {
                return (int)(GroupPolicyMmcSnapin.ImageIndex.Setting);
            }
            set
            {
                ;
            }
        }

        /// <summary>
        /// Large icon
        /// </summary>
        public override int LargeImageIndex
        {
            get
            {
                return (int)(GroupPolicyMmcSnapin.ImageIndex.SettingLargeIcon);
            }
            set
            {
                ;
            }
        }

        public PropertyPages PropertyPages
        {
            get
            {
                return m_propertyPages;
            }
        }

        private void AddRemoveTemplates()
        {
            Loader loader = ((GroupPolicyMmcSnapin)Snapin).Loader;
            AddRemoveTemplateDialog dlg = new AddRemoveTemplateDialog(loader.TemplatePath, loader.PolicyPath);
            // Policies are reloaded only when the dialog is confirmed; cancelling keeps the
            // current templates.
            if (dlg.ShowDialog(Snapin) == DialogResult.OK)
            {
                ((GroupPolicyMmcSnapin)Snapin).ReloadPolicies();
            }
        }

        private string GetGpoPath()
        {
            // Index 0 is passed to the GPE for the directory path.
            return m_gpe.GetDSPath(0);
        }

        /// <summary>
        /// Return list of context menu items for scope pane.
        /// </summary>
        /// <param name="insertionAllowed">indication of what can be inserted in this menu.</param>
        /// <returns>IList object</returns>
        protected override IList GetScopeMenus(UInt32 insertionAllowed)
        {
            GroupPolicyMmcSnapin snapin = (GroupPolicyMmcSnapin)Snapin;
            List<CONTEXTMENUITEM> menuItems = new List<CONTEXTMENUITEM>();

            // The add/remove command appears only when the console allows items at the top of the
            // menu.
            if (IsInsertionAllowed((uint)InsertionFlags.CCM_INSERTIONALLOWED_TOP, insertionAllowed))
            {
                CONTEXTMENUITEM menuItem = new CONTEXTMENUITEM();

                menuItem.strName = Strings.Get("MenuAddRemoveTemplates");
                menuItem.strStatusBarText = Strings.Get("StatusAddRemoveTemplates");
                menuItem.lCommandID = (int)MenuItemID.AddRemoveTemplates;
                menuItem.fFlags = 0;
                menuItem.lInsertionPointID = (uint)InsertionFlags.CCM_INSERTIONPOINTID_PRIMARY_TOP;

                menuItems.Add(menuItem);
            }

            return menuItems;
        }

        /// <summary>
        /// Receives messages from scope and result pane.
        /// </summary>
        /// <param name="nCommandId">Command id</param>
        public override void Command(int nCommandId)
        {
            switch (nCommandId)
            {
                case (int)MenuItemID.Properties:
                    PropertyHandler();
                    break;
                case (int)MenuItemID.AddRemoveTemplates:
                    AddRemoveTemplates();
                    break;
            }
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
            // Properties is offered only for a single selected policy item, mirroring the base
            // class menu.
            if (IsInsertionAllowed((uint)InsertionFlags.CCM_INSERTIONALLOWED_TOP, insertionAllowed) &&
                selectedItems.Count == 1 &&
                selectedItems[0] as PolicyItem != null)
            {
                // "Properties"
                CONTEXTMENUITEM menuItem = new CONTEXTMENUITEM();
                menuItem.strName = Strings.Get("MenuProperties");
                menuItem.strStatusBarText = Strings.Get("StatusProperties");
                menuItem.lCommandID = (int)MenuItemID.Properties;
                menuItem.lInsertionPointID = (uint)InsertionFlags.CCM_INSERTIONPOINTID_PRIMARY_TOP;

                menuItems.Add(menuItem);
            }

            return menuItems;
        }
    }
}
