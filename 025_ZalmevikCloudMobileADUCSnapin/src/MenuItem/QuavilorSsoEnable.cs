/*
 * Menu item that turns SSO on for the selected devices, mirroring the disable item but passing
 * true to SetSSOSetting. Its static Invoke can be called directly with any computers, while the
 * instance Invoke passes the stored selection.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    // Context Menu item enable SSO on device
    internal class QuavilorSsoEnable : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public QuavilorSsoEnable(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_SSO_ENABLE;

        public override string Desc => Resources.MENUDESC_SSO_ENABLE;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            // Unlike the disable item, no ConfirmMessage or ConfirmManyMessage is set here, so the
            // runner receives only title, success, fail and error texts.
            new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_SSO_ENABLE,
                SuccessMessage = Resources.INFO_SSO_ENABLE_ONE,
                SuccessManyMessage = Resources.INFO_SSO_ENABLE_ALL,
                FailMessage = Resources.ERROR_SSO_ENABLE_ONE,
                FailManyMessage = Resources.ERROR_SSO_ENABLE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SSO_ENABLE_WITH_REASON,
                ErrorMessage = Resources.ERROR_SSO_ENABLE_ONE,
                ErrorMessageMultiple = Resources.ERROR_SSO_ENABLE,
            }
            .Run<IiOSInternalProxy>(computers, (channel, computer) => { return channel.SetSSOSetting(computer.DeviceUDID, true); });
        }
    }
}
