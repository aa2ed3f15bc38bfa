/*
 * Runs a program under a vaulted account and reports through the console, inside a Windows Forms
 * message loop. The constructor records the launch request and current desktop name, then posts
 * one callback to the UI thread. When the loop processes that callback, DoAction fetches the
 * accounts and either picks one or lists the choices. RunApplication then launches the program,
 * prompting for credentials and retrying while authentication fails. Afterwards the callback
 * closes the hidden form and calls ExitThread, so the loop ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.RunVaulted.Common.Properties;

namespace Zalmevik.DirectAuthorize.RunVaulted.Common
{
    public class RunVaultedContext : ApplicationContext
    {
        /// <summary>
        /// UI Thread Parent
        /// </summary>
        private readonly Form m_parent = new Form();

        private readonly WindowsFormsSynchronizationContext m_context;
        private string m_application;
        private string m_arguments;
        private string m_startIn;
        private string m_desktop;
        private List< VaultedAccount > m_accounts;
        private string m_altAccount;

        public RunVaultedContext(string application, string arguments, string startIn, string altAccount)
        {            
            m_altAccount = altAccount;
            m_application = application;
            m_arguments = arguments;
            m_startIn = startIn;
            // The desktop name is captured once here and passed to every launch attempt.
            m_desktop = Desktop.GetCurrentDesktopName();
      
            m_context = new WindowsFormsSynchronizationContext();
            // Post does not run the callback now; it runs only after the constructor returns and
            // the message loop processes it. The loop is ended whether DoAction launched, listed
            // accounts or failed, because DoAction catches all of its own exceptions.
            m_context.Post(obj =>
            {
                // Launch the application with a vaulted account
                DoAction();

                m_parent.Close();
                m_parent.Dispose();
                ExitThread();
            }, null);

            // Show creates the form's window on this thread; the opacity and visibility settings
            // that follow leave it transparent and hidden.
            m_parent.Show();
            m_parent.StartPosition = FormStartPosition.CenterScreen;
            m_parent.Opacity = 0;
            m_parent.Visible = false;
        }

        /// <summary>
        /// Retrieve the list of available account
        /// </summary>
        /// <returns></returns>
        private List< VaultedAccount > FetchVaultedAccounts()
        {
            // Any failure is logged, printed and turned into null; DoAction then returns on null
            // without printing anything more.
            try
            {
                return Agent.Client.Client.GetVaultedAccounts(m_application, m_arguments);
            }
            catch (Exception ex)
            {
                var error = Resources.ErrorVaultedAccounts + ", " + ex.Message;
                Log.Error(error);
                Console.WriteLine(error);
                return null;
            }
        }

        /// <summary>
        /// Launch the application with the selected vaulted account
        /// </summary>
        private void DoAction()
        {
            try
            {
                m_accounts = FetchVaultedAccounts();
                if (m_accounts == null)
                    return;
                // User have only one vaulted account. Use them
                if (m_accounts.Count == 0)
                {
                    Console.WriteLine(Resources.WarningNoAccounts);
                } else
                if (m_accounts.Count == 1 && string.IsNullOrEmpty(m_altAccount))
                {
                    RunApplication(()=>Agent.Client.Client.RunWithVaultedAccount(m_application, m_arguments, m_startIn, m_desktop, m_accounts[0]));
                }
                // User have many accounts. List them
                else
                    if (string.IsNullOrEmpty(m_altAccount))
                {
                    if (m_accounts.Count > 1)
                        ShowAvailableAccounts();
                }
                else
                {
                    // The match ignores case and takes the first hit, so with accounts Admin and
                    // Ops a request for admin selects Admin; an unknown name lists the accounts
                    // instead.
                    var m_account =
                        m_accounts.FirstOrDefault(x => x.Name.Equals(m_altAccount, StringComparison.OrdinalIgnoreCase));
                    if (m_account != null)
                    {
                        RunApplication(() => Agent.Client.Client.RunWithVaultedAccount(m_application, m_arguments, m_startIn, m_desktop, m_account));
                    } else ShowAvailableAccounts();  
                }

            }
            catch (Exception ex)
            {
                const string header = "A problem was encountered running the application";
                Log.Error("Error occurred in Run As Alternate Accounts: {0}: {1}", header, ex);
                Console.Error.WriteLine(header + " reason:" + ex.Message);
            }
        }

        private void ShowAvailableAccounts()
        {
            // Prints the warning followed by one account name per line.
            Console.WriteLine(Resources.WarningAvailableAccounts + Environment.NewLine + string.Join(Environment.NewLine, m_accounts.Select(x => x.Name)));
        }
        /// <summary>
        /// Launch the application
        /// </summary>
        /// <param name="method"></param>
        private void RunApplication(Action method)
        {
            try
            {
                // If this throws an authentication failure, the user is asked for credentials and
                // the launch is retried through the session the failure reports.
                method();
            }
            catch (AuthenticationFailureException afe)
            {
                try
                {
                    AuthenticationPackage.EncryptedContent kerberosAuthentication = null;

                    var authType = (Agent.Common.AuthenticationType)afe.AuthType;
                    // The credential package is disposed as soon as it is encrypted with the
                    // failure's encryption setting; only the encrypted form is kept.
                    using (var authPackage = RunAsRoleDialog.AskForCredentials(afe,
                        authType, Resources.ReauthenticateTitle,
                        SafeFormat.Format("{0}\n{1} {2}", Resources.ReauthenticateRunWithAlternateAccountDesc, m_application, m_arguments),
                        null, false))
                    {
                        kerberosAuthentication = AuthenticationPackage.EncryptAuthPackage(authPackage, afe.EncryptProperty);
                    }
                    // The retry is recursive, so another authentication failure prompts again
                    // until it succeeds, is cancelled or fails otherwise.
                    RunApplication(() => Agent.Client.Client.AuthenticateRunWithVaultedAccount(afe.SessionId, kerberosAuthentication));                    
                }
                catch (TaskCanceledException ex)
                {
                    // Only cancellation while asking or encrypting lands here, since the nested
                    // call handles its own cancellation.
                    Log.Error("Error occurred in Launch Application:{0} : {1}", ex, Resources.ErrorUserCancellation);
                    Console.WriteLine(Resources.ErrorUserCancellation);
                }
                catch (DirectAuthorizeException)
                {
                    // Exceptions thrown inside this handler skip the outer catch clauses below and
                    // leave RunApplication, reaching DoAction's handler, which writes them to
                    // standard error.
                    throw;
                }
                catch (ZalmevikException)
                {
                    throw;
                }
                catch (Win32Exception ex)
                {
                    Log.Error("Reauthentication failed: {0}", ex);
                    // Win32 and other failures are wrapped in DirectAuthorizeException with a
                    // resource message that carries the original text.
                    throw new DirectAuthorizeException(SafeFormat.Format(Resources.ErrorReauthentication, ex.Message));
                }
                catch (Exception ex)
                {                    
                    Log.Error("Reauthentication failed: {0}", ex);
                    throw new DirectAuthorizeException(SafeFormat.Format(Resources.ErrorReauthenticationGeneral, ex.Message));
                }                
            }
            catch (TaskCanceledException ex)
            {
                // These handlers cover the first attempt: cancellation prints a notice, and any
                // other failure prints the launch error with its message.
                Log.Error("Error occurred in Launch Application: {0}", ex);
                Console.WriteLine(Resources.ErrorUserCancellation);
            }
            catch (Win32Exception ex)
            {
                Log.Error("Error occurred in Launch Application: {0}", ex);
                Console.WriteLine(SafeFormat.Format(Resources.ErrorLaunchApplication, ex.Message));
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred in Launch Application: {0}", ex);
                Console.WriteLine(SafeFormat.Format(Resources.ErrorLaunchApplication, ex.Message));
            }
        }
    }
}
