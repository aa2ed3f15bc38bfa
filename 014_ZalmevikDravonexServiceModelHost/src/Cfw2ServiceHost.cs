/*
 * Hosts a set of ICfw2Service plugins in one process and forwards lifecycle events to them. Run
 * reads the command line to install or uninstall the Windows service, or to pick a start mode: a
 * console loop with key handling, an endless sleep, or the service controller through
 * BootstrapService, which calls back into Start, Stop, Pause and the other public event methods.
 * Start hooks assembly resolution, may configure log4net and a Quartz scheduler, loads plugins if
 * no services were supplied, then starts each one. Event methods fan out through InvokeServices,
 * which logs a failing service and by default moves on.
 */
using log4net;
using Quartz.Impl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Dravonex.Core;
using Quartz;
using System.Reflection;
using System.Threading.Tasks;
using Zalmevik.Dravonex.Helpers.Log4net;
using System.Runtime.InteropServices;
using System.Linq;

namespace Zalmevik.Dravonex.ServiceModel.Hosting
{
    public class Cfw2ServiceHost
    {
        /// <summary>
        /// Holds only a file name; Start combines it with EnvironmentConfig.DefaultWorkingFolder,
        /// so the file is looked up in that folder rather than in the current directory.
        /// </summary>
        private string m_defaultLog4netConfig = "log4net.config";
        /// <summary>
        /// Replaces the default config only when the process is interactive and ServiceName equals
        /// SERVICE_NAME.
        /// </summary>
        private string m_devConnectorLog4netConfig = "log4netDevConnector.config";
        /// <summary>
        /// Filled by pluginDir= arguments in Run and by AddPluginDirectory. It is read by the
        /// PluginFactory only when Start finds no services already set.
        /// </summary>
        List<string> m_pluginDirs = new List<string>();
        /// <summary>
        /// A static logger is needed because the assembly resolver and TryLoadDependency are static
        /// and have no instance to log through.
        /// </summary>
        private static ILog s_logger = LogManager.GetLogger("Cfw2ServiceHost");
        private ILog m_logger = LogManager.GetLogger("Cfw2ServiceHost");

        public enum AccountType
        {
            LocalService,
            NetworkService,
            LocalSystem,
            User,
            // the service's own virtual account, "NT SERVICE\<service name>"
            NT_SERVICE
        }

        public enum Mode
        {
            Automatic,
            Manual,
            Disabled
        }

        /// <summary>
        /// Parsed case-insensitively from a startMode= argument in Run; Auto is used when none is
        /// given or none parses.
        /// </summary>
        private enum StartMode
        {
            Auto,
            Direct,
            Service,
            NonInteractive,
            Interactive
        }

        /// <summary>
        /// Scheduler creation stays off by default because m_initScheduler starts false.
        /// Registering the log4net core logger here means it is in place even before Start
        /// configures log4net.
        /// </summary>
        public Cfw2ServiceHost()
        {
            this.AutoConfigureLog4Net = true;
            this.StartType = Mode.Manual;
            this.Account = AccountType.LocalSystem;
            Log4NetLogger.RegisterAsCoreLogger();
        }


        #region Console Editing

        [DllImport("kernel32.dll")]
        static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint mode);

        [DllImport("kernel32.dll")]
        static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint mode);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetStdHandle(int handle);

        /// <summary>
        /// This is the Win32 invalid-handle sentinel that GetStdHandle returns on failure.
        /// </summary>
        IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        const int STD_INPUT_HANDLE = -10;

        const uint ENABLE_EXTENDED_FLAGS = 128;
        const uint ENABLE_QUICK_EDIT_MODE = 64;

        /// <summary>
        /// Returns false when the input handle or its mode can't be read, leaving the console as it
        /// was. Otherwise it writes back the current mode with the extended-flags bit set and the
        /// quick-edit bit cleared.
        /// </summary>
        private bool DisableQuickSelect()
        {
            uint mode;
            IntPtr stdIn = GetStdHandle(STD_INPUT_HANDLE);
            if (stdIn == INVALID_HANDLE_VALUE)
                return false;

            if (!GetConsoleMode(stdIn, out mode))
                return false;

            // Example: a current mode of 103 (quick edit, bit 64, on) becomes 103 | 128 = 231,
            // then 231 & ~64 = 167. The extended-flags bit must be set for the quick-edit change
            // to be applied.
            mode |= ENABLE_EXTENDED_FLAGS;
            mode &= ~ENABLE_QUICK_EDIT_MODE;


            return SetConsoleMode(stdIn, mode);
        }

        #endregion

        /// <summary>
        /// Runs the services from a console and blocks on key presses until the user asks to stop.
        /// The finally block ensures Stop runs whether the loop ends normally or ReadKey throws.
        /// </summary>
        private void StartAsInteractive(string[] args)
        {
            // Without this, Ctrl+C would end the process through the console break handler, and
            // the loop could never see the key and call Stop.
            System.Console.TreatControlCAsInput = true;

            Start(args);

            // This is called after Start, so it can't affect startup. Its result is ignored; if it
            // fails, quick edit simply stays on.
            DisableQuickSelect();

            System.Console.WriteLine("Press CTRL+C to shutdown, or Ctrl+X to terminate...");
            try
            {
                while (true)
                {
                    ConsoleKeyInfo k = System.Console.ReadKey(true);
                    // Any combination holding Control plus C counts, for example Ctrl+Shift+C.
                    if ((k.Modifiers & ConsoleModifiers.Control) != 0 && k.Key == ConsoleKey.C)
                        break;

                    // Q with any modifiers, including none, also ends the loop and leads to an
                    // orderly Stop.
                    if (k.Key == ConsoleKey.Q)
                        break;

                    if ((k.Modifiers & ConsoleModifiers.Control) != 0)
                    {
                        // Ctrl+X ends the process at once with exit code 1 instead of leaving the
                        // loop for the normal Stop path.
                        if (k.Key == ConsoleKey.X)
                        {
                            // terminate immediately.
                            Environment.Exit(1);
                        }
                    }
                }
            }
            finally
            {
                Stop();
            }
        }

        /// <summary>
        /// Used when there is no console to read keys from. The thread sleeps forever, so this
        /// method never returns and never calls Stop; the process ends only when it is terminated
        /// from outside.
        /// </summary>
        private void StartAsNonInteractive(string[] args)
        {
            Start(args);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private void StartService(string[] args)
        {
            // ServiceBase.Run blocks until the service stops. The command-line args are not passed
            // on; Start later receives the arguments the service controller gives to OnStart.
            ServiceBase.Run(new BootstrapService(this.ServiceName, this));
        }

        /// <summary>
        /// Install and uninstall requests end the run before any start mode is considered.
        /// Otherwise arguments are scanned once for plugin directories and a start mode, and the
        /// chosen mode decides which blocking start path runs.
        /// </summary>
        public void Run(string[] args)
        {
            Cfw2ServiceHost.StartMode startMode = Cfw2ServiceHost.StartMode.Auto;
            // Check to see if we're being installed...
            if (args != null && args.Contains("install"))
            {
                DoInstall(true);
                return;
            }
            if (args != null && args.Contains("uninstall"))
            {
                DoInstall(false);
                return;
            }
            if (args != null)
            {
                // check to see if we're in direct mode.
                foreach (string arg in args)
                {
                    // see if a plugin directory has been specified.
                    if (arg.StartsWith(@"pluginDir="))
                    {
                        // Only the text after the first '=' is kept, so "pluginDir=a=b" adds
                        // "a=b". An empty value is skipped, and unlike AddPluginDirectory no
                        // duplicate check is made here.
                        string pluginDir = arg.Substring(arg.IndexOf('=') + 1);
                        if (!string.IsNullOrEmpty(pluginDir))
                            m_pluginDirs.Add(pluginDir);
                    }
                    else if (arg.StartsWith(@"startMode="))
                    {
                        string mode = arg.Substring(arg.IndexOf('=') + 1);
                        Cfw2ServiceHost.StartMode result;
                        // Parsing ignores case, so "startMode=direct" gives Direct. A value that
                        // doesn't parse leaves the previous choice, and when several startMode=
                        // arguments appear the last valid one wins. Enum.TryParse also accepts
                        // numeric text, and an undefined number falls to the default branch below.
                        if (!string.IsNullOrEmpty(mode) && Enum.TryParse(mode, true, out result))
                        {
                            startMode = result;
                        }
                    }
                    
                }
            }

            switch (startMode)
            {
                case Cfw2ServiceHost.StartMode.Direct:
                    // Direct never goes through the service controller; it only chooses between
                    // the console loop and the endless sleep.
                    if (Environment.UserInteractive)
                        StartAsInteractive(args);
                    else
                        StartAsNonInteractive(args);
                    break;

                case Cfw2ServiceHost.StartMode.Service:
                    StartService(args);
                    break;

                case Cfw2ServiceHost.StartMode.NonInteractive:
                    StartAsNonInteractive(args);
                    break;

                case Cfw2ServiceHost.StartMode.Interactive:
                    StartAsInteractive(args);
                    break;

                case Cfw2ServiceHost.StartMode.Auto:
                // Auto uses the console loop for an interactive user, and otherwise assumes the
                // process was launched by the service controller.
                default:
                    // Default is to decide based on whether this is an interactive user or not.
                    if (Environment.UserInteractive)
                    {
                        StartAsInteractive(args);
                    }
                    else
                    {
                        StartService(args);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a process installer for the account and a service installer for name, display
        /// text and start type. It runs them against the entry assembly, installing and committing
        /// when install is true and uninstalling otherwise.
        /// </summary>
        private void DoInstall(bool install)
        {
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            ServiceInstaller serviceInstaller = new ServiceInstaller();

            processInstaller.Account = AccountTypeToServiceAccount(this.Account);
            // For NT_SERVICE the account name is derived from ServiceName, so Username is ignored.
            // For example, a ServiceName of "svc" gives "NT SERVICE\svc". Password is passed in
            // every case.
            processInstaller.Username = this.Account == AccountType.NT_SERVICE ? @"NT SERVICE\" + this.ServiceName : this.Username;
            processInstaller.Password = this.Password;

            serviceInstaller.StartType = ModeToStartType(this.StartType);
            serviceInstaller.Description = this.Description;
            serviceInstaller.DisplayName = this.DisplayName;
            serviceInstaller.ServiceName = this.ServiceName;

            // The same savedState dictionary is shared by Install, Commit and Rollback so that a
            // rollback can see what Install recorded.
            using (AssemblyInstaller assemblyInstaller = new AssemblyInstaller())
            {
                assemblyInstaller.Assembly = Assembly.GetEntryAssembly();
                assemblyInstaller.UseNewContext = true;
                assemblyInstaller.Installers.Add(serviceInstaller);
                assemblyInstaller.Installers.Add(processInstaller);
                IDictionary savedState = new Hashtable();
                try
                {
                    if (install)
                    {
                        assemblyInstaller.Install(savedState);
                        assemblyInstaller.Commit(savedState);
                    }
                    else
                    {
                        assemblyInstaller.Uninstall(savedState);
                    }
                }
                catch (Exception)
                {
                    // roll-back on failure...
                    assemblyInstaller.Rollback(savedState);
                    // Rollback runs after a failed Uninstall as well as after a failed Install or
                    // Commit. The original exception then propagates to the caller of Run.
                    throw;
                }
            }
        }

        private ServiceAccount AccountTypeToServiceAccount(AccountType type)
        {
            switch (type)
            {
                case Cfw2ServiceHost.AccountType.LocalService:
                    return ServiceAccount.LocalService;
                case Cfw2ServiceHost.AccountType.LocalSystem:
                    return ServiceAccount.LocalSystem;
                case Cfw2ServiceHost.AccountType.NetworkService:
                    return ServiceAccount.NetworkService;
                case Cfw2ServiceHost.AccountType.User:
                // Both map to a user account; which account is used comes from the Username that
                // DoInstall sets.
                case Cfw2ServiceHost.AccountType.NT_SERVICE:
                    return ServiceAccount.User;
                default:
                    // Values outside the enum fall back to LocalSystem, the same as the
                    // constructor's default.
                    return ServiceAccount.LocalSystem;
            }
                
        }

        private ServiceStartMode ModeToStartType(Mode mode)
        {
            switch(mode)
            {
                case Mode.Automatic:
                    return ServiceStartMode.Automatic;
                case Mode.Disabled:
                    return ServiceStartMode.Disabled;
                case Mode.Manual:
                    return ServiceStartMode.Manual;
                default:
                    // Values outside the enum fall back to Manual, matching the constructor's
                    // default start type.
                    return ServiceStartMode.Manual;
            }
        }

        /// <summary>
        /// Translates the service controller's session reason into the plugin-facing event type;
        /// any reason not listed becomes Unknown rather than failing.
        /// </summary>
        private SessionChangeEvent SessionChangeReasonToSessionChangeEvent(SessionChangeDescription description)
        {
            switch(description.Reason)
            {
                case SessionChangeReason.ConsoleConnect:
                    return SessionChangeEvent.ConsoleConnect;
                case SessionChangeReason.ConsoleDisconnect:
                    return SessionChangeEvent.ConsoleDisconnect;
                case SessionChangeReason.RemoteConnect:
                    return SessionChangeEvent.RemoteConnect;
                case SessionChangeReason.RemoteDisconnect:
                    return SessionChangeEvent.RemoteDisconnect;
                case SessionChangeReason.SessionLock:
                    return SessionChangeEvent.SessionLock;
                case SessionChangeReason.SessionLogoff:
                    return SessionChangeEvent.SessionLogoff;
                case SessionChangeReason.SessionLogon:
                    return SessionChangeEvent.SessionLogon;
                case SessionChangeReason.SessionRemoteControl:
                    return SessionChangeEvent.SessionRemoteControl;
                case SessionChangeReason.SessionUnlock:
                    return SessionChangeEvent.SessionUnlock;
                default:
                    return SessionChangeEvent.Unknown;
            }
        }

        /// <summary>
        /// One-to-one translation of power statuses for plugins; any status not listed becomes
        /// Unknown.
        /// </summary>
        private PowerChangeEvent PowerBroadcastStatusToPowerChangeEvent(PowerBroadcastStatus status)
        {
            switch(status)
            {
                case PowerBroadcastStatus.BatteryLow:
                    return PowerChangeEvent.BatteryLow;
                case PowerBroadcastStatus.OemEvent:
                    return PowerChangeEvent.OemEvent;
                case PowerBroadcastStatus.PowerStatusChange:
                    return PowerChangeEvent.PowerStatusChange;
                case PowerBroadcastStatus.QuerySuspend:
                    return PowerChangeEvent.QuerySuspend;
                case PowerBroadcastStatus.QuerySuspendFailed:
                    return PowerChangeEvent.QuerySuspendFailed;
                case PowerBroadcastStatus.ResumeAutomatic:
                    return PowerChangeEvent.ResumeAutomatic;
                case PowerBroadcastStatus.ResumeCritical:
                    return PowerChangeEvent.ResumeCritical;
                case PowerBroadcastStatus.ResumeSuspend:
                    return PowerChangeEvent.ResumeSuspend;
                case PowerBroadcastStatus.Suspend:
                    return PowerChangeEvent.Suspend;
                default:
                    return PowerChangeEvent.Unknown;
            }
        }

        /// <summary>
        /// Created and started in Start only when InitScheduler is true; Stop sets it back to null
        /// after shutting it down.
        /// </summary>
        private IScheduler m_scheduler;
        /// <summary>
        /// Start loads plugins only while this list is empty, so services assigned through Services
        /// before Start skip plugin discovery entirely.
        /// </summary>
        private IList<ICfw2Service> m_services = new List<ICfw2Service>();
        private PluginFactory<ICfw2Service> m_pluginFactory;
        private bool m_initScheduler;
        /// <summary>
        /// Compared with ServiceName in Start to choose the dev-connector log4net config for
        /// interactive runs.
        /// </summary>
        private const string SERVICE_NAME = "adproxy";

        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string Description {get; set;}

        public Cfw2ServiceHost.Mode StartType { get; set; }

        public Cfw2ServiceHost.AccountType Account { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Builds a new list on every read, holding each service's full type name in service order.
        /// Changing the result doesn't affect the host.
        /// </summary>
        public List<string> LoadedPlugins
        {
            get
            {
                List<string> loadedPlugins = new List<string>();
                foreach (ICfw2Service service in m_services)
                {
                    loadedPlugins.Add(service.GetType().ToString());
                }
                return loadedPlugins;
            }
        }

        /// <summary>
        /// Duplicates are detected by exact, case-sensitive string comparison, so two spellings of
        /// the same folder are both kept.
        /// </summary>
        public void AddPluginDirectory(string pluginDirectory)
        {
            if (!m_pluginDirs.Contains(pluginDirectory))
            {
                m_pluginDirs.Add(pluginDirectory);
            }
        }

        /// <summary>
        /// Exposes the live list, not a copy. Replacing it after Start changes which services later
        /// events reach, and it does not start the new ones.
        /// </summary>
        public IList<ICfw2Service> Services
        {
            get
            {
                return m_services;
            }
            set
            {
                m_services = value;
            }
        }

        /// <summary>
        /// Returns the live list that Run and AddPluginDirectory add to. Changes only matter if
        /// made before Start loads plugins.
        /// </summary>
        public List<string> PluginDirectories
        {
            get
            {
                return m_pluginDirs;
            }
            set
            {
                m_pluginDirs = value;
            }
        }

        public bool AutoConfigureLog4Net { get; set; }

        /// <summary>
        /// Takes effect only if set before Start, the only place the scheduler is created.
        /// </summary>
        public bool InitScheduler
        { 
            get
            {
                return m_initScheduler;
            }
            set
            {
                m_initScheduler = value;
            }
        }

        public string DefaultLog4netConfig
        {
            get
            {
                return m_defaultLog4netConfig;
            }
            set
            {
                m_defaultLog4netConfig = value;
            }
        }

        public string DevConnectorLog4netConfig
        {
            get
            {
                return m_devConnectorLog4netConfig;
            }
            set
            {
                m_devConnectorLog4netConfig = value;
            }
        }

        /// <summary>
        /// Returns null when the path is null, the file is missing or loading fails. A load error
        /// is logged rather than thrown, so the resolver can go on to its next location.
        /// </summary>
        private static Assembly TryLoadDependency(string path)
        {
            Assembly assembly = null;
            if (path != null && System.IO.File.Exists(path))
            {
                s_logger.DebugFormat(@"Request resolves and file {0} exists, loading", path);
                try
                {
                    assembly = Assembly.LoadFile(path);
                }
                catch (Exception e)
                {
                    s_logger.ErrorFormat("Failed during Assembly.LoadFile on {0} => {1}", path, e);
                }
            }
            return assembly;
        }

        /// <summary>
        /// AppDomain assembly resolver to handle plugin dependencies load in different a context.
        /// </summary>
        /// <remarks>
        /// The plugin can not count on any of the plugin's dependencies being present in the same directory as the 
        /// host.  This implies we need to load two files, one the plugin itself, which is located in the plugin dir.
        /// The other is any of the depedencies of the plugin which will depend on the plugin itself.
        /// 
        /// To do this we hook the assemblyresolve event, and for any dependencies, we load it from the execution
        /// path.
        /// </remarks>
        private static Assembly ResolvePluginDependencies(object sender, ResolveEventArgs args)
        {
            try
            {
                s_logger.DebugFormat("Asked to resolve: {0} by {1} with CWD: {2}", args.Name, args.RequestingAssembly != null ? args.RequestingAssembly.FullName : "Unknown", Directory.GetCurrentDirectory());
                int commaPos = args.Name.IndexOf(",");
                // When there is no comma, or the comma is the first character, the whole name gets
                // ".dll" appended.
                string name = commaPos > 0 ? args.Name.Substring(0, commaPos) + ".dll" : args.Name + ".dll";
                // check to see if we can find it in the current directory.
                string path = Path.Combine(Directory.GetCurrentDirectory(), name);
                s_logger.DebugFormat(@"File {0} combined with cwd to find: {1}", name, path);
                Assembly assembly = TryLoadDependency(path);

                // check to see if we can find it from the executing assembly.
                if (assembly == null)
                {
                    // CodeBase is a file URI, so it is turned into a local path through Uri before
                    // its directory is taken.
                    path = Assembly.GetExecutingAssembly().CodeBase ?? Assembly.GetExecutingAssembly().Location;
                    if (path != null)
                    {
                        path = Path.Combine(Path.GetDirectoryName(new Uri(path).LocalPath), name);
                        s_logger.DebugFormat(@"File {0} combined with codebase to find: {1}", name, path);
                        assembly = TryLoadDependency(path);
                    }
                }

                if (assembly == null)
                {
                    path = AppDomain.CurrentDomain.BaseDirectory;
                    // lastly, attempt to look at the base directory of the appdomain itself.
                    path = Path.Combine(Path.GetDirectoryName(path), name);
                    s_logger.DebugFormat(@"File {0} combined with app domain base to find: {1}", name, path);
                    assembly = TryLoadDependency(path);
                }


                // Null when all three locations fail, which lets the runtime report the load
                // failure normally.
                return assembly;
            }
            catch (Exception ex)
            {
                // Any unexpected error, such as a malformed path, is logged and treated as "not
                // found" so the resolver never throws into the runtime.
                s_logger.ErrorFormat("Unable to load {0} => {1}", args.Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Calls the action on each service in list order. A failing service is logged with its
        /// type, assembly location and version. With rethrowExceptions false the next service is
        /// still called; with true the exception propagates and the remaining services are skipped.
        /// </summary>
        private void InvokeServices(bool rethrowExceptions, Action<ICfw2Service> action)
        {
            foreach (ICfw2Service service in m_services)
            {
                try
                {
                    action(service);
                }
                catch (Exception ex)
                {
                    ILog reflectionLogger = LogManager.GetLogger("Cfw2ServiceHost");
                    if (reflectionLogger != null)
                    {
                        string error = String.Format("Failure to invoke service, Service={0} Assembly={1} Version={2}: {3}",
                                    service.GetType().FullName, service.GetType().Assembly.Location, service.GetType().Assembly.GetName().Version, ex.ToString());
                        reflectionLogger.Error(error);
                    }
                    // The bare throw keeps the original stack trace for the caller.
                    if (rethrowExceptions)
                        throw;
                }
            }
        }
        /// <summary>
        /// Every lifecycle method except Start uses this overload, so one failing plugin never
        /// stops the others from getting the event.
        /// </summary>
        private void InvokeServices(Action<ICfw2Service> action)
        {
            InvokeServices(false, action);
        }

        public void Start(String[] args)
        {
            Start(args, false);
        }

        /// <summary>
        /// The order matters. The resolver is hooked and logging configured before plugins are
        /// loaded, so plugin loading and startup can resolve dependencies and write logs. The
        /// scheduler is running before any service's Start is called.
        /// </summary>
        public void Start(String[] args, bool throwOnServiceInvocation)
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;

            // to resolve the location of the plugin's dependencies relative to the plugin itself, but in a different context.
            currentDomain.AssemblyResolve += new ResolveEventHandler(ResolvePluginDependencies);

            if (AutoConfigureLog4Net)
            {
                string log4netConfig = DefaultLog4netConfig;

                // The dev-connector config is chosen only when both conditions hold; a
                // service-controller run with the same name still uses the default config.
                if (Environment.UserInteractive && ServiceName == SERVICE_NAME) // pick the log4net config file for interacting devconnector log     
                {
                    log4netConfig = DevConnectorLog4netConfig; 
                }
                
                var fileInfo = new System.IO.FileInfo(Path.Combine(EnvironmentConfig.DefaultWorkingFolder, log4netConfig));
                // ConfigureAndWatch also reloads the logging setup whenever the file changes while
                // the host runs.
                log4net.Config.XmlConfigurator.ConfigureAndWatch(fileInfo);
            }

            if (m_initScheduler)
            {
                ISchedulerFactory schedFact = new StdSchedulerFactory();
                m_scheduler = schedFact.GetScheduler();
                m_scheduler.Start();
            }

            // Plugin discovery happens only when no services were supplied or loaded by an earlier
            // Start, so a second Start re-invokes Start on the same instances.
            if (m_services.Count == 0)
            {
                // instantiate and load all of the plugins from within the specified directories.
                m_pluginFactory = new PluginFactory<ICfw2Service>(m_pluginDirs);
                m_services = m_pluginFactory.Instances;

                // now Start each new instance.
            }
            // throwOnServiceInvocation decides whether the first failing service aborts startup of
            // the rest and reaches the caller.
            InvokeServices(throwOnServiceInvocation, (service) =>
                                                         {
                                                             m_logger.DebugFormat("Starting service {0}, Version: {1}, Assembly: {2}", service.GetType().FullName, service.GetType().Assembly.GetName().Version, service.GetType().Assembly.Location);
                                                             service.Start(args);
                                                         });
        }

        /// <summary>
        /// Services are stopped first, then the scheduler, with each step's errors logged and
        /// swallowed so Stop always reaches the end.
        /// </summary>
        public void Stop()
        {
            Cfw2ServiceHost.s_logger.DebugFormat("Starting Shutdown...");

            InvokeServices((service) =>
                                                    {
                                                        m_logger.DebugFormat("Stop service {0}, Version: {1}, Assembly: {2}", service.GetType().FullName, service.GetType().Assembly.GetName().Version, service.GetType().Assembly.Location);
                                                        service.Stop();
                                                    });
            try
            {
                // Null when InitScheduler was off or Stop already ran, in which case the scheduler
                // step is skipped.
                if (m_scheduler != null)
                {
                    m_logger.Debug("Shutting down Job Scheduler...");

                    //Quartz job scheduler did not shutdown if there is hang, including jobs running &
                    //suspended thread blocked Shutdown() to handle it, spawn Shutdown() and wait specified time.
                    Task schedulerShutdown = Task.Factory.StartNew(() =>
                                                         {
                                                             // Passing true waits for running jobs to finish,
                                                             // which is why this runs on a separate task that can
                                                             // be abandoned.
                                                             m_scheduler.Shutdown(true);
                                                             m_logger.Debug("Shut down Job Scheduler successfully.");
                                                         });

                    TimeSpan waitTimeout = TimeSpan.FromSeconds(60);

                    m_logger.DebugFormat("Waiting for scheduler to shutdown in {0} seconds", waitTimeout.TotalSeconds);

                    // On timeout the shutdown task is left running in the background, and Stop
                    // logs a warning and carries on.
                    if (schedulerShutdown.Wait(TimeSpan.FromSeconds(30)))
                    {
                        m_logger.DebugFormat("Scheduler was shutdown with in specified time");
                    }
                    else
                    {
                        m_logger.WarnFormat("Scheduler was not with in {0} seconds. Continuing with process shutdown", waitTimeout.TotalSeconds);
                    }
                    // It is cleared even after a timeout, so a later Stop won't try to shut the
                    // same scheduler down again.
                    m_scheduler = null;
                }
            }
            catch (Exception ex)
            {
                // Errors raised by the shutdown task reach here through Wait and are only logged.
                m_logger.ErrorFormat("Job Scheduler shut down thrown exception. error = {0}", ex);
            }

            Cfw2ServiceHost.s_logger.DebugFormat("Shutdown complete");

        }

        /// <summary>
        /// Pause and Continue only forward to services; the scheduler keeps running.
        /// </summary>
        public void Pause()
        {
            InvokeServices((service) =>
                                                     {
                                                         m_logger.DebugFormat("Pause service {0}, Version: {1}, Assembly: {2}", service.GetType().FullName, service.GetType().Assembly.GetName().Version, service.GetType().Assembly.Location);
                                                         service.Pause();
                                                     });
        }

        public void Continue()
        {
            InvokeServices((service) =>
                                                     {
                                                         m_logger.DebugFormat("Continue service {0}, Version: {1}, Assembly: {2}", service.GetType().FullName, service.GetType().Assembly.GetName().Version, service.GetType().Assembly.Location);
                                                         service.Continue();
                                                     });
        }

        public void SessionChange(SessionChangeDescription changeDescription)
        {
            InvokeServices((service) =>
                                                     {
                                                         m_logger.DebugFormat(
                                                             @"SessionChange notification ({0}) for service {1}, Version: {2}, Assembly: {3}",
                                                             changeDescription.Reason,
                                                             service.GetType().FullName, 
                                                             service.GetType().Assembly.GetName().Version, 
                                                             service.GetType().Assembly.Location);
                                                         // Each service gets the translated event together
                                                         // with the session id from the original description.
                                                         service.SessionChange(
                                                             SessionChangeReasonToSessionChangeEvent(changeDescription),
                                                             changeDescription.SessionId);
                                                     });
        }

        /// <summary>
        /// Unlike Stop, this leaves the scheduler running and only notifies services.
        /// </summary>
        public void Shutdown()
        {
            InvokeServices((service) =>
                                                     {
                                                         m_logger.DebugFormat("Shutdown service {0}, Version: {1}, Assembly: {2}", service.GetType().FullName, service.GetType().Assembly.GetName().Version, service.GetType().Assembly.Location);
                                                         service.Shutdown();
                                                     });
        }

        /// <summary>
        /// The result is true only if no service that returned a value returned false. A service
        /// that throws leaves the result unchanged, and with no services it is true.
        /// </summary>
        public bool PowerEvent(PowerBroadcastStatus powerStatus)
        {
            bool result = true;

            InvokeServices((service) =>
                                                       {
                                                           m_logger.DebugFormat("PowerEvent for service {0}, Version: {1}, Assembly: {2}", service.GetType().FullName, service.GetType().Assembly.GetName().Version, service.GetType().Assembly.Location);
                                                           // All services are still asked after one refuses,
                                                           // because &= does not short-circuit. For example,
                                                           // answers true, false, true give false.
                                                           result &= service.PowerEvent(PowerBroadcastStatusToPowerChangeEvent(powerStatus));
                                                       });
            return result;
        }

        /// <summary>
        /// Forwarded to every service without logging, and a failing service does not block the
        /// rest.
        /// </summary>
        public void WebEvent(Service.WebEvent eventType, object sender, EventArgs args)
        {
            InvokeServices((service) =>
                                                     {
                                                         service.WebEvent(eventType, sender, args);
                                                     });
        }
    }
}
