/*
 * Asks the iOS proxy to create a container on each selected device through ProxyCommandRunner,
 * after a confirmation prompt. Unlike the lock and unlock items, the per-device delegate checks
 * the service's result code itself. A non-success result becomes an exception, while a success is
 * replaced by a fresh result.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class QuavilorKnoxCreateContainer : ContextMenuItem
    {
        /// <summary>
        /// The devices captured from the selection when the menu item is built.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        #region constructor/destructor

        public QuavilorKnoxCreateContainer(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Resources.MENUITEM_KNOX_CONTAINER_CREATE; }
        }
        public override string Desc
        {
            get { return Resources.MENUDESC_KNOX_CONTAINER_CREATE; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to the static overload so the same command can run on any device list.
        /// </summary>
        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner
            {
                // Both confirm messages use the same resource, so one device and many devices get
                // the same prompt text.
                DialogTitle = Resources.TITLE_KNOX_CONTAINER_CREATE,
                ConfirmMessage = Resources.ASK_KNOX_CONTAINER_CREATE,
                ConfirmManyMessage = Resources.ASK_KNOX_CONTAINER_CREATE,
                SuccessMessage = Resources.INFO_KNOX_CONTAINER_CREATE_ONE,
                SuccessManyMessage = Resources.INFO_KNOX_CONTAINER_CREATE_ALL,
                FailMessage = Resources.ERROR_KNOX_CONTAINER_CREATE_ONE,
                FailManyMessage = Resources.ERROR_KNOX_CONTAINER_CREATE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_KNOX_CONTAINER_CREATE_WITH_REASON,
                ErrorMessage = Resources.ERROR_KNOX_CONTAINER_CREATE_ONE,
                ErrorMessageMultiple = Resources.ERROR_KNOX_CONTAINER_CREATE,
            }.Run<IiOSInternalProxy>(computers, (channel, computer) =>
            {
                var result = channel.CreateKnoxContainer(computer.DeviceUDID);
                // A non-success code is raised as AuthorizedActionException carrying the service's
                // message, rather than returned to the runner.
                if (result.Code != AuthorizedActionResult.ResultCode.Success)
                {
                    throw new AuthorizedActionException(result.Message);
                }
                // On success, a new result carrying only the Success code is returned; any message
                // from the service result is not passed on.
                return new AuthorizedActionResult { Code = AuthorizedActionResult.ResultCode.Success };
            });
        }

        #endregion
    }
}
