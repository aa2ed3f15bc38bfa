/*
 * Groups the SSO enable and disable entries under one menu node, giving both the same selection.
 */
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
       class SsoMgmtGroup : ContextMenuItem
       {
        public SsoMgmtGroup(IEnumerable<Computer> selectedItems)
        {
            SubItems.Add(new QuavilorSsoEnable(selectedItems));
            SubItems.Add(new QuavilorSsoDisable(selectedItems));
        }

        public override string Name => Resources.MENUITEM_ZALMEVIK_SSO_GROUP;

        public override string Desc => Resources.MENUDESC_ZALMEVIK_SSO_GROUP;

        /// <summary>
        /// Empty because the group does nothing itself; the actions sit in its two sub-items.
        /// </summary>
        public override void Invoke()
        {
        }
    }
}
