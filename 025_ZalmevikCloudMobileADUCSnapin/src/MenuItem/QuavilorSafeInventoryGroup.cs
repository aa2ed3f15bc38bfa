/*
 * Groups the two inventory reset items under one parent menu entry. The constructor passes the
 * same selection to both children, and the parent's own Invoke does nothing, so any action comes
 * from a child item.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem.QuavilorSafeInventory;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    // Context Menu items for Quavilor inventory
    internal class QuavilorSafeInventoryGroup : ContextMenuItem
    {
        // Items
        public QuavilorSafeInventoryGroup(IEnumerable<Computer> selectedItems)
        {
            // The calls-count reset is added before the data-usage reset, and both children share
            // one selection reference.
            SubItems.Add(new ResetCallsCount(selectedItems));
            SubItems.Add(new ResetDataUsage(selectedItems));
        }

        // Name
        public override string Name => Resources.MENUITEM_SAFE_INVENTORY_GROUP;

        // Description
        public override string Desc => Resources.MENUDESC_SAFE_INVENTORY_GROUP;

        // Action
        public override void Invoke()
        {
        }
    }
}
