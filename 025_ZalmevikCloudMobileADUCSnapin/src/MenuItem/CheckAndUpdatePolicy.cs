/*
 * Adds a context menu entry that asks the selected devices to check for and apply policy updates
 * through the internal proxy. The instance Invoke forwards the computers captured at construction
 * to the static Invoke. That method configures a ProxyCommandRunner with the dialog title and the
 * success, failure and error texts, then passes it the computers and a delegate.
 */
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    class CheckAndUpdatePolicy : ContextMenuItem
    {
        /// <summary>
        /// Stored as given and not copied, so the sequence is read when Invoke runs.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        public CheckAndUpdatePolicy(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_UPDATE_POLICY;

        public override string Desc => Resources.MENUDESC_UPDATE_POLICY;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        /// <summary>
        /// Static, so a caller holding computers can run the update without building the menu item;
        /// the delegate reads only each computer's DeviceUDID.
        /// </summary>
        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner()
            {
                DialogTitle = Resources.TITLE_UPDATE_POLICY,
                SuccessMessage = Resources.INFO_UPDATE_POLICY_ONE,
                SuccessManyMessage = Resources.INFO_UPDATE_POLICY_ALL,
                FailMessage = Resources.ERROR_UPDATE_POLICY_ONE,
                FailManyMessage = Resources.ERROR_UPDATE_POLICY_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_UPDATE_POLICY_WITH_REASON,
                ErrorMessage = Resources.ERROR_UPDATE_POLICY_ONE,
                ErrorMessageMultiple = Resources.ERROR_UPDATE_POLICY
            }.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.CheckAndUpdatePolicy(computer.DeviceUDID));
        }
    }
}
