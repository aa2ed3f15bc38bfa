/*
 * Unlocks the container on each selected device by calling the iOS proxy through
 * ProxyCommandRunner. The runner is set up the same way as for locking: titles and outcome texts
 * for one or many devices, with no confirmation messages.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class QuavilorKnoxUnlockContainer : ContextMenuItem
    {
        /// <summary>
        /// The devices captured from the selection when the menu item is built.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        #region constructor/destructor

        public QuavilorKnoxUnlockContainer(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Resources.MENUITEM_KNOX_CONTAINER_UNLOCK; }
        }
        public override string Desc
        {
            get { return Resources.MENUDESC_KNOX_CONTAINER_UNLOCK; }
        }

        #endregion

        #region Methods

        public override void Invoke()
        {
            // Delegates to the static overload so the same command can run on any device list.
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            // No confirmation messages are set, so the runner is given no prompt text for this
            // command.
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_KNOX_CONTAINER_UNLOCK,
                SuccessMessage = Resources.INFO_KNOX_CONTAINER_UNLOCK_ONE,
                SuccessManyMessage = Resources.INFO_KNOX_CONTAINER_UNLOCK_ALL,
                FailMessage = Resources.ERROR_KNOX_CONTAINER_UNLOCK_ONE,
                FailManyMessage = Resources.ERROR_KNOX_CONTAINER_UNLOCK_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_KNOX_CONTAINER_UNLOCK_WITH_REASON,
                ErrorMessage = Resources.ERROR_KNOX_CONTAINER_UNLOCK_ONE,
                ErrorMessageMultiple = Resources.ERROR_KNOX_CONTAINER_UNLOCK,
            };
            // The proxy's result for each device, addressed by DeviceUDID, is returned to the
            // runner unchanged.
            runner.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.UnlockKnoxContainer(computer.DeviceUDID));
        }
        #endregion
    }
}
