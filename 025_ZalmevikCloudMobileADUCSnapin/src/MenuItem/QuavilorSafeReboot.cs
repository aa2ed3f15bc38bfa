/*
 * Reboots each selected device through the iOS proxy after asking for a reason in
 * QuavilorSafeRebootDialog. The runner is built first, then the dialog is shown. The command runs
 * only if the dialog closes with OK.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    internal class QuavilorSafeReboot : ContextMenuItem
    {
        /// <summary>
        /// The devices captured from the selection when the menu item is built.
        /// </summary>
        private readonly IEnumerable<Computer> m_selectedItems;

        #region constructor/destructor

        public QuavilorSafeReboot(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        #endregion

        #region properties

        public override string Name
        {
            get { return Resources.MENUITEM_SAFE_REBOOT; }
        }
        public override string Desc
        {
            get { return Resources.MENUDESC_SAFE_REBOOT; }
        }

        #endregion

        #region Methods

        public override void Invoke()
        {
            var runner = new ProxyCommandRunner
            {
                DialogTitle = Resources.TITLE_SAFE_REBOOT,
                SuccessMessage = Resources.INFO_SAFE_REBOOT_ONE,
                SuccessManyMessage = Resources.INFO_SAFE_REBOOT_ALL,
                FailMessage = Resources.ERROR_SAFE_REBOOT_ONE,
                FailManyMessage = Resources.ERROR_SAFE_REBOOT_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_SAFE_REBOOT_WITH_REASON,
                ErrorMessage = Resources.ERROR_SAFE_REBOOT_ONE,
                ErrorMessageMultiple = Resources.ERROR_SAFE_REBOOT,
            };

            // Run is called inside the using block, so the dialog has not been disposed when its
            // Reason is read.
            using (var dialog = new QuavilorSafeRebootDialog())
            {
                // Any result other than OK, such as Cancel, returns before any device is
                // contacted.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // The same dialog.Reason is passed with every device's DeviceUDID.
                runner.Run<IiOSInternalProxy>(m_selectedItems, (channel, computer) => channel.Reboot(computer.DeviceUDID, dialog.Reason));
            }
        }

        #endregion
    }
}
