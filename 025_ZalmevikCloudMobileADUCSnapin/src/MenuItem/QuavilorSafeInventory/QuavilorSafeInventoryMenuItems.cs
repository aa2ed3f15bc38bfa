/*
 * Two context menu items act on the devices selected in the snap-in: one resets data usage and one
 * resets the call count. Each keeps the selection handed to its constructor. When invoked, each
 * builds a ProxyCommandRunner filled with its own resource strings and calls Run with an
 * IiOSInternalProxy channel type and a lambda that makes one proxy call per device, keyed by
 * DeviceUDID. The two classes differ only in their strings and the proxy method they call.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.iOS.Interfaces;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem.QuavilorSafeInventory
{
    // Context menu item reset data usage
    internal class ResetDataUsage : ContextMenuItem
    {
        /// <summary>
        /// Holds the selection reference as passed in, without enumerating it, so a deferred
        /// sequence is evaluated later, whenever the runner reads it.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        public ResetDataUsage(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_SAFE_RESET_DATA_USAGE;

        public override string Desc => Resources.MENUDESC_SAFE_RESET_DATA_USAGE;

        public override void Invoke()
        {
            // A new runner is built on every invocation, so no message settings carry over between
            // clicks. The lambda returns the proxy's ResetDataUsage result for each device to Run.
            new ProxyCommandRunner
            {
                // Each prompt and result has a single-device and a multi-device variant;
                // FailMessage and ErrorMessage both point to the same one-device resource here.
                DialogTitle = Resources.TITLE_SAFE_RESET_DATA_USAGE,
                ConfirmMessage = Resources.ASK_RESET_DATA_USAGE_ONE,
                ConfirmManyMessage = Resources.ASK_RESET_DATA_USAGE_MULTIPLE,
                SuccessMessage = Resources.INFO_SAFE_RESET_DATA_USAGE_ONE,
                SuccessManyMessage = Resources.INFO_SAFE_RESET_DATA_USAGE_ALL,
                FailMessage = Resources.ERROR_SAFE_RESET_DATA_USAGE_ONE,
                FailManyMessage = Resources.ERROR_SAFE_RESET_DATA_USAGE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SAFE_RESET_DATA_USAGE_WITH_REASON,
                ErrorMessage = Resources.ERROR_SAFE_RESET_DATA_USAGE_ONE,
                ErrorMessageMultiple = Resources.ERROR_SAFE_RESET_DATA_USAGE,
            }
            .Run<IiOSInternalProxy>(m_selectedItems, (channel, computer) => { return channel.ResetDataUsage(computer.DeviceUDID); });
        }
    }

    // Context menu item reset calls count
    internal class ResetCallsCount : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public ResetCallsCount(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_SAFE_RESET_CALLS_COUNT;

        public override string Desc => Resources.MENUDESC_SAFE_RESET_CALLS_COUNT;

        public override void Invoke()
        {
            // Same pattern as ResetDataUsage; the per-device call is ResetCallsCount on the
            // device's DeviceUDID, and its result is what the lambda hands back to Run.
            new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_SAFE_RESET_CALLS_COUNT,
                ConfirmMessage = Resources.ASK_RESET_CALL_COUNTS_ONE,
                ConfirmManyMessage = Resources.ASK_RESET_CALL_COUNT_MULTIPLE,
                SuccessMessage = Resources.INFO_SAFE_RESET_CALLS_COUNT_ONE,
                SuccessManyMessage = Resources.INFO_SAFE_RESET_CALLS_COUNT_ALL,
                FailMessage = Resources.ERROR_SAFE_RESET_CALLS_COUNT_ONE,
                FailManyMessage = Resources.ERROR_SAFE_RESET_CALLS_COUNT_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SAFE_RESET_CALLS_COUNT_WITH_REASON,
                ErrorMessage = Resources.ERROR_SAFE_RESET_CALLS_COUNT_ONE,
                ErrorMessageMultiple = Resources.ERROR_SAFE_RESET_CALLS_COUNT,
            }
            .Run<IiOSInternalProxy>(m_selectedItems, (channel, computer) => { return channel.ResetCallsCount(computer.DeviceUDID); });
        }
    }
}
