/*
 * Locks the container on each selected device by calling the iOS proxy through ProxyCommandRunner.
 * The runner is given titles and success, fail and error texts for one or many devices, but no
 * confirmation messages.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class QuavilorKnoxLockContainer : ContextMenuItem
    {
        /// <summary>
        /// The devices captured from the selection when the menu item is built.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        #region constructor/destructor

        public QuavilorKnoxLockContainer(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Resources.MENUITEM_KNOX_CONTAINER_LOCK; }
        }
        public override string Desc
        {
            get { return Resources.MENUDESC_KNOX_CONTAINER_LOCK; }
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
            // No ConfirmMessage or ConfirmManyMessage is set here, unlike the create and remove
            // items.
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_KNOX_CONTAINER_LOCK,
                SuccessMessage = Resources.INFO_KNOX_CONTAINER_LOCK_ONE,
                SuccessManyMessage = Resources.INFO_KNOX_CONTAINER_LOCK_ALL,
                FailMessage = Resources.ERROR_KNOX_CONTAINER_LOCK_ONE,
                FailManyMessage = Resources.ERROR_KNOX_CONTAINER_LOCK_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_KNOX_CONTAINER_LOCK_WITH_REASON,
                ErrorMessage = Resources.ERROR_KNOX_CONTAINER_LOCK_ONE,
                ErrorMessageMultiple = Resources.ERROR_KNOX_CONTAINER_LOCK,
            };
            // The proxy's result for each device is returned to the runner unchanged; DeviceUDID
            // identifies the device to the service.
            runner.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.LockKnoxContainer(computer.DeviceUDID));
        }

        #endregion
    }
}
