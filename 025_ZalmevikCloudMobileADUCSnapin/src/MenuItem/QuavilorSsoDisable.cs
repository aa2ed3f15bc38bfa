/*
 * Menu item that turns SSO off on the selected devices by calling SetSSOSetting with false through
 * an IiOSInternalProxy channel. The instance Invoke forwards its stored selection to a static
 * Invoke, so other code can run the same action on any set of computers without building a menu
 * item.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    // Context Menu item disable SSO on device
    internal class QuavilorSsoDisable : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public QuavilorSsoDisable(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_SSO_DISABLE;

        public override string Desc => Resources.MENUDESC_SSO_DISABLE;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        /// <summary>
        /// Builds a fresh runner with the disable texts, including both confirm prompts, and for
        /// each device returns SetSSOSetting(DeviceUDID, false) to Run.
        /// </summary>
        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_SSO_DISABLE,
                ConfirmMessage = Resources.ASK_DISABLE_SSO_ONE,
                ConfirmManyMessage = Resources.ASK_DISABLE_SSO_MULTIPLE,
                SuccessMessage = Resources.INFO_SSO_DISABLE_ONE,
                SuccessManyMessage = Resources.INFO_SSO_DISABLE_ALL,
                FailMessage = Resources.ERROR_SSO_DISABLE_ONE,
                FailManyMessage = Resources.ERROR_SSO_DISABLE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SSO_DISABLE_WITH_REASON,
                ErrorMessage = Resources.ERROR_SSO_DISABLE_ONE,
                ErrorMessageMultiple = Resources.ERROR_SSO_DISABLE,
            }
            .Run<IiOSInternalProxy>(computers, (channel, computer) => { return channel.SetSSOSetting(computer.DeviceUDID, false); });
        }
    }
}
