/*
 * Menu item that removes the profile from each selected device through
 * IiOSInternalProxy.RemoveProfileFromDevice, keyed by DeviceUDID. Like the other device actions,
 * the instance Invoke hands its stored selection to a static Invoke. That method builds a new
 * ProxyCommandRunner with confirm, success, fail and error texts and calls Run with a per-device
 * lambda.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    /// <summary>
    /// Holds the selection from construction; the static Invoke lets code run the removal on other
    /// sets of computers without creating this object.
    /// </summary>
    internal class RemoveProfile : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public RemoveProfile(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_REMOVE_PROFILE;

        public override string Desc => Resources.MENUDESC_REMOVE_PROFILE;

        public override void Invoke()
        {
            Invoke(m_selectedItems);
        }

        public static void Invoke(IEnumerable<Computer> computers)
        {
            new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_REMOVE_PROFILE,
                ConfirmMessage = Resources.ASK_REMOVE_PROFILE_ONE,
                ConfirmManyMessage = Resources.ASK_REMOVE_PROFILE_MULTIPLE,
                SuccessMessage = Resources.INFO_REMOVE_PROFILE_ONE,
                SuccessManyMessage = Resources.INFO_REMOVE_PROFILE_ALL,
                FailMessage = Resources.ERROR_REMOVE_PROFILE_ONE,
                FailManyMessage = Resources.ERROR_REMOVE_PROFILE_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REMOVE_PROFILE_WITH_REASON,
                ErrorMessage = Resources.ERROR_REMOVE_PROFILE_ONE,
                ErrorMessageMultiple = Resources.ERROR_REMOVE_PROFILE
            }
            .Run<IiOSInternalProxy>(computers, (channel, computer) => { return channel.RemoveProfileFromDevice(computer.DeviceUDID); });
        }
    }
}
