/*
 * Adds a context menu entry that asks the selected devices to reauthenticate their Knox container
 * through the internal proxy. The instance Invoke hands the computers captured at construction to
 * the static Invoke. That method configures a ProxyCommandRunner with confirmation, success,
 * failure and error texts, then runs a delegate that calls KnoxReauthenticateContainer with each
 * computer's DeviceUDID.
 */
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using System.Collections.Generic;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    class QuavilorKnoxReAuthentication : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public QuavilorKnoxReAuthentication(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_KNOX_REAUTHENTICATION;

        public override string Desc => Resources.MENUDESC_KNOX_REAUTHENTICATION;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner()
            {
                // Both confirmation properties are set to the same resource text, so there is no
                // separate wording for one device versus many.
                DialogTitle = Resources.TITLE_KNOX_REAUTHENTICATION,
                ConfirmMessage = Resources.ASK_KNOX_REAUTHENTICATION,
                ConfirmManyMessage = Resources.ASK_KNOX_REAUTHENTICATION,
                SuccessMessage = Resources.INFO_KNOX_REAUTHENTICATION_ONE,
                SuccessManyMessage = Resources.INFO_KNOX_REAUTHENTICATION_ALL,
                FailMessage = Resources.ERROR_KNOX_REAUTHENTICATION_ONE,
                FailManyMessage = Resources.ERROR_KNOX_REAUTHENTICATION_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_KNOX_REAUTHENTICATION_WITH_REASON,
                ErrorMessage = Resources.ERROR_KNOX_REAUTHENTICATION_ONE,
                ErrorMessageMultiple = Resources.ERROR_KNOX_REAUTHENTICATION
            }.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.KnoxReauthenticateContainer(computer.DeviceUDID));

        }
    }
}
