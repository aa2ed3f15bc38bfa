/*
 * Startup picks one of three modes from the command-line arguments. With "configure", a domain
 * user gets the agent configuration wizard, hosted in an ApplicationContext that ends when the
 * wizard closes. With "unconfigure", the agent service is stopped, its spool directory deleted and
 * its settings removed. With neither, the agent control panel opens, but only when the audit
 * service is connected and the user is a domain user. Global handlers for UI-thread and
 * other-thread exceptions show the shared exception dialog.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.Windows.Wizard;
using System.Resources;
using Zalmevik.DirectAudit.Configuration.Dialogs;
using Zalmevik.DirectAudit.Configuration.Wizards;
using Zalmevik.DirectAudit.Common.Logic;
using System.IO;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Configuration
{
    /// <summary>
    /// This class is the container control or class so that the various panels
    /// of the wizard can have a common place for globally shared information
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Exceptions thrown here but outside a running message loop reach the catch below,
            // which logs them and shows the global exception dialog.
            try
            {
                // Both calls must come before any window is created, since
                // SetCompatibleTextRenderingDefault throws once a window exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Add the event handler for handling UI thread exceptions to the event.
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                // Add the event handler for handling non-UI thread exceptions to the event.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                // Create the Trace Listener
                MailSlotTraceListener listener = new MailSlotTraceListener("Agent configuration", "ZALMEVIK_DIRECTAUDIT_AGENT");
                // The listener is added before the logging level is read and the first Verbose
                // call, so the startup messages can reach it.
                Log.Listeners.Add(listener);

                // The joined string is used only for the start log line.
                String cmd = string.Join(" ", args);

                Log.LoggingLevel = AgentSettings.LoggingLevel;
                Log.Verbose("agent configuration start, args = {0}", cmd);
                Arguments arguments = new Arguments(args, null);
                // "configure" is tested before "unconfigure", so it wins when both are given.
                if (arguments["configure"] != null)
                {
                    if (Validation.IsDomainUser())
                    {
                        Log.Verbose("launch agent configuration wizard");
                        // Run blocks until the ConfigureApplication context calls ExitThread when
                        // the wizard closes.
                        Application.Run(new ConfigureApplication());
                    }
                    else
                    {
                        Log.Error("It is not logging in as a domain user, do not show agent configuration wizard.");
                        MessageBox.ShowError(Configuration.Properties.Resources.NOT_IN_DOMAIN_ERROR);
                    }
                }
                else if (arguments["unconfigure"] != null)
                {
                    Log.Verbose("launch agent configuration wizard in uninstall mode");
                    UnconfigureAgent();
                }
                else
                {
                    // The connection check comes before the domain-user check, and the early
                    // return also skips the "done" log line.
                    if (!Validation.IsAuditServiceConnected())
                    {
                        Log.Error("Audit service is not connected.");
                        MessageBox.ShowError(Configuration.Properties.Resources.ERROR_AUDIT_SERVICE_NOT_CONNECTED);
                        return;
                    }
                    if (Validation.IsDomainUser())
                    {
                        Log.Verbose("launch agent control panel");
                        Application.Run(new AgentControlPanel());
                    }
                    else
                    {
                        Log.Error("It is not logging in as a domain user, do not show agent control panel.");
                        MessageBox.ShowError(Configuration.Properties.Resources.NOT_IN_DOMAIN_ERROR);
                    }
                }

                Log.Verbose("agent configuration done");
            }
            catch (Exception ex)
            {
                Log.Error("No permission to run agent configuration:\n{0}", ex);
                MessageBox.ShowGlobalExceptionDialog(ex);
            }
        }

        /// <summary>
        /// The steps run in order: stop the service, delete the spool directory, delete the
        /// settings. A ZalmevikException at any step skips the remaining steps and is only logged,
        /// so the caller sees no error.
        /// </summary>
        private static void UnconfigureAgent()
        {
            try
            {
                // 1.stop agent
                Service service = new Service(AgentSettings.ServiceName);
                service.CustomStop();

                // 2.delete spool directory and files
                try
                {
                    // A null or empty spool path skips deletion. The recursive delete removes
                    // every file and subdirectory. IO and access failures are logged and the
                    // settings are still deleted.
                    if (!string.IsNullOrEmpty(AgentSettings.SpoolDir))
                    {
                        Directory.Delete(AgentSettings.SpoolDir, true);
                    }
                }
                catch (IOException ioe)
                {
                    Log.Error("Failed to delete spool directory {0}, error={1}", AgentSettings.SpoolDir, ioe.Message);
                }
                catch (UnauthorizedAccessException unAuthException)
                {
                    Log.Error("Failed to delete spool directory {0}, error={1}", AgentSettings.SpoolDir, unAuthException.Message);
                }

                // 3.delete registry
                AgentSettings.Delete();
            }
            catch (ZalmevikException ex)
            {
                // Only ZalmevikException is handled here. Any other exception goes up to the catch
                // in Main and shows the global exception dialog.
                Log.Error("Error occurs when unconfigure the agent, error={0}", ex);
            }

        }

        // Handle the UI exceptions by showing a dialog box.
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // The null check avoids passing null to the dialog.
            if (e.Exception != null)
            {
                MessageBox.ShowGlobalExceptionDialog(e.Exception);
            }
        }

        // Handle the non-UI exceptions by showing a dialog box.
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and may not be an Exception, in which case the
            // cast yields null and no dialog is shown.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                MessageBox.ShowGlobalExceptionDialog(ex);
            }
        }
    }

    /// <summary>
    /// This context keeps the message loop running while the wizard shows and ends the loop when
    /// the wizard's form closes.
    /// </summary>
    sealed class ConfigureApplication : ApplicationContext
    {
        public ConfigureApplication()
        {
            Wizards.ConfigureAgent.Wizard wizard = new Wizards.ConfigureAgent.Wizard();

            // The handler is attached before ShowWizard, so the close event is not missed.
            wizard.FormClosed += wizard_FormClosed;
            wizard.ShowWizard(false);
        }

        void wizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            ExitThread();
        }
    }
}
