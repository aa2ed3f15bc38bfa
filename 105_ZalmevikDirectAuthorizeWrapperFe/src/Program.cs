/*
 * Entry point that makes sure only one copy of the feature manager runs, then starts the tool that
 * fits the edition of Windows. Main first claims a global named mutex. It may then relaunch itself
 * elevated or under a run-as role and return. Otherwise it launches OptionalFeatures.exe on
 * workstations and the wizard on servers. The static mutex set in IsFirstWinFeatureManager is
 * released in the finally block, and only when this process created it. A registry watcher keeps
 * the log level in step with the agent settings while the wizard runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Wrapper.Common;
using Zalmevik.DirectAuthorize.Wrapper.Feature.App.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.App
{
    static class Program
    {
        private const string LOG_NAME = "Windows Feature Manager";
        /// <summary>
        /// The Global\ prefix makes the name visible across all logon sessions, so a copy started
        /// in another session is refused too.
        /// </summary>
        private const string MUTEX_NAME = @"Global\ZalmevikWindowsFeatureManager";
        private static RegistryWatcher m_configurationWatcher;
        private static Mutex m_mutex;
        /// <summary>
        /// Stays false unless this process created the mutex; the finally block checks it so a
        /// second instance, which never owned the mutex, does not call ReleaseMutex.
        /// </summary>
        private static bool m_isFirstWinFeature = false;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var listener = new MailSlotTraceListener(LOG_NAME, "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(listener);
            // The level is read once here and read again whenever the watched registry key
            // changes.
            Log.LoggingLevel = AgentSettings.LoggingLevel;

            try
            {
                // check if another instance of this application is already running.
                m_isFirstWinFeature = IsFirstWinFeatureManager();
                if (!m_isFirstWinFeature)
                {
                    //if it's not, show a warning and exit.
                    Log.Warning(Resources.WarningMultiWinFeatureRunning);
                    MessageBox.ShowWarning(Resources.WarningMultiWinFeatureRunning);

                    return;
                }

                // An administrator whose token is not elevated is relaunched with the "runas"
                // verb, which raises the UAC prompt; this copy then returns and leaves the work to
                // the elevated one.
                if (Helpers.IsUserInAdminGroup() && !Helpers.IsRunAsAdmin())
                {
                    ProcessStartInfo proc = new ProcessStartInfo();
                    proc.UseShellExecute = true;
                    proc.WorkingDirectory = Environment.CurrentDirectory;
                    proc.FileName = Application.ExecutablePath;
                    proc.Verb = "runas";

                    try
                    {
                        Process.Start(proc);
                    }
                    catch
                    {
                        // The user refused the elevation.
                        return;
                    }

                    Application.Exit();
                    return;
                }

                // A role relaunch happens only when all three hold: the process is not elevated,
                // the arguments lack the no-run-as marker, and the process is not already running
                // under the role.
                bool shouldStartApp = !Helpers.IsRunAsAdmin() && !Helpers.HasArgumentNoRunasRole(args) && !Helpers.IsCurrentProcessRunAsRole();
                if (shouldStartApp)
                {
                    Helpers.StartApplicationRunAsRole(Assembly.GetExecutingAssembly().Location);
                    return;
                }

                // Watches value changes under the agent key in HKLM; the handler copies the
                // current logging level into Log.
                m_configurationWatcher = new RegistryWatcher(Microsoft.Win32.RegistryHive.LocalMachine, RegistrySchema.Agent.AGENT_REG_KEY, RegistryWatcher.RegChangeNotifyFilter.Value);
                m_configurationWatcher.Changed += RegistryConfiguration_Changed;

                bool? IsWorkstation = OSProductInfo.IsWorkstation();
                string applicationName = null;
                // IsWorkstation is nullable: true picks the client path, false the server path,
                // and null falls back to whether OptionalFeatures.exe exists on disk.
                bool isClientPC = IsWorkstation.HasValue && IsWorkstation.Value;
                if (isClientPC || (!IsWorkstation.HasValue && OptionalFeaturesExists()))
                {
                    Log.Information("Client version of Windows, launch OptionalFeatures.exe");
                    LaunchOptionalFeatures();
                }
                else if (Helpers.IsAddRemoveRolesOrFeaturesRunning(out applicationName))
                {
                    Log.Warning(applicationName);
                    MessageBox.ShowWarning(applicationName);
                }
                else
                {
                    Log.Information("Server version of Windows, launch wizard");
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // Blocks until ConfigureFeatures calls ExitThread after the wizard form
                    // closes.
                    Application.Run(new ConfigureFeatures());
                }
            }
            catch (ApplicationException ex)
            {
                // Only ApplicationException is shown to the user; any other exception propagates
                // out of Main.
                MessageBox.ShowError(ex.Message);
            }
            finally
            {
                // Runs for every early return above as well, including the elevation and role
                // relaunches.
                if (m_isFirstWinFeature && m_mutex != null)
                {
                    m_mutex.ReleaseMutex();
                    m_mutex.Dispose();
                }
            }
        }

        private static void RegistryConfiguration_Changed(object sender, EventArgs eventArgs)
        {
            Log.LoggingLevel = AgentSettings.LoggingLevel;
        }

        private static bool OptionalFeaturesExists()
        {
            string windir = Environment.GetEnvironmentVariable("windir");
            string path = Path.Combine(windir, "System32", "OptionalFeatures.exe");
            return File.Exists(path);
        }

        private static void LaunchOptionalFeatures()
        {
            try
            {
                string windir = Environment.GetEnvironmentVariable("windir");
                string path = Path.Combine(windir, "System32", "OptionalFeatures.exe");

                Log.Verbose("launch OptionalFeatures.exe, path: {0}", path);
                // Starts the tool and returns without waiting; a failure is reported in a dialog
                // and never reaches Main.
                Process.Start(path);
            }
            catch (System.Exception ex)
            {
                MessageBox.ShowError(Resources.LaunchOptionalFeaturesFail, ex);
            }
        }

        private static bool IsFirstWinFeatureManager()
        {
            bool isFirst;

            MutexSecurity mutexSecurity = new MutexSecurity();
            SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Grants Everyone Synchronize and Modify so processes under other accounts can still
            // open and wait on the mutex.
            MutexAccessRule mutexAccessRule = new MutexAccessRule(securityIdentifier, MutexRights.Synchronize | MutexRights.Modify, AccessControlType.Allow);
            mutexSecurity.AddAccessRule(mutexAccessRule);

            // With initiallyOwned true, the calling thread owns the mutex only when isFirst comes
            // back true; if the name already exists, isFirst is false and ownership is not
            // granted.
            m_mutex = new Mutex(true, MUTEX_NAME, out isFirst, mutexSecurity);

            return isFirst;
        }
    }
}
