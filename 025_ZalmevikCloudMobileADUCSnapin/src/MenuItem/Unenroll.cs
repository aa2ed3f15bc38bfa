/*
 * Adds a context menu entry that removes the profile from the selected devices through the
 * internal proxy. The instance Invoke passes the computers captured at construction to the static
 * Invoke. That method configures a ProxyCommandRunner with separate one-device and many-device
 * confirmation texts plus result texts, then runs a delegate calling RemoveProfileFromDevice with
 * each computer's DeviceUDID.
 */
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    class Unenroll : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public Unenroll(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_UNENROLL;

        public override string Desc => Resources.MENUDESC_UNENROLL;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        /// <summary>
        /// Static, so the unenroll can be started from a plain list of computers without a menu
        /// item instance.
        /// </summary>
        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner()
            {
                DialogTitle = Resources.TITLE_UNENROLL,
                ConfirmMessage = Resources.ASK_UNENROLL_ONE,
                ConfirmManyMessage = Resources.ASK_UNENROLL_MULTIPLE,
                SuccessMessage = Resources.INFO_UNENROLL_ONE,
                SuccessManyMessage = Resources.INFO_UNENROLL_ALL,
                FailMessage = Resources.ERROR_UNENROLL_ONE,
                FailManyMessage = Resources.ERROR_UNENROLL_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_UNENROLL_WITH_REASON,
                ErrorMessage = Resources.ERROR_UNENROLL_ONE,
                ErrorMessageMultiple = Resources.ERROR_UNENROLL
            }.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.RemoveProfileFromDevice(computer.DeviceUDID));
        }
    }
}
