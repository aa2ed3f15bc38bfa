/*
 * Sends an UpdatePolicy command for each selected device through ProxyCommandRunner and the iOS
 * proxy, after a confirmation prompt. The menu text and result messages use the reinstall-profiles
 * resources, while the confirm prompts use the reapply-policies resources.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class ReinstallProfile : ContextMenuItem
    {
        /// <summary>
        /// The devices captured from the selection when the menu item is built.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        #region constructor/destructor

        public ReinstallProfile(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Resources.MENUITEM_REINSTALL_PROFILES; }
        }
        public override string Desc
        {
            get { return Resources.MENUDESC_REINSTALL_PROFILES; }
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
            // Unlike the container items, the confirm prompts have separate texts for one device
            // and for several.
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_REINSTALL_PROFILES,
                ConfirmMessage = Resources.ASK_REAPPLY_POLICIES_ONE,
                ConfirmManyMessage = Resources.ASK_REAPPLY_POLICIES_MULTIPLE,
                SuccessMessage = Resources.INFO_REINSTALL_PROFILES_ONE,
                SuccessManyMessage = Resources.INFO_REINSTALL_PROFILES_ALL,
                FailMessage = Resources.ERROR_REINSTALL_PROFILES_ONE,
                FailManyMessage = Resources.ERROR_REINSTALL_PROFILES_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_REINSTALL_PROFILES_WITH_REASON,
                ErrorMessage = Resources.ERROR_REINSTALL_PROFILES_ONE,
                ErrorMessageMultiple = Resources.ERROR_REINSTALL_PROFILES,
            };
            // Each device is addressed by DeviceUDID, and the proxy's result goes back to the
            // runner unchanged.
            runner.Run<IiOSInternalProxy>(computers, (channel, computer) => channel.UpdatePolicy(computer.DeviceUDID));
        }

        #endregion
    }
}
