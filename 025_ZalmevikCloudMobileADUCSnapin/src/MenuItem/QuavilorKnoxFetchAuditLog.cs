/*
 * Asks for e-mail recipients and a checkbox value, then requests a Knox audit log from the
 * selected devices through the internal proxy. Invoke configures a ProxyCommandRunner, shows a
 * TextCheckboxDialog seeded with the current user's e-mail and a validator, and calls Run only on
 * OK. The delegate reads the dialog's text and checkbox. It turns a non-success proxy result into
 * an AuthorizedActionException carrying the result message and otherwise returns a bare Success
 * result.
 */
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Properties;
using Zalmevik.Cloud.Mobile.ProxyClient;
using Zalmevik.Cloud.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.Mail;
using Zalmevik.Cloud.Core;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.MenuItem
{
    class QuavilorKnoxFetchAuditLog : ContextMenuItem
    {
        private readonly IEnumerable<Computer> m_selectedItems;

        public QuavilorKnoxFetchAuditLog(IEnumerable<Computer> selectedItems)
        {
            m_selectedItems = selectedItems;
        }

        public override string Name => Resources.MENUITEM_KNOX_FETCH_AUDIT_LOG;

        public override string Desc => Resources.MENUDESC_KNOX_FETCH_AUDIT_LOG;

        public override void Invoke()
        {
            var runner = new ProxyCommandRunner()
            {

                DialogTitle = Resources.TITLE_KNOX_FETCH_AUDIT_LOG,
                SuccessMessage = Resources.INFO_KNOX_FETCH_AUDIT_LOG_ONE,
                SuccessManyMessage = Resources.INFO_KNOX_FETCH_AUDIT_LOG_ALL,
                FailMessage = Resources.ERROR_KNOX_FETCH_AUDIT_LOG_ONE,
                FailManyMessage = Resources.ERROR_KNOX_FETCH_AUDIT_LOG_MULTIPLE,
                FailWithDetailsMessage = Resources.ERROR_KNOX_FETCH_AUDIT_LOG_WITH_REASON,
                ErrorMessage = Resources.ERROR_KNOX_FETCH_AUDIT_LOG_ONE,
                ErrorMessageMultiple = Resources.ERROR_KNOX_FETCH_AUDIT_LOG_MULTIPLE
            };

            using (var dialog = new TextCheckboxDialog())
            {
                dialog.Title = Resources.DIALOG_TITLE_KNOX_FETCH_AUDIT_LOG;
                dialog.TextLabel = Resources.DIALOG_EMAIL_TITLE_KNOX_FETCH_AUDIT_LOG;
                // CheckboxVisible is not set here, and the checkbox value is passed to the proxy
                // unchanged for every device.
                dialog.CheckboxLabel = Resources.DIALOG_WIFI_TITLE_KNOX_FETCH_AUDIT_LOG;
                dialog.TextValue = UserPrincipal.Current.EmailAddress;
                // Splits on commas and semicolons, skipping empty entries, and parses each with
                // MailAddress; a FormatException shows the invalid-address error and returns
                // false, while empty input passes with no addresses.
                dialog.ValidateTextValue = (email) =>
                {
                    String[] emailsList = email.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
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
                        MessageBoxDialog.ShowError(Resources.DIALOG_TITLE_KNOX_FETCH_AUDIT_LOG, Resources.ERROR_KNOX_FETCH_AUDIT_LOG_INVALID_EMAIL, null);
                        return false;
                    }
                };

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    runner.Run<IiOSInternalProxy>(m_selectedItems, (channel, computer) =>
                    {
                        string[] emailsList = dialog.TextValue.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        var result = channel.RelayPostAuditLogCommand(computer.DeviceUDID, String.Join(",", emailsList), dialog.CheckboxValue);
                        // A non-success code is raised as an exception with the proxy's message;
                        // on success only the code is kept and the rest of the result is dropped.
                        if (result.Code != AuthorizedActionResult.ResultCode.Success)
                        {
                            throw new AuthorizedActionException(result.Message);
                        }
                        return new AuthorizedActionResult() { Code = AuthorizedActionResult.ResultCode.Success };
                    });
                }
            }
        }
    }
}
