/*
 * Entry point. It routes trace output to a mail-slot listener, copies logging level and domain
 * filters from agent settings, and exits with an error on Server Core. A user in the admin group
 * who is not elevated gets a relaunch with the runas verb. A non-elevated user with no no-runas
 * argument who is not already running as role gets StartApplicationRunAsRole. In both cases this
 * process then ends, and the form runs only in the remaining branch. An ApplicationException from
 * these steps is shown in an error box; other exception types are not caught.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Zalmevik.Garratia;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.Garratia.Windows;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Zalmevik.DirectAuthorize.Common;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

#pragma warning disable 436

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    static class Program
    {
        private const string LOG_NAME = "Network manager";
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            #region Trace log setting
            MailSlotTraceListener dbglist = new MailSlotTraceListener(LOG_NAME, "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(dbglist);
            Log.LoggingLevel = AgentSettings.LoggingLevel;
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;
            #endregion Trace log setting

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (OsHelper.IsServerCore())
            {
                MessageBox.ShowError(Resources.ErrorNotSupportPlatform);
                Application.Exit();
                return;
            }

            try
            {
                if (Wrapper.Common.Helpers.IsUserInAdminGroup() && !Wrapper.Common.Helpers.IsRunAsAdmin())
                {
                    ProcessStartInfo processInfo = new ProcessStartInfo();
                    processInfo.UseShellExecute = true;
                    processInfo.WorkingDirectory = Environment.CurrentDirectory;
                    processInfo.FileName = Application.ExecutablePath;
                    processInfo.Verb = "runas";
                    // If the relaunch cannot start, for example because elevation is refused, Main
                    // returns without showing anything.
                    try
                    {
                        Process.Start(processInfo);
                    }
                    catch
                    {
                        return;
                    }
                    Application.Exit();
                    return;
                }
                else if (!Wrapper.Common.Helpers.IsRunAsAdmin() && !Wrapper.Common.Helpers.HasArgumentNoRunasRole(args) && !Wrapper.Common.Helpers.IsCurrentProcessRunAsRole())
                {
                    // This process shows no window; Main returns after the call.
                    Wrapper.Common.Helpers.StartApplicationRunAsRole(Assembly.GetExecutingAssembly().Location);
                }
                else
                {
                    // host UI
                    Application.Run(new NetworkManager());
                }
            }
            catch (ApplicationException e)
            {
                MessageBox.ShowError(e.Message);
                return;
            } 
        }
    }
}
