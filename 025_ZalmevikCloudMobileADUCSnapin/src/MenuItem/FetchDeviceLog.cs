/*
 * Asks for e-mail recipients, and for all-Android selections a Wi-Fi choice, then sends a device
 * log request for the selected devices through the internal proxy. Invoke builds the
 * ProxyCommandRunner first, then fills a TextCheckboxDialog with the current user's e-mail address
 * and a validator. Run is called only when the dialog returns OK, and the delegate passed to Run
 * captures the recipient list and Wi-Fi flag taken from the dialog.
 */
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Mail;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    class FetchDeviceLog : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public FetchDeviceLog(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_FETCH_DEVICE_LOG;

        public override string Desc => Resources.MENUDESC_FETCH_DEVICE_LOG;

        public override void Invoke()
        {
            var runner = new ProxyCommandRunner()
            {
                DialogTitle = Resources.TITLE_FETCH_DEVICE_LOG,
                SuccessMessage = Resources.INFO_FETCH_DEVICE_LOG_ONE,
                SuccessManyMessage = Resources.INFO_FETCH_DEVICE_LOG_ALL,
                FailMessage = Resources.ERROR_FETCH_DEVICE_LOG_ONE,
                FailManyMessage = Resources.ERROR_FETCH_DEVICE_LOG_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_FETCH_DEVICE_LOG_WITH_REASON,
                ErrorMessage = Resources.ERROR_FETCH_DEVICE_LOG_ONE,
                ErrorMessageMultiple = Resources.ERROR_FETCH_DEVICE_LOG_MULTIPLE
            };

            using (var dialog = new TextCheckboxDialog())
            {
                // Lazy, so the All scan over the selection runs once and serves both the checkbox
                // visibility and the wifiOnly choice; an empty selection counts as all Android,
                // and the OS match is exact and case-sensitive.
                var checkboxVisible = new Lazy<bool>(() => m_selectedItems.All(c => string.Equals(c.OS, "Android")));

                dialog.Title = Resources.DIALOG_TITLE_FETCH_DEVICE_LOG;
                dialog.TextLabel = Resources.DIALOG_EMAIL_TITLE_FETCH_DEVICE_LOG;
                dialog.CheckboxLabel = Resources.DIALOG_WIFI_TITLE_FETCH_DEVICE_LOG;
                dialog.CheckboxVisible = checkboxVisible.Value;
                dialog.TextValue = UserPrincipal.Current.EmailAddress;
                dialog.ValidateTextValue = (email) =>
                {
                    // Splits on commas and semicolons, dropping empty parts, and builds a
                    // MailAddress from each; any FormatException shows the error and returns
                    // false, while text holding nothing or only separators yields no addresses and
                    // passes.
                    string[] emailsList = email.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        foreach (string address in emailsList)
                        {
                            new MailAddress(address);
                        }
                        return true;
                    }
                    catch (FormatException)
                    {
                        MessageBoxDialog.ShowError(Resources.DIALOG_TITLE_FETCH_DEVICE_LOG, Resources.ERROR_FETCH_DEVICE_LOG_INVALID_EMAIL, null);
                        return false;
                    }
                };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string[] emailsList = dialog.TextValue.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    // A hidden checkbox forces Wi-Fi only; for example, one iOS device in the
                    // selection makes this true whatever the checkbox holds.
                    bool wifiOnly = checkboxVisible.Value ? dialog.CheckboxValue : true;

                    runner.Run<IiOSInternalProxy>(m_selectedItems, (channel, computer) => channel.RelayPostDeviceLogCommand(computer.DeviceUDID, wifiOnly, emailsList, Enumerable.Empty<string>(), Enumerable.Empty<string>()));
                }
            }
        }
    }
}
