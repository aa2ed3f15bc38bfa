/*
 * Removes the container from each selected device by calling the iOS proxy through
 * ProxyCommandRunner. The runner is configured with confirmation prompts and with outcome texts
 * for one device or many.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class QuavilorKnoxRemoveContainer : ContextMenuItem
    {
        /// <summary>
        /// The devices captured from the selection when the menu item is built.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        #region constructor/destructor

        public QuavilorKnoxRemoveContainer(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Resources.MENUITEM_KNOX_CONTAINER_REMOVE; }
        }
        public override string Desc
        {
            get { return Resources.MENUDESC_KNOX_CONTAINER_REMOVE; }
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
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_KNOX_CONTAINER_REMOVE,
                ConfirmMessage = Resources.ASK_KNOX_CONTAINER_REMOVE,
                ConfirmManyMessage = Resources.ASK_KNOX_CONTAINER_REMOVE,
                SuccessMessage = Resources.INFO_KNOX_CONTAINER_REMOVE_ONE,
                SuccessManyMessage = Resources.INFO_KNOX_CONTAINER_REMOVE_ALL,
                FailMessage = Resources.ERROR_KNOX_CONTAINER_REMOVE_ONE,
                FailManyMessage = Resources.ERROR_KNOX_CONTAINER_REMOVE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_KNOX_CONTAINER_REMOVE_WITH_REASON,
                ErrorMessage = Resources.ERROR_KNOX_CONTAINER_REMOVE_ONE,
                ErrorMessageMultiple = Resources.ERROR_KNOX_CONTAINER_REMOVE,
            };
            // Each device is addressed by its DeviceUDID, and the proxy's result is returned to
            // the runner as is.
            runner.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.RemoveKnoxContainer(computer.DeviceUDID));
        }
        #endregion
    }
}
