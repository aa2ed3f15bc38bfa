/*
 * Prompts the user for alternate Windows domain credentials through a credential dialog and can
 * impersonate the answer. InternalAsk shows the dialog once: it returns null on cancel and throws
 * when OK is pressed with no user name. Both Ask overloads loop over InternalAsk, catching
 * Win32Exception, logging it and reshowing the dialog with that native error code. The
 * impersonating overload builds an ImpersonationContext from the entered credentials; on a logon
 * failure it first swaps the prefilled name for OriginalInput so the next prompt starts from it.
 */
using Cfw = Zalmevik.Garratia;
using System;
using System.Linq;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    public class WindowsCredentials
    {
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }

        public const int ERROR_SUCCESS = 0;
        public const int ERROR_LOGON_FAILURE = 1326;  // win32 1326: The user name or password is incorrect.

        private string m_originalInput;
        /// <summary>
        /// Returns the raw input when no domain was split off or the input contained "@"; otherwise
        /// it rebuilds the name from Domain and Username with SamName.
        /// </summary>
        public string OriginalInput
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Domain) || m_originalInput.Contains("@"))
                {
                    return m_originalInput;
                }
                return new Cfw.DirectoryServices.SamName(Domain, Username).ToString();
            }
        }
        public WindowsCredentials(string username, string domain, string password, string originalInput)
        {
            this.Username = username;
            this.Password = password;
            this.Domain = domain;
            m_originalInput = originalInput;
        }

        /// <param name="message">optional error message</param>
        /// <param name="username">input in case of showing error message again</param>
        public static WindowsCredentials Ask(string message, string username, IntPtr parentHandle, int lastErrorCode)
        {
            // Only Win32Exception repeats the prompt; a cancelled dialog returns null at once and
            // any other exception leaves the method.
            bool shows = false;
            do
            {
                try
                {
                    shows = false;
                    return InternalAsk(message, username, parentHandle, lastErrorCode);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    Log.Error("Invalid alternate credentials: {0}", ex);
                    shows = true;
                    // The next dialog gets this code through LastErrorCode, so it can show why the
                    // previous attempt failed.
                    lastErrorCode = ex.NativeErrorCode;
                }
            }
            while (shows);
            return null;
        }

        /// <param name="message">optional error message</param>
        /// <param name="username">input in case of showing error message again</param>
        public static ImpersonationContext Ask(out WindowsCredentials credentials, 
            string message, string username, IntPtr parentHandle, 
            Action<WindowsCredentials, Exception> impersonateFails,
            int lastErrorCode = 0)
        {
            // The out value must be assigned first; after a cancel it stays null and the method
            // returns null below.
            credentials = null;
            bool shows;
            do
            {
                try
                {
                    shows = false; // don't show again, unless this attempt is failed
                    credentials = InternalAsk(message, username, parentHandle, lastErrorCode);
                    if (credentials != null)
                    {
                        try
                        {
                            return new ImpersonationContext(credentials.Username, credentials.Password, credentials.Domain);
                        }
                        catch (Exception ex)
                        {
                            // reimpersonate failure when logon failure, must change from UPN/AD name to downleveldomain/samAccountName if possible
                            var win32 = ex as System.ComponentModel.Win32Exception;
                            // For example, a wrong password gives native code 1326
                            // (ERROR_LOGON_FAILURE), so the retry prompt is prefilled with
                            // OriginalInput instead of the caller's username.
                            if (win32 != null && win32.NativeErrorCode == WindowsCredentials.ERROR_LOGON_FAILURE)
                            {
                                username = credentials.OriginalInput;
                            }
                            if (impersonateFails != null)
                            {
                                impersonateFails(credentials, ex);
                            }
                            // A Win32Exception lands in the outer catch and reshows the dialog;
                            // any other exception leaves Ask with credentials still set.
                            throw;
                        }
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    Log.Error("Invalid alternate credentials: {0}", ex);
                    shows = true; // show again, due to incorrect input
                    lastErrorCode = ex.NativeErrorCode;
                }
            }
            while (shows);
            return null;
        }

        /// <summary>
        /// Builds and shows one dialog, choosing the description by whether a message was given.
        /// </summary>
        private static WindowsCredentials InternalAsk(string message, string username, IntPtr parentHandle, int lastErrorCode)
        {
            CredentialDialog credDialog = new CredentialDialog();
            credDialog.UseVistaDialog = true;
            credDialog.UserName = username;
            string description = null;
            if (!String.IsNullOrEmpty(message))
            {
                // The caller's message is placed into the error variant of the prompt text.
                description = SafeFormat.Format(Resources.PROVIDE_ALTERNATIVE_DOMAIN_CREDENTIALS_WITH_ERROR, message);
            }
            else
            {
                description = Resources.PROVIDE_ALTERNATIVE_DOMAIN_CREDENTIALS;
            }
            credDialog.Description = description;
            credDialog.LastErrorCode = lastErrorCode;
            var result = credDialog.ShowDialog(parentHandle);
            if (result == DialogResult.OK)
            {
                if (String.IsNullOrEmpty(credDialog.UserNameOnly))
                {
                    // OK with an empty user name ends this attempt with an exception built from
                    // the dialog's LastErrorCode; when that is a Win32Exception, the Ask loops
                    // prompt again.
                    throw ZalmevikException.CreateWin32Exception("", credDialog.LastErrorCode);
                }
                // The dialog's split UserNameOnly and Domain are used for logon, while the full
                // typed UserName is kept as the original input.
                return new WindowsCredentials(credDialog.UserNameOnly, credDialog.Domain, credDialog.Password, credDialog.UserName);
            }
            return null;
        }
    }
}
