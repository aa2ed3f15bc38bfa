/*
 * Runs the core of the audit agent service. Start checks that the process runs as LocalSystem and
 * arms a one-shot timer. Its Initialize callback builds the broker and the wash and audit-trail
 * modules, starts the disk-space and reconfigure timers, and starts the server that the DZ agent
 * connects to; if any step fails, it tries again one second later. The broker calls GetServers to
 * learn which collector endpoints to bind to, and calls BoundStateChanged when the binding
 * changes, which drives the session-ping timer that reports agent state to the collector. Requests
 * from the DZ agent arrive in ProcessMessage and are routed to the wash module. The state,
 * installation, audit store and collector values live in fields whose setters act only on real
 * changes and mirror each value into the registry through AgentSettings.
 */
using Zalmevik.Garratia.Vegas.Common;
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.DirectoryServices;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.NativeCode;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.Common.Dz;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.DirectAudit.Configuration.Logic;
using Zalmevik.DirectAudit.Wash;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Agent.Common;
using Microsoft.Win32;
using Event = Zalmevik.Garratia.Event;
using Log = Zalmevik.Garratia.Log;
using AgentSettings = Zalmevik.DirectAudit.Common.Logic.AgentSettings;
using RegistrySchema = Zalmevik.DirectAudit.Common.Logic.RegistrySchema;
using DesktopInfo = Zalmevik.DirectAudit.Common.Logic.DesktopInfo;
using NotFoundException = Zalmevik.Garratia.Vegas.Common.NotFoundException;

namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// The instance is handed to the Broker as its binder, so the broker can call back into
    /// GetServers and BoundStateChanged. Dispose releases only the registry watcher and the cached
    /// global catalog entry; the timers are released by Stop.
    /// </summary>
    public class Wdad : IBinder, IDisposable
    {
        /// <summary>
        /// Path.Combine appends this text to the directory of the running assembly. The result is
        /// one command line: the notification executable followed by the cdapopup argument.
        /// </summary>
        const string CDA_NOTIFICATION_ARGUMENTS = "cdanotification.exe cdapopup";

        /// <summary>
        /// This is evaluated once, when the type is initialised, and is never refreshed. It only
        /// chooses the source label in the installation event. Decisions elsewhere use the broker's
        /// live IsADJoined value instead.
        /// </summary>
        private static bool m_isADJoined = ADForest.IsJoined();

        /// <summary>
        /// This is the UTC time taken in Start. The version 4 ping converts it with ToFileTime, and
        /// the older pings send it as a DateTime.
        /// </summary>
        private DateTime m_startupTime;
        /// <summary>
        /// This is created and started in Start. Every session ping reports its Elapsed ticks as
        /// the uptime, so SessionPing must not run before Start.
        /// </summary>
        private System.Diagnostics.Stopwatch m_upTimeStopWatch;
        /// <summary>
        /// This stays null until LoadModules runs. DiskSpaceCheck, GetServers and SessionPing all
        /// dereference it, so they depend on a successful LoadModules. A retried Initialize
        /// replaces it with a new broker.
        /// </summary>
        private Broker m_broker = null;
        /// <summary>
        /// The constructor creates it with no schedule. BoundStateChanged arms it, or disables it,
        /// and the finally block of SessionPing reschedules each next run as a single shot.
        /// </summary>
        private readonly Timer m_sessionPingTimer;
        private readonly RegistryWatcher m_logLevelWatcher;
        /// <summary>
        /// The modules are keyed by type, so a retried LoadModules overwrites entries instead of
        /// adding new ones. Several methods fetch EWash through the indexer, which throws
        /// KeyNotFoundException until LoadModules has registered it.
        /// </summary>
        private readonly Dictionary<ModuleTyes, IWdadModule> m_modules = new Dictionary<ModuleTyes, IWdadModule>();
        /// <summary>
        /// This lock guards m_currentState. Because C# locks are reentrant, GetServers can read and
        /// write CurrentState while it already holds this lock.
        /// </summary>
        private readonly object m_mutex = new object();

        /// <summary>
        /// This stays Unknown until Start sets Starting. Only the CurrentState property should
        /// change it, because that setter also writes the registry.
        /// </summary>
        private AgentState m_currentState = AgentState.Unknown;
        private string m_currentStateDescription = string.Empty;
        private bool m_currentInstallationSecured = false;
        private string m_currentInstallationName = string.Empty;
        private string m_currentAuditStore = string.Empty;
        private string m_currentCollector = string.Empty;
        /// <summary>
        /// This is a marker description. A failed session ping sets it, and the next successful
        /// ping clears it. GetServers leaves it in place instead of overwriting it with its own
        /// description.
        /// </summary>
        private const string m_unrecognizedAgent = @"The Collector cannot recognize the Agent.";
        private string m_hostName = string.Empty;
        /// <summary>
        /// Every SessionPing of the newer formats refreshes this from AgentSettings. The value -1
        /// ms is treated as "ping timer not running" in Stop and BoundStateChanged, and those
        /// places then leave the timer alone.
        /// </summary>
        private TimeSpan m_sessionPingInterval = AgentSettings.SessionPingInterval;
        /// <summary>
        /// Pings start with the newest format. SessionPing steps down to an older format when the
        /// collector rejects a message type, and BoundStateChanged resets the choice on every
        /// binding change.
        /// </summary>
        private ApplicationMessageType m_currentSessionPingType = ApplicationMessageType.SessionPingExtended5;
        private Timer m_diskSpaceTimer;
        private WdadServer m_wdadServer;
        private readonly Timer m_initializationTimer;
        /// <summary>
        /// This flips to true after the first rescheduling, so only the first delay computed by
        /// SessionPing is shortened at random. Every later delay uses the full interval.
        /// </summary>
        private bool m_isSessionPingRandomized = false;
        private Timer m_reconfigureTimer;

        /// <summary>
        /// The VideoAudit property changes this under m_lock and notifies the wash module only when
        /// the value actually changes.
        /// </summary>
        bool m_videoAudit = true;
        readonly object m_lock = new object();
        /// <summary>
        /// InitializeCatelogConnections binds this when the machine is in a forest. It stays null
        /// if no global catalog was found or the bind failed.
        /// </summary>
        public DirectoryEntry m_globalCatalog;               // Cache the Global Catalog DSA object
        /// <summary>
        /// This list is cleared and refilled on each InitializeCatelogConnections call. The root
        /// domain's entry is added first, then one entry for each domain that could be bound.
        /// </summary>
        public List<DirectoryEntry> m_domainControllers = new List<DirectoryEntry>();       // Cache all the domain controller DSA objects
        private bool m_disposed;

        /// <summary>
        /// Sets up logging, the unhandled-exception hook, the log-level watcher and two timers.
        /// Nothing starts running here: the watcher starts in Start, and both timers are created
        /// disabled.
        /// </summary>
        public Wdad()
        {
            // Set up event logging.
            var eventListener = new MailSlotTraceListener("Agent", "ZALMEVIK_DIRECTAUDIT_AGENT");
            // Trace output goes through a mail-slot listener named for the agent, in addition to
            // any listeners already present.
            Log.Listeners.Add(eventListener);

            // Set the appropriate logging level.
            SetLoggingLevel(null, null);

            // Set up for database event logging.
            Event.EventSource = AgentSettings.AgentServiceName;

            // Catch any unhandled exceptions.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Watch for changes in the desired logging level.
            m_logLevelWatcher = new RegistryWatcher(
                                    RegistryHive.LocalMachine,
                                    RegistrySchema.Agent.AGENT_REG_KEY,
                                    RegistryWatcher.RegChangeNotifyFilter.Value);

            // The signature of SetLoggingLevel matches the watcher's event, so a change to a value
            // under the agent registry key re-reads the logging level. The constructor's earlier
            // direct call, with null arguments, applies the starting level.
            m_logLevelWatcher.Changed += SetLoggingLevel;

            // Set up the timer used to send periodic pings to the collector.
            m_sessionPingTimer = new Timer(SessionPing);

            // Create the initialization timer
            m_initializationTimer = new Timer(Initialize, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Gives a display name for the audit-trail start and stop notifications. It never throws:
        /// every failure path returns "Unknown".
        /// </summary>
        private static string InstallationName
        {
            get
            {
                // The cloud configuration is used only when the machine is outside any AD forest
                // and the client reports a cloud join. In every other case the name is looked up
                // in the directory.
                if (!ADForest.IsJoined() && ZalmevikClientHelper.IsCJoined)
                {
                    // A null cloud configuration yields "Unknown" instead of a null reference.
                    var daConfig = ZalmevikClientHelper.DAConfiguration;
                    if (daConfig == null)
                    {
                        return "Unknown";
                    }

                    return daConfig.InstallationName;
                }

                InstallationInfo installation = null;
                try
                {
                    // An installation GUID set through GP wins over the locally stored
                    // installation id. An id equal to Guid.Empty counts as not configured, and
                    // then no lookup happens.
                    if (AgentSettings.InstallationGuid != null)
                        installation = new InstallationInfo(AgentSettings.InstallationGuid);
                    else if (AgentSettings.InstallationId != Guid.Empty)
                        installation = new InstallationInfo(AgentSettings.InstallationId.ToString());

                    // If neither identifier is set, installation stays null and the method falls
                    // through to "Unknown".
                    if (installation != null)
                        return installation.Name;
                }
                catch (Exception e)
                {
                    // Lookup failures are only logged as a warning and lead to "Unknown", so the
                    // notification that uses the name still goes out.
                    Log.Warning("Unable to find installation. {0}", e.Message);
                }

                // If everything else failed
                return "Unknown";
            }
        }

        /// <summary>
        /// Initialize any part that could fail due to resource outage. e.g. 1.Database used by DirectAudit
        /// 2.Domain controller 3. Global catalog server.
        /// </summary>
        /// <param name="state">Not used</param>
        private void Initialize(object state)
        {
            // This outer block catches every failure from the steps below, including the one
            // rethrown by the inner catch, and turns it into a retry one second later.
            try
            {
                // .NET changed how DNS EDNS work. Added this code so the agent will work if the target domain doens't support EDNS.
                try
                {
                    // The host name is best effort. On failure m_hostName stays empty, and session
                    // pings send it only when ResolveHostName is set.
                    m_hostName = Dns.GetHostEntry(string.Empty).HostName;
                }
                catch
                { }

                try
                {
                    // LoadModules must come before DiskSpaceCheck, because the check reads the
                    // spool directory from the broker that LoadModules creates.
                    LoadModules();
                    Common.Logic.AuditTrail.NotifyStartAgentServiceSucceeded(InstallationName, Environment.MachineName);

                    // Start the disk space check timer
                    m_diskSpaceTimer = new Timer(DiskSpaceCheck);
                    // A Timer built from only a callback does not run until it is changed. Calling
                    // DiskSpaceCheck directly performs the first check at once, and its last step
                    // arms the timer for the next check.
                    DiskSpaceCheck(null);

                    m_reconfigureTimer = new Timer(Reconfigure);
                    // This uses the same pattern as the disk check: the first read of the audit
                    // lists happens now, and Reconfigure reschedules itself as a single shot after
                    // every run.
                    Reconfigure(null);

                    // This is the last step. Failures in asking the DZ agent for audit state are
                    // caught inside ConnectDZAgent, so they do not trigger a retry of the whole
                    // initialisation.
                    ConnectDZAgent();
                }
                catch (Exception e)
                {
                    // The failed-start notification goes to the audit trail before the modules are
                    // torn down, so it is recorded even if StopModules throws.
                    Log.Information("Unable to initialize wdad: {0}", e);
                    Common.Logic.AuditTrail.NotifyStartAgentServiceFailed(InstallationName, Environment.MachineName, e.Message);

                    try
                    {
                        // StopModules removes each module's handlers from both events and stops
                        // the broker. Without this, the next attempt's LoadModules would subscribe
                        // a second set of handlers.
                        StopModules();
                    }
                    catch (Exception ex)
                    {
                        Log.Information("Unable to stop modules: {0}", ex);
                    }
                    // Rethrowing hands the failure to the outer catch, which schedules the next
                    // attempt.
                    throw;
                }

                // The agent is marked Running only after every step has succeeded. GetServers
                // later moves Running on to ReadInstallationState.
                CurrentState = AgentState.Running;
                // Don't start it again
                m_initializationTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            catch (Exception e)
            {
                var msg = "Unable to initialize wdad, will try again later.";
                Log.Information("{0} {1}", msg, e);
                
                var intervalTime = TimeSpan.FromSeconds(1);
                // The due time is 1 s and the period is -1 ms, which turns off periodic
                // signalling. Each failure therefore schedules exactly one more attempt, and
                // attempts repeat every second until one succeeds.
                m_initializationTimer.Change(intervalTime, TimeSpan.FromMilliseconds(1).Negate());
            }
        }

        /// <summary>
        /// Starts the modules necessary to support wash operations.
        /// </summary>
        public void Start()
        {
            try
            {
                // The starting event is logged before the account check, so a start rejected for
                // the account still shows this event followed by the failure event.
                Event.Information(WdadEventInfo.EVENT_AGENT_STARTING);

                // The startup time and uptime stopwatch are set before anything can schedule a
                // ping, because every ping reads both.
                m_startupTime = DateTime.UtcNow;
                m_upTimeStopWatch = new Stopwatch();
                m_upTimeStopWatch.Start();

                // Wdad.exe needs to run under the LocalSystem account for write-through and
                // notification to work. If there is anything odd with the account, then thrown
                // an exception blaming it.
                var identity = WindowsIdentity.GetCurrent();
                // The process token's SID must equal the well-known LocalSystem SID. Any other
                // account, or a null identity, stops the start with an exception naming the
                // account.
                if (identity == null ||
                    identity.User !=
                    new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null))
                {
                    // The message names the actual account, or "<unknown>" when no identity was
                    // returned. The catch below records it as a start-failed event and rethrows it
                    // to the service host.
                    throw new Exception(SafeFormat.Format(
                        "The agent can only be run under the 'Local System' account.  " +
                        "It is currently configured to run under the account '{0}'.  " +
                        "Please use the Services control panel to reconfigure the Agent.",
                        identity == null ? "<unknown>" : identity.Name));
                }

                // Initialize the state used for diagnostic purposes.
                ClearCurrentSettings();
                // The registry was just reset to Unknown, while the field still holds Unknown.
                // Setting Starting is therefore a real change, so it is logged and written to the
                // registry.
                CurrentState = AgentState.Starting;

                // Start to watch for changes in desired logging level.
                m_logLevelWatcher.Start();


                // Don't wait, just start the initailization timer now.
                m_initializationTimer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(1).Negate());                

                // init video audit
                m_videoAudit = true;
            }
            catch (Exception e)
            {
                // Any failure in Start, including a rejected account, is written as an event
                // before it is rethrown.
                Event.Error(WdadEventInfo.EVENT_AGENT_START_FAILED, e);
                throw;
            }
        }

        /// <summary>
        /// Stops the modules and timers that were used to support wash operations.
        /// </summary>
        internal void Stop()
        {
            // Every step runs inside one try, so an exception stops the remaining steps. It is
            // then reported both to the audit trail and as a stop-failed event, and is not
            // rethrown.
            try
            {
                Event.Information(WdadEventInfo.EVENT_AGENT_STOPPING);
                // The stop notification is sent before anything is torn down, while the
                // audit-trail module may still be loaded.
                Common.Logic.AuditTrail.NotifyStopAgentServiceSucceeded(InstallationName, Environment.MachineName);

                // The reconfigure timer is disposed and its field set to null first. Reconfigure
                // checks that field, so a run already in progress does not reschedule itself.
                if (m_reconfigureTimer != null)
                {
                    m_reconfigureTimer.Dispose();
                    m_reconfigureTimer = null;
                }

                // The DZ agent's server is stopped before the modules, so no new DZ requests reach
                // modules that are being stopped.
                if (m_wdadServer != null)
                {
                    m_wdadServer.Stop();
                }

                // This also stops the broker, after the modules' OnStop calls.
                StopModules();

                // Setting the field to null makes a DiskSpaceCheck already in progress skip its
                // rescheduling.
                if (m_diskSpaceTimer != null)
                {
                    m_diskSpaceTimer.Dispose();
                    m_diskSpaceTimer = null;
                }

                // The initialization timer is disposed but the field is kept, because it is
                // readonly.
                if (m_initializationTimer != null)
                {
                    m_initializationTimer.Dispose();
                }

                // Stop the session ping timer if it is running
                if (m_sessionPingInterval != TimeSpan.FromMilliseconds(1).Negate())
                {
                    // The ping timer is only disabled, not disposed, so a later BoundStateChanged
                    // could still change it.
                    m_sessionPingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                m_logLevelWatcher.Stop();
                // Only the registry mirror is reset. The in-memory fields keep their last values,
                // so a setter that later assigns the same value writes nothing back to the
                // registry.
                ClearCurrentSettings();
            }
            catch (Exception e)
            {
                // Failures here are recorded and swallowed, so Stop never throws to its caller.
                Common.Logic.AuditTrail.NotifyStopAgentServiceFailed(InstallationName, Environment.MachineName, e.Message);
                Event.Error(WdadEventInfo.EVENT_AGENT_STOP_FAILED, e);
            }
        }

        /// <summary>
        /// Load all the modules
        /// </summary>
        /// <exception cref="Exception">if error</exception>
        internal void LoadModules()
        {
            // Builds the broker and the modules, starts them, and wires them to the reconfigure
            // and disk-space events. Any exception reaches Initialize, which tears everything down
            // and retries.
            Log.Verbose("wdad loading modules");

            // try to initialize Domain Controllers and Global Catalog connections
            if (ADForest.IsJoined())
                InitializeCatelogConnections();

            // Stop all the already existing Wash.exe processes that could still
            // be running from the previous instance of Wdad.
            WashManager.StopAllOrphanedWashesIfAny();

            // Configure Agent messaging module
            m_broker = new Broker(this,
                                                 Path.Combine(AgentSettings.SpoolDir, "wash"),
                                                 AgentSettings.ForceRebindInterval,
                                                 AgentSettings.ReadTimeout,
                                                 AgentSettings.ControlChannelTimeout,
                                                 AgentSettings.BindingCheckInterval,
                                                 AgentSettings.MaxFilesToDespoolInSingleBatch,
                                                 AgentSettings.Certificate);

            // Register for binding state and error changes.
            m_broker.BoundStateChanged += BoundStateChanged;
            // The broker reports binding changes and errors through these handlers, so
            // BoundStateChanged and ErrorOccurred run on the broker's schedule, not on the service
            // thread.
            m_broker.ErrorOccurredEvent += ErrorOccurred;

            // Start broker
            m_broker.Start();

            // The wash module is registered before the audit-trail module, because the audit-trail
            // module keeps a direct reference to it.
            var washModule = new WashModule(m_broker);
            m_modules[ModuleTyes.EWash] = washModule;

            //Create module
            var auditTrailModule = new AuditTrailModule(m_broker);
            auditTrailModule.WashModule = washModule;
            // Indexer assignment replaces any module left from an earlier failed attempt instead
            // of throwing on a duplicate key.
            m_modules[ModuleTyes.EAuditTrail] = auditTrailModule;

            // Load modules
            foreach (IWdadModule module in m_modules.Values)
            {
                // Every module receives both events. StopModules removes exactly these handlers,
                // so the two methods must stay symmetric.
                AuditListsUpdatedEvent += module.UpdateAuditedUsers;
                DiskSpaceCheckUpdateEvent += module.DiskSpaceCheckUpdate;
                // OnStart is called in dictionary enumeration order, after the broker has been
                // started.
                module.OnStart();
            }
        }

        /// <summary>
        /// Load Dz module
        /// </summary>
        /// <exception cref="Exception">if error</exception>
        internal void ConnectDZAgent()
        {
            //Start wdad server so DZagent can connect.
            if (m_wdadServer == null)
            {
                // The server is created and started only once. Retries after a later failure reuse
                // it, and Stop stops it.
                m_wdadServer = new WdadServer(this);
                m_wdadServer.Start();
            }

            // DZWinInstalled only checks whether a process with the configured name is running.
            // When none is running, no audit state is fetched now; the DZ agent can still push
            // state later through the server.
            if (!DZWinInstalled())
            {
                Log.Information("DZ agent is not installed/ready");
            }
            else
            {
                try
                {
                    Log.Verbose("Try getting desktop info from DzAgent");
                    // The pipe timeout from AgentSettings bounds this request. A timeout or other
                    // exception is logged below and does not fail initialisation.
                    var observableCollection = Client.GetAuditState(GetPipeTimeoutValue());
                    var washSessionMessageData = UpdateAuditState(observableCollection);
                    // The wash module reports problems as an error reply object rather than an
                    // exception, so that case is logged separately here.
                    if (washSessionMessageData is WashSessionErrorReplyData)
                    {
                        Log.Error("Error getting AuditState from Dzagent {0} ", washSessionMessageData.ToString());
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Error getting AuditState from Dzgent, {0}", ex.Message);
                }
                // This line is logged after the try/catch, so it is written even when fetching the
                // state failed.
                Log.Verbose("Desktop info obtained from DzAgent");
            }
        }

        /// <summary>
        /// Turns the DZ agent's per-session audit info into a map from session id to desktop GUID
        /// to DesktopInfo. The whole map is handed to the wash module, whose reply is returned.
        /// </summary>
        internal WashSessionMessageData UpdateAuditState(IEnumerable<SessionAuditInfo> request)
        {
            Log.Verbose("Processing UpdateAuditState");
            DesktopListUpdateRequestData desktopListUpdateRequestData = new DesktopListUpdateRequestData();
            // The map starts empty, so an empty request still sends the wash module an update with
            // no sessions.
            desktopListUpdateRequestData.DesktopListData = new Dictionary<int, Dictionary<Guid, DesktopInfo>>();
            foreach (SessionAuditInfo sessionAudit in request)
            {
                Log.Trace("From DzAgent: SessionId {0}", sessionAudit.SessionId);
                Dictionary<Guid, DesktopInfo> desktopInfoDictionary = new Dictionary<Guid, DesktopInfo>();
                foreach (var desktopAuditInfo in sessionAudit.DesktopAuditInfoList)
                {
                    DesktopInfo desktopInfo = new DesktopInfo(desktopAuditInfo.DesktopGuid, desktopAuditInfo.DesktopName);
                    // Each DesktopInfo carries both the session-level always-audit flag and the
                    // desktop-level always-audit and audit-now flags, so the wash module can
                    // combine them per desktop.
                    desktopInfo.SessionAlwaysAuditStatus = sessionAudit.AlwaysAudit;
                    desktopInfo.DeskTopAlwaysAuditStatus = desktopAuditInfo.AlwaysAudit;
                    desktopInfo.DeskTopAuditNowStatus = desktopAuditInfo.AuditNow;
                    // SamName is converted with ToString; a null SamName would throw here and
                    // abort the whole update.
                    desktopInfo.SamName = sessionAudit.SamName.ToString();
                    // Assigning by key means that if two entries share a desktop GUID, the later
                    // one silently replaces the earlier one.
                    desktopInfoDictionary[desktopAuditInfo.DesktopGuid] = desktopInfo;
                    Log.Trace("From DzAgent: Desktop name = {0} guid = {1} sessionAudit={2} desktopAlwasyAudit={3} desktopAuditNow={4}", desktopAuditInfo.DesktopName, desktopAuditInfo.DesktopGuid,
                    desktopInfo.SessionAlwaysAuditStatus, desktopInfo.DeskTopAlwaysAuditStatus, desktopInfo.DeskTopAuditNowStatus);
                }
                // A repeated session id also overwrites the earlier session's desktop map: the
                // last one wins.
                desktopListUpdateRequestData.DesktopListData[sessionAudit.SessionId] = desktopInfoDictionary;
            }

            // This throws KeyNotFoundException if the wash module is not loaded. ProcessMessage
            // turns that into an error reply.
            return m_modules[ModuleTyes.EWash].OnDesktopInfoChange(desktopListUpdateRequestData);
        }

        /// <summary>
        /// Stops the modules that were used to support wash operations.
        /// </summary>
        internal void StopModules()
        {
            // Unsubscribes and stops each module, then stops the broker. The module entries stay
            // in m_modules, so later lookups through the indexer still find the stopped instances.
            Log.Verbose("wdad stopping modules");

            foreach (IWdadModule module in m_modules.Values)
            {
                AuditListsUpdatedEvent -= module.UpdateAuditedUsers;
                DiskSpaceCheckUpdateEvent -= module.DiskSpaceCheckUpdate;
                module.OnStop();
            }

            // The broker is null only if LoadModules never got as far as creating it.
            if (m_broker != null)
            {
                m_broker.Stop();
            }
        }

        /// <summary>
        /// Handle the changes in Terminal Service sessions.
        /// </summary>
        internal void TSSessionHandler(SessionChangeDescription changeDescription)
        {
            // Every session change is logged at information level before it is forwarded.
            Log.Information("Session {0} change event: {1}", changeDescription.SessionId, changeDescription.Reason);
            try
            {
                // All modules receive the change in enumeration order. An exception from one
                // module stops delivery to the modules after it.
                foreach (IWdadModule module in m_modules.Values)
                {
                    //Need to check whether we need to do anything
                    module.OnSessionChange(changeDescription);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged as an event, so the service host's session-change
                // callback never sees an exception.
                Event.Error(WdadEventInfo.EVENT_AGENT_TSSESSION_HANDLING_FAILED, e);
            }
        }


        /// <summary>
        /// Wraps the DZ agent's desktop switch into a change request carrying the session id,
        /// desktop GUID and name, and returns the wash module's reply unchanged.
        /// </summary>
        internal WashSessionMessageData SwitchDesktop(SwitchDesktopRequest request)
        {
            Log.Verbose("Processing SwitchDesktop ");
            // A null request throws. ProcessMessage catches this and answers with an error reply.
            if (request == null)
            {
                throw new Exception("Invalid parameter set for Switch desktop");
            }

            DeskTopChangeRequestData deskTopChangeRequestData = new DeskTopChangeRequestData();
            deskTopChangeRequestData.DesktopInfoData = new DesktopInfo(request.DesktopGuid, request.DesktopName);
            // The session id is set after construction because the DesktopInfo constructor takes
            // only the GUID and name.
            deskTopChangeRequestData.DesktopInfoData.SessionId = request.SessionId;

            // The same OnDesktopInfoChange entry point handles both full list updates and single
            // desktop switches; it tells them apart by the request type.
            WashSessionMessageData washMessage = m_modules[ModuleTyes.EWash].OnDesktopInfoChange(deskTopChangeRequestData);
            Log.Verbose("Processing UpdateAuditState completed");

            return washMessage;
        }

        /// <summary>
        /// Shows the audit notification in the user's session unless GP overrides auditing for that
        /// session or notifications are turned off for the user's login session. The reply is empty
        /// either way.
        /// </summary>
        internal SendAuditNotificationReply SendAuditNotification(SendAuditNotificationRequest request)
        {
            Log.Verbose("Processing send audit notification");
            if (request == null)
            {
                throw new Exception("Invalid parameter set for send audit notification");
            }

            // Any non-null value, true or false, means GP decides auditing for the session, so the
            // DZ agent's request is ignored.
            bool? isGpAudited = m_modules[ModuleTyes.EWash].GetSessionAuditOverride(request.SessionId);
            if (isGpAudited != null)
            {
                Log.Information("GP overrides audit setting on session {0}, ignoring audit notification request from dzagent.", request.SessionId);
            }
            else
            {
                // The executable is expected to sit in the same directory as the running assembly.
                string cdaNotification = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                cdaNotification = Path.Combine(cdaNotification, CDA_NOTIFICATION_ARGUMENTS);
                // The setting is looked up by both the user's SID and the session id.
                if (AgentSettings.GetAuditNotificationEnabled(request.UserSid, request.SessionId))
                {
                    Log.Verbose("show audit notification on session {0}, desktop guid {1}, name {2}", request.SessionId, request.DesktopGuid, request.DesktopName);
                    // The desktop name is passed to ProcessCreator2.Start as an extra argument
                    // after the command line, so the notification targets the requested desktop.
                    ProcessCreator2.Start(ProcessCreator2.ProcessType.CreateInSession, (uint)request.SessionId, cdaNotification, request.DesktopName);
                }
                else
                {
                    Log.Verbose("configured not to show audit notification in the entire login session.");
                }
            }

            Log.Verbose("Processing send audit notification completed");
            // The reply carries no data. Success and "ignored" look the same to the DZ agent.
            return new SendAuditNotificationReply();
        }


        /// <summary>
        /// Reports whether GP overrides auditing for a session and, if it does, whether GP audits
        /// it.
        /// </summary>
        internal GetGpAuditInfoReply GetGpAuditInfo(GetGpAuditInfoRequest request)
        {
            Log.Verbose("Processing get gp audit info");
            if (request == null)
            {
                throw new Exception("Invalid parameter set for get gp audit info");
            }

            bool? isGpAudited = m_modules[ModuleTyes.EWash].GetSessionAuditOverride(request.SessionId);
            Log.Verbose("Processing get gp audit info completed");

            // Null maps to (override false, audited false), true maps to (true, true), and false
            // maps to (true, false). IsGpAudited is meaningful only when IsGpOverrideAudit is set.
            return new GetGpAuditInfoReply()
            {
                IsGpOverrideAudit = isGpAudited != null,
                IsGpAudited = isGpAudited != null ? isGpAudited.Value : false
            };
        }

        /// <summary>
        /// compatible rest api with dzagent that used in new version
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        internal WashSessionMessageData UpdateAuditState(UpdateAuditStateRequest request)
        {
            Log.Trace("Notification code path");
            // Unwraps the request and reuses the IEnumerable overload, so the pipe path and the
            // startup fetch in ConnectDZAgent build identical updates.
            return UpdateAuditState(request.AuditState);
        }

        /// <summary>
        /// Handles a request received from the DZ agent through the named pipe.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public WdadMessage ProcessMessage(WdadMessage request)
        {
            // Exactly one of dzReply and washMessage is set by a successful branch. Wash results
            // are converted afterwards, while notification and GP-info replies are returned as
            // they are.
            WdadMessage dzReply = null;
            WashSessionMessageData washMessage = null;
            // request.GetType() is called before the try, outside the error-to-reply conversion
            // below.
            Log.Verbose("Received {0}{1} ", request.GetType().Name, request);
            try
            {
                // Dispatch is by runtime type. Each cast cannot fail, because the matching is
                // check precedes it.
                if (request is UpdateAuditStateRequest)
                {
                    washMessage = UpdateAuditState(request as UpdateAuditStateRequest);
                }
                else if (request is SwitchDesktopRequest)
                {
                    washMessage = SwitchDesktop(request as SwitchDesktopRequest);
                }
                else if (request is SendAuditNotificationRequest)
                {
                    // Notification and GP-info replies are already DZ messages, so they skip the
                    // GetDZReply conversion.
                    dzReply = SendAuditNotification(request as SendAuditNotificationRequest);
                }
                else if (request is GetGpAuditInfoRequest)
                {
                    dzReply = GetGpAuditInfo(request as GetGpAuditInfoRequest);
                }
                else
                {
                    // Unknown request types fall into the catch and come back to the DZ agent as
                    // an error reply naming the type.
                    throw new Exception(SafeFormat.Format("Don't know about request type {0}", request.GetType()));
                }

            }
            catch (Exception excep)
            {
                // Any exception becomes error reply data with the message as the short text and
                // the full exception text as the detail, and is then converted below like a normal
                // wash result.
                washMessage = new WashSessionErrorReplyData()
                {
                    ShortMessage = excep.Message,
                    Detail = excep.ToString(),
                };
            }
            // washMessage is null only after a successful notification or GP-info branch. In that
            // case dzReply is already set.
            if (washMessage != null)
            {
                dzReply = GetDZReply(washMessage);
            }

            return dzReply;
        }

        /// <summary>
        /// Maps wash reply data to the DZ wire reply. Both success types produce the same empty
        /// UpdateAuditStateReply, and errors keep their short and detail text.
        /// </summary>
        public WdadMessage GetDZReply(WashSessionMessageData washMessage)
        {
            WdadMessage dzReply = null;
            // A full desktop list update and a single desktop change both acknowledge with the
            // same reply type, so the DZ agent cannot tell them apart.
            if (washMessage is DesktopListUpdateReplyData)
            {
                dzReply = new UpdateAuditStateReply();
                Log.Verbose("Sending UpdateAuditStateReply ");
            }
            else if (washMessage is DeskTopChangeReplyData)
            {

                dzReply = new UpdateAuditStateReply();
                Log.Verbose("Sending UpdateAuditStateReply ");
            }
            else if (washMessage is WashSessionErrorReplyData)
            {
                WashSessionErrorReplyData errorReply = washMessage as WashSessionErrorReplyData;
                WdadErrorReply errorDZReply = new WdadErrorReply();
                errorDZReply.ShortMessage = errorReply.ShortMessage;
                errorDZReply.Detail = errorReply.Detail;
                dzReply = errorDZReply;
                Log.Verbose("Sending WdadErrorReply");
            }
            else
            {
                // Any other result type, including null, becomes an error reply with the fixed
                // text "unknown error".
                WdadErrorReply errorDZReply = new WdadErrorReply();
                errorDZReply.ShortMessage = "unknown error";
                errorDZReply.Detail = "unknown error";
                dzReply = errorDZReply;
                Log.Verbose("Sending  unknown WdadErrorReply ");
            }
            return dzReply;
        }

        /// <summary>
        /// Unlike SendAuditNotification, no GP or per-user setting is checked here and no desktop
        /// name is passed, so the popup uses the session's default desktop.
        /// </summary>
        internal static void SendAuditNotificationToDefaultDesktop(int sessionId)
        {
            string cdaNotification = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            cdaNotification = Path.Combine(cdaNotification, CDA_NOTIFICATION_ARGUMENTS);
            Log.Verbose("show audit notification on session {0} default desktop", sessionId);
            // The session id is cast to uint for ProcessCreator2.Start, so a negative id would
            // wrap to a large value.
            ProcessCreator2.Start(ProcessCreator2.ProcessType.CreateInSession, (uint)sessionId, cdaNotification);
        }

        /// <summary>
        /// GetServers sets this from the chosen audit store on the directory path and to false on
        /// the cloud path. It keeps its last value when GetServers fails.
        /// </summary>
        public bool AgentSiteAffinity { get; private set; }

        /// <summary>
        /// Called by the broker to get the collector endpoints to bind to. It also drives the agent
        /// state: every run ends in the finally block, which publishes the state reached (or
        /// Paused) and a description. An empty list means "nothing to bind to now".
        /// </summary>
        public IList<ServiceEndpoint> GetServers()
        {
            // agentState records how far the lookup got. If an exception interrupts it, the
            // finally block publishes the last state reached. For example, a failure inside
            // ServiceLocator.GetServers leaves DisconnectedFromCollector.
            AgentState agentState = AgentState.ReadInstallationState;
            // This collects a human-readable reason to publish as the state description. It stays
            // empty on success, so a successful run clears an earlier reason.
            string possibleCurrentStateDescriptionRetriedServist = string.Empty;

            try
            {
                Log.Verbose("Updating the agent configuration");

                // The check and the transition happen under one lock, so BoundStateChanged cannot
                // change the state between them.
                lock (m_mutex)
                {
                    // We want to check these conditions while holding a lock.
                    if (CurrentState == AgentState.Starting)
                    {
                        agentState = AgentState.Starting;
                        // Returning here still runs the finally block, which republishes Starting
                        // (or Paused) and the description. No lookup happens until Initialize has
                        // reached Running.
                        return new List<ServiceEndpoint>(0);
                    }

                    if (CurrentState == AgentState.Running)
                    {
                        // Only Running is moved to ReadInstallationState. Other states stay as
                        // they are until the finally block publishes agentState.
                        CurrentState = AgentState.ReadInstallationState;
                    }
                }

                //Process cloud joined agent
                if (!m_broker.IsADJoined && ZalmevikClientHelper.IsCJoined)
                {
                    // The cloud path takes everything from the cached cloud configuration and
                    // never queries the directory for the installation or the collectors.
                    Log.Verbose("System is not joined to AD and is cloud joined. Retrieving DA configuration from the cloud.");
                    // The configuration is used without a null check here, unlike in
                    // InstallationName; a null value throws and is handled by the catch.
                    var configuraiton = ZalmevikClientHelper.DAConfiguration;
                    // Since we get configuration from cache and not hitting AD, we cannot make an assumption that the configuration is secured
                    CurrentInstallationSecured = true;
                    if (!configuraiton.Enabled)
                    {
                        CurrentInstallationName = string.Empty;
                        agentState = AgentState.MissingInstallation;
                    }
                    else
                    {
                        //Read and save Installation ID as we should avoid hitting AD to find the installation name
                        AgentSettings.InstallationId = configuraiton.InstallationId;

                        // The installation id is saved before the name is published, so a later
                        // InstallationName lookup finds the same installation.
                        CurrentInstallationName = configuraiton.InstallationName;

                        // A failed readiness check ends in DetectCJoinedStateFailed with no
                        // endpoints, even when an audit store is configured.
                        if (!ZalmevikClientHelper.IsReadyForAudit(false))
                        {
                            Log.Information("System audit readyness check failed.");
                            agentState = AgentState.DetectCJoinedStateFailed;
                        }
                        else
                        {
                            agentState = AgentState.ReadAuditStoreState;

                            // A blank or whitespace-only store name counts as missing.
                            if (string.IsNullOrWhiteSpace(configuraiton.AuditStoreName))
                            {
                                CurrentAuditStore = string.Empty;
                                agentState = AgentState.MissingAuditStore;
                            }
                            else
                            {
                                // The state is raised step by step, so an exception in the
                                // endpoint parsing below still publishes
                                // DisconnectedFromCollector.
                                agentState = AgentState.DisconnectedFromCollector;

                                CurrentAuditStore = configuraiton.AuditStoreName;

                                // The endpoints come only from the configuration's SSL endpoint
                                // list. When that list is null, the list returned is empty.
                                List<ServiceEndpoint> endpoints = new List<ServiceEndpoint>();
                                // if endpoints already configured in Installation config, bypassing collector lookup.
                                if (null != configuraiton.SslEndpoints)
                                {
                                    foreach (var endpoint in configuraiton.SslEndpoints)
                                    {
                                        if (!string.IsNullOrEmpty(endpoint))
                                        {
                                            Log.Verbose("SSL endpoint {0} retrieved from the DA cloud configuration", endpoint);

                                            // Entries have the form host:port. For example,
                                            // "collector.example:5063" splits into the host
                                            // "collector.example" and port 5063.
                                            var endpointSplit = endpoint.Split(':');

                                            var port = 0;

                                            // Entries are dropped if they have no colon, a
                                            // non-numeric port, or a port of 0 or below. For
                                            // example, "host" and "host:0" are both skipped. Parts
                                            // after a second colon are ignored, so "host:443:x"
                                            // gives port 443.
                                            if (endpointSplit.Length < 2 || !int.TryParse(endpointSplit[1], out port) || port <= 0)
                                            {
                                                Log.Warning("Ignoring malformed endpoint {0}", endpoint);
                                                continue;
                                            }

                                            // Only the host and the parsed port are used; no range
                                            // check is made above the lower bound.
                                            endpoints.Add(new ServiceEndpoint(endpointSplit[0], port));
                                        }
                                    }
                                }

                                // update video-audit capability.
                                VideoAudit = configuraiton.VideoAuditEnabled;
                                // Site affinity is always off for cloud-configured agents.
                                AgentSiteAffinity = false;

                                // The reported state follows the broker's current binding:
                                // Connected if it is bound, otherwise DisconnectedFromCollector,
                                // which also raises the not-connected event below.
                                agentState = m_broker.IsBound ? AgentState.Connected : AgentState.DisconnectedFromCollector;

                                if (agentState == AgentState.DisconnectedFromCollector)
                                {
                                    Log.Information("The agent is not connected to any collector.  Will retry later.");
                                    Event.Information(WdadEventInfo.EVENT_NOT_CONNECTED_TO_COLLECTOR);
                                }

                                // The parsed endpoints are returned even when the broker is
                                // already bound.
                                return endpoints;
                            }
                        }
                    }

                    // This is reached for a disabled configuration, a failed readiness check or a
                    // missing audit store.
                    return new List<ServiceEndpoint>(0);
                }

                // The installation determines the Audit Store, and hence the Collector to use.
                string info = string.Empty;
                bool installationSecured = false;
                InstallationInfo installation = null;
                // The directory path follows the same precedence as InstallationName: a GP-set
                // GUID first, then the locally stored id.
                AdGuid installationGuid = AgentSettings.InstallationGuid;
                if (installationGuid != null)
                {
                    Log.Verbose("The agent has been configured with GP to use the Installation with Guid {0}", installationGuid);
                    // A GP-provided installation is marked secured. The session ping later reads
                    // this through AgentSettings to choose its secure-download value of 0.
                    installationSecured = true;
                    try
                    {
                        installation = new InstallationInfo(installationGuid);
                    }
                    catch (NotFoundException)
                    {
                        info = SafeFormat.Format("Unable to find an installation with Guid {0}", installationGuid);
                        possibleCurrentStateDescriptionRetriedServist = info;
                        Log.Warning("{0}", info);
                        installation = null;
                    }
                }
                else
                {
                    installationSecured = false;
                    Log.Verbose("No installation guid has been configured with GP.");

                    // Guid.Empty means no local installation has been chosen. The description then
                    // says the agent has not been configured.
                    Guid installationId = AgentSettings.InstallationId;
                    string installationValue = installationId == Guid.Empty
                        ? null
                        : installationId.ToString();
                    if (installationValue != null)
                    {
                        Log.Verbose("The Agent has been locally configured to use the installation with id {0}", installationValue);
                        try
                        {
                            // An id that points to a deleted or unknown installation throws
                            // NotFoundException. That is recorded as the description and treated
                            // as a missing installation, not as an error.
                            installation = new InstallationInfo(installationValue);
                        }
                        catch (NotFoundException)
                        {
                            info = SafeFormat.Format("Unable to find an installation with id {0}", installationValue);
                            possibleCurrentStateDescriptionRetriedServist = info;
                            Log.Warning("{0}", info);
                            installation = null;
                        }
                    }
                    else
                    {
                        possibleCurrentStateDescriptionRetriedServist = "The Agent has not been configured with an installation";
                        Log.Verbose("{0}", possibleCurrentStateDescriptionRetriedServist);
                        installation = null;
                    }
                }

                // Any of the three failure routes above ends here. Secured is cleared before the
                // name, so the event raised by the name setter reads consistently.
                if (installation == null)
                {
                    CurrentInstallationSecured = false;
                    CurrentInstallationName = string.Empty;
                    agentState = AgentState.MissingInstallation;
                    return new List<ServiceEndpoint>(0);
                }

                // update video-audit capability.
                agentState = AgentState.ReadAuditStoreState;
                // The per-agent VideoCaptureState setting overrides the installation's flag unless
                // it is Default. For example, Default with DisableVideoAudit false gives
                // VideoAudit true, while Disabled gives false whatever the installation says.
                if (AgentSettings.VideoCaptureState == VideoCaptureState.Default)
                {
                    // This assignment goes through the VideoAudit property, which notifies the
                    // wash module when the value changes.
                    VideoAudit = installation.DisableVideoAudit == false;
                }
                else
                {
                    VideoAudit = AgentSettings.VideoCaptureState == VideoCaptureState.Enabled;
                    Log.Verbose("Per-agent video capture overridden: VideoAudit='{0}'", VideoAudit);
                }

                // Secured is set before the name on purpose: the name setter's event text reads
                // the secured field.
                CurrentInstallationSecured = installationSecured;
                CurrentInstallationName = installation.Name;

                // Where does the Collector come from?  First, we need to figure out what the
                // Audit Store to use is, and then we to figure out where the Collector for it is.
                // The Instance object for the Audit Store has an attribute set up in DA Admin
                // that is now updated for the purpose.  This allows the Agent to know that
                // it is in the scope of the Instance and that the Instance is managed by the
                // Collector being asked.
                // This will probably stay for a while since vegas supports a query interface such
                // as GetServiceComputers(scope of service, scope of service instance)
                Instance auditStore = null;

                Instance defaultInstance;
                bool belongsToDeletedObject;
                // This asks for the installation's instances together with the default instance,
                // which is null when the agent is not in the scope of any store.
                // belongsToDeletedObject is not used afterwards.
                List<Instance> installationInstances = installation.GetInstances(out defaultInstance, out belongsToDeletedObject, true);

                // Preferences are consulted only when there are several instances. With one
                // instance or none, the default instance is used directly.
                if (installationInstances.Count > 1)
                {
                    //Process GP-provided Audit Store preferences first
                    if (!string.IsNullOrEmpty(AgentSettings.PreferredAuditStoreGP))
                    {
                        // Names are compared case-insensitively. For example, with stores "StoreA"
                        // and "StoreB" and a GP preference of "storeb", StoreB is chosen.
                        auditStore = installationInstances.Find(delegate (Instance instance)
                        {
                            return string.Equals(instance.Name,
                                                 AgentSettings.PreferredAuditStoreGP,
                                                 StringComparison.OrdinalIgnoreCase);
                        });
                    }

                    // The locally configured preference is tried only when the GP preference is
                    // unset or matches no instance.
                    if (auditStore == null && !string.IsNullOrEmpty(AgentSettings.PreferredAuditStore))
                    {
                        auditStore = installationInstances.Find(delegate (Instance instance)
                        {
                            return string.Equals(instance.Name,
                                                 AgentSettings.PreferredAuditStore,
                                                 StringComparison.OrdinalIgnoreCase);
                        });
                    }
                }

                //Fall back time
                if (auditStore == null)
                {
                    // If no preference matches, the default instance is used, and it may itself be
                    // null.
                    auditStore = defaultInstance;
                }

                // A missing audit store does not return inside the try. Control falls through to
                // the finally block and the final empty return.
                if (auditStore == null)
                {
                    Log.Verbose("The Agent is not in the scope of any Audit Store");
                    CurrentAuditStore = string.Empty;
                    agentState = AgentState.MissingAuditStore;
                }
                else
                {
                    agentState = AgentState.DisconnectedFromCollector;

                    CurrentAuditStore = auditStore.Name;

                    // The site affinity flag comes from the chosen store; it is not read on any
                    // other path.
                    AgentSiteAffinity = auditStore.AgentSiteAffinity;

                    Log.Verbose("Agent is in the scope of Audit Store '{0}'", auditStore.Name);

                    // Check for the collectors that are responsible for managing this specific instance.
                    IList<ServiceEndpoint> endpoints =
                                        Zalmevik.Garratia.Vegas.Common.ServiceLocator.GetServers(new Guid("{2738572A-276C-42dc-8AB6-B77CB449D6F9}"),
                                                                        auditStore.Guid,
                                                                        auditStore.TrustedServers);

                    // As on the cloud path, the published state reflects whether the broker is
                    // bound right now, not whether endpoints were found.
                    agentState = m_broker.IsBound ? AgentState.Connected : AgentState.DisconnectedFromCollector;

                    if (agentState == AgentState.DisconnectedFromCollector)
                    {
                        Log.Information("The agent is not connected to any collector.  Will retry later.");
                        Event.Information(WdadEventInfo.EVENT_NOT_CONNECTED_TO_COLLECTOR);
                    }

                    // The endpoints from the service locator are returned as they are, including
                    // an empty list when no collector serves this store.
                    return endpoints;
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and turned into a retry description. The cached
                // installation, store and secured values are cleared so that stale data is not
                // shown.
                Log.Verbose("Unable to determine Agent configuration: {0}", e);
                string baseError = SafeFormat.Format("Unable to update the agent configuration at this time -- will try again later.");
                Log.Verbose("{0}  Detailed error: {1}", baseError, e);

                // The description combines the fixed retry sentence with the exception message,
                // for example "Unable to update the agent configuration at this time -- will try
                // again later.  <message>".
                possibleCurrentStateDescriptionRetriedServist = SafeFormat.Format("{0}  {1}", baseError, e.Message);

                //Information might have changed, remove any cached information.
                CurrentInstallationSecured = false;
                CurrentInstallationName = string.Empty;
                CurrentAuditStore = string.Empty;
            }
            finally
            {
                // Low disk space takes priority over every other outcome: the state becomes Paused
                // and the module's message replaces any other description.
                if (!string.IsNullOrEmpty(PausedForDiskSpaceMessage))
                {
                    CurrentStateDescription = PausedForDiskSpaceMessage;
                    CurrentState = AgentState.Paused;
                }
                else
                {
                    //if PausedForDiskSpaceMessage is empty, then only need to update the m_currentStateDescription with possible value
                    if (!CurrentStateDescription.Equals(m_unrecognizedAgent))
                    {
                        // A description showing that the collector rejected pings is kept until a
                        // ping succeeds, so this run's reason does not hide it.
                        CurrentStateDescription = possibleCurrentStateDescriptionRetriedServist;
                    }
                    // The state reached by this run is published. For example, a missing audit
                    // store publishes MissingAuditStore, and Starting stays Starting.
                    CurrentState = agentState;
                }
            }

            // This is reached only after the catch or when no audit store was found; every other
            // path returns from inside the try.
            return new List<ServiceEndpoint>(0);
        }

        /// <summary>
        /// Called by the broker with the new binding, or with null when the binding is lost. It
        /// updates the collector shown and the connected or disconnected state, then restarts or
        /// stops the session pings.
        /// </summary>
        public void BoundStateChanged(ServiceEndpoint binding)
        {
            Log.Verbose("New binding information is {0}", binding == null ? "<none>" : binding.ToString());

            bool connected;
            // Collector and state are changed under m_mutex, so this cannot interleave with the
            // state check in GetServers.
            lock (m_mutex)
            {
                if (binding != null)
                {
                    connected = true;
                    CurrentCollector = binding.ToString();
                    // Only DisconnectedFromCollector moves to Connected. Paused, Missing* and the
                    // other states are left for GetServers to settle.
                    if (CurrentState == AgentState.DisconnectedFromCollector)
                    {
                        CurrentState = AgentState.Connected;
                    }
                }
                else
                {
                    connected = false;
                    CurrentCollector = string.Empty;
                    // Losing the binding downgrades only Connected; other states stay as they are.
                    if (CurrentState == AgentState.Connected)
                    {
                        CurrentState = AgentState.DisconnectedFromCollector;
                    }
                }
            }

            Log.Verbose("checking timer");

            // Every binding change restarts the negotiation at the newest ping format, so a newly
            // bound collector is tried with version 5 first.
            m_currentSessionPingType = ApplicationMessageType.SessionPingExtended5;

            // if the timer is running then change how long it takes to start its next run.
            if (m_sessionPingInterval != TimeSpan.FromMilliseconds(1).Negate())
            {
                Log.Verbose("timer needs changing");
                if (connected)
                {
                    // Try to run ASAP to sync-up the session info
                    Log.Verbose("setting timer to run right away");
                    // A due time of zero with a -1 ms period runs one ping immediately. That ping
                    // then reschedules itself in its finally block.
                    m_sessionPingTimer.Change(TimeSpan.Zero, TimeSpan.FromMilliseconds(1).Negate());
                }
                else
                {
                    Log.Verbose("disabling timer");
                    // While unbound, no pings are sent until the next binding arrives.
                    m_sessionPingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }
        private static string GetAssemblyVersion()
        {
            AssemblyName assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);
            return assemblyName.Version.ToString();
        }
        /// <summary>
        /// Sends one status ping to the collector in the currently selected format and always
        /// reschedules itself. A rejected message type moves to the next older format, which is
        /// used from the next run on.
        /// </summary>
        private void SessionPing(object state)
        {
            try
            {
                Log.Verbose("Sending a session ping");


                try
                {
                    switch (m_currentSessionPingType)
                    {
                        case ApplicationMessageType.SessionPingExtended5:
                            {
                                string version = GetAssemblyVersion();
                                Log.Verbose("Wdad assembly version: {0}", version);

                                //update SessionPing Interval based on the configuration
                                m_sessionPingInterval = AgentSettings.SessionPingInterval;

                                // Apply Agent Ping Tolerance
                                TimeSpan appliedUpdateInterval = m_sessionPingInterval;
                                // The tolerance only scales the interval reported to the
                                // collector; the timer below is still rescheduled with
                                // m_sessionPingInterval. For example, a 60 s interval with a
                                // tolerance of 3 reports 180 s.
                                int agentPingTolerance = AgentSettings.AgentPingTolerance;
                                // A tolerance of zero or below leaves the reported interval equal
                                // to the configured one.
                                if (agentPingTolerance > 0)
                                {
                                    appliedUpdateInterval =
                                        TimeSpan.FromMilliseconds(m_sessionPingInterval.TotalMilliseconds *
                                                                  agentPingTolerance);

                                    Log.Verbose(
                                        "Agent ping tolerance: change UpdateInterval from {0} to {1} ms",
                                        m_sessionPingInterval.TotalMilliseconds,
                                        appliedUpdateInterval.TotalMilliseconds);
                                }
                                // The default is 1. It becomes 0 when the installation recorded in
                                // the registry is secured, and 2 when the machine is cloud joined
                                // but not in AD. The secured check is made first.
                                byte secureDownload = 1;
                                // This reads the registry mirror written by the
                                // CurrentInstallationSecured setter, not the field.
                                if (AgentSettings.CurrentInstallationSecured)
                                {
                                    secureDownload = 0;
                                }
                                else if (!m_broker.IsADJoined && ZalmevikClientHelper.IsCJoined)
                                {
                                    secureDownload = 2;
                                }

                                string localAdSiteName = null;
                                try
                                {
                                    // The AD site is optional. On failure it stays null and is
                                    // sent as null.
                                    localAdSiteName = AdSite.GetCurrent().ToString();
                                }
                                catch (Exception e)
                                {
                                    Log.Verbose("Failed to retrive computer's AD site. {0}", e);
                                }

                            
                                // The arguments follow the message's field order: the state is
                                // cast to the database enum and the startup time is sent as a file
                                // time. The host name is sent only when ResolveHostName is set.
                                // The storage size and free-space percentage come from Diagnose,
                                // and the rest are fixed values.
                                var sessionPing = new SessionPingMessage4(
                                                            appliedUpdateInterval,
                                                            (AuditDatabase.AgentState)CurrentState,
                                                            CurrentStateDescription,                                                            
                                                            m_startupTime.ToFileTime(),
                                                            m_upTimeStopWatch.Elapsed.Ticks,
                                                            version,
                                                            AgentSettings.ResolveHostName ? m_hostName : string.Empty,
                                                            localAdSiteName,
                                                            (long)Diagnose.OfflineStorageSizeInKB,
                                                            0,
                                                            0,
                                                            (byte)Diagnose.FreeDiskSpaceInPercentage,
                                                            1,//watchdogController process is managed by WDAD
                                                            secureDownload,
                                                            2
                                                            );
                                // A collector that does not know this message type answers with an
                                // error whose message the catch below matches exactly.
                                m_broker.SendApplicationMessage(sessionPing.ToArray(), AgentSettings.ApplicationMessageTimeout);
                                break;
                            }
                        case ApplicationMessageType.SessionPingExtended4:
                            {
                                // Send the ping message to show we're still online.
                                string version = GetAssemblyVersion();
                                Log.Verbose("Wdad assembly version: {0}", version);

                                //update SessionPing Interval based on the configuration
                                m_sessionPingInterval = AgentSettings.SessionPingInterval;

                                // Apply Agent Ping Tolerance
                                TimeSpan appliedUpdateInterval = m_sessionPingInterval;
                                int agentPingTolerance = AgentSettings.AgentPingTolerance;
                                if (agentPingTolerance > 0)
                                {
                                    appliedUpdateInterval =
                                        TimeSpan.FromMilliseconds(m_sessionPingInterval.TotalMilliseconds *
                                                                  agentPingTolerance);

                                    Log.Verbose(
                                        "Agent ping tolerance: change UpdateInterval from {0} to {1} ms",
                                        m_sessionPingInterval.TotalMilliseconds,
                                        appliedUpdateInterval.TotalMilliseconds);
                                }

                                // Version 4 pings carry the interval, state, description, startup
                                // time, uptime and version, but not the site, disk or host fields.
                                var sessionPing = new SessionPingMessage3(appliedUpdateInterval,
                                                                            (AuditDatabase.AgentState)CurrentState,
                                                                            CurrentStateDescription,
                                                                            m_startupTime,
                                                                            m_upTimeStopWatch.Elapsed.Ticks,
                                                                            version);


                                m_broker.SendApplicationMessage(sessionPing.ToArray(), AgentSettings.ApplicationMessageTimeout);
                                break;
                            }
                        // Unlike the two newer formats, the Extended3 and Extended2 formats do not
                        // refresh the interval from AgentSettings and do not apply the ping
                        // tolerance.
                        case ApplicationMessageType.SessionPingExtended3:
                            {
                                // Send the ping message to show we're still online.
                                var sessionPing = new SessionPingMessage2(m_sessionPingInterval,
                                                                            (AuditDatabase.AgentState)CurrentState,
                                                                            CurrentStateDescription,
                                                                            m_startupTime,
                                                                            m_upTimeStopWatch.Elapsed.Ticks);
                                m_broker.SendApplicationMessage(sessionPing.ToArray(), AgentSettings.ApplicationMessageTimeout);

                                break;
                            }
                        // This oldest format carries only the interval, state, description and
                        // startup time.
                        case ApplicationMessageType.SessionPingExtended2:
                            {
                                // Send the ping message to show we're still online.
                                var sessionPing = new SessionPingMessage(m_sessionPingInterval,
                                                                            (AuditDatabase.AgentState)CurrentState,
                                                                            CurrentStateDescription,
                                                                            m_startupTime);
                                m_broker.SendApplicationMessage(sessionPing.ToArray(), AgentSettings.ApplicationMessageTimeout);
                                break;
                            }
                        // An unexpected ping type sends nothing, but the method still counts the
                        // run as successful and reschedules.
                        default:
                            Log.Verbose("Invalid SessionPing type - {0}", m_currentSessionPingType);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // These exact texts are the only ones that trigger a fallback. The chain is:
                    // rejecting '4' selects Extended4, rejecting '3' selects Extended3, and
                    // rejecting '2' selects Extended2. Any other message is rethrown to the outer
                    // catch.
                    if (e.Message.Equals("Unknown application message type: '4'"))
                    {
                        m_currentSessionPingType = ApplicationMessageType.SessionPingExtended4;
                        Log.Verbose(
                            "SessionPingMessage4 not recognized - m_currentSessionPingType is set to {0}",
                            m_currentSessionPingType);

                        // This field will be changed to the right value on the next run of the timer.
                        // There really is not a need to resend since this only happen when the agent is upgraded and
                        // the collector is not.
                        return;
                    }
                    else if (e.Message.Equals("Unknown application message type: '3'"))
                    {
                        m_currentSessionPingType = ApplicationMessageType.SessionPingExtended3;
                        Log.Verbose(
                            "SessionPingMessage3 not recognized - m_currentSessionPingType is set to {0}",
                            m_currentSessionPingType);

                        // This field will be changed to the right value on the next run of the timer.
                        // There really is not a need to resend since this only happen when the agent is upgraded and
                        // the collector is not.
                        return;
                    }
                    else if (e.Message.Equals("Unknown application message type: '2'"))
                    {
                        m_currentSessionPingType = ApplicationMessageType.SessionPingExtended2;
                        Log.Verbose(
                            "SessionPingMessage2 not recognized - m_currentSessionPingType is set to {0}",
                            m_currentSessionPingType);
                        // Returning from inside the catch still runs the outer finally block, so
                        // the timer is rescheduled and the next run uses the older format.
                        return;
                    }
                    else
                        throw;
                }

                // Clear the message indicating that we're not getting session
                // pings through.
                if (CurrentStateDescription.Equals(m_unrecognizedAgent))
                    CurrentStateDescription = string.Empty;
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to send periodic session ping: {0}", e);
                // Any other failure is shown as the Collector not recognising the Agent.
                // GetServers keeps this description until a later ping succeeds.
                CurrentStateDescription = m_unrecognizedAgent;
            }
            finally
            {
                //reschedule sessionPing with a random delay between (1 - 0.25) * Ts and Ts, where Ts = SessionPingInterval
                long sessionPingIntervalTicks = m_sessionPingInterval.Ticks;
                // Only the first reschedule is shortened at random, which spreads the pings of
                // agents that started together. Every later reschedule uses the full interval.
                if (!m_isSessionPingRandomized)
                {
                    m_isSessionPingRandomized = true;
                    // A random value in the range 1 to int.MaxValue-1, divided by int.MaxValue,
                    // falls strictly between 0 and 1. The generator is seeded from a new GUID's
                    // hash.
                    double normRand = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue) / (double)int.MaxValue;
                    // The delay becomes Ts × (1 − 0.25 × r), which lies between 0.75 Ts and Ts.
                    // For example, with Ts = 60 s and r = 0.5, the first reschedule is 52.5 s.
                    sessionPingIntervalTicks = (long)(sessionPingIntervalTicks * (1 - 0.25 * normRand));
                    Log.Verbose("Delay of session ping is randomized to '{0}'", TimeSpan.FromTicks(sessionPingIntervalTicks));
                }

                // This is a single-shot reschedule with a -1 ms period. If m_sessionPingInterval
                // is -1 ms, the due time is also -1 ms and the timer stays stopped.
                m_sessionPingTimer.Change(TimeSpan.FromTicks(sessionPingIntervalTicks), TimeSpan.FromMilliseconds(1).Negate());
            }
        }

        /// <summary>
        /// Registered in the constructor for the whole application domain. It only records the
        /// crash and cannot stop the process from ending.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Event.Error(WdadEventInfo.EVENT_AGENT_UNHANDLED_EXCEPTION, e.ExceptionObject);
            // The minidump is written after the event, so the event is logged even if writing the
            // dump fails.
            MiniDumpWriter.WriteMiniDumpAtCrash("Wdad");
        }

        /// <summary>
        /// Returns the first non-empty pause message found while enumerating the modules, or an
        /// empty string when no module is paused. GetServers uses a non-empty value to force the
        /// Paused state.
        /// </summary>
        private string PausedForDiskSpaceMessage
        {
            get
            {
                foreach (IWdadModule module in m_modules.Values)
                {
                    if (!string.IsNullOrEmpty(module.PausedForDiskSpaceMessage))
                    {
                        return module.PausedForDiskSpaceMessage;
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Static, with an event-handler signature, so it can be both the watcher's Changed handler
        /// and the constructor's direct call with null arguments. Failures keep the previous level.
        /// </summary>
        private static void SetLoggingLevel(object sender, EventArgs eventArgs)
        {
            try
            {
                Log.LoggingLevel = AgentSettings.LoggingLevel;
            }
            catch (Exception e)
            {
                Log.Error("Problem setting the logging level of the DirectAudit Agent: {0}", e);
            }
        }

        /// <summary>
        /// Reads and writes take m_mutex. A write logs and mirrors to the registry only when the
        /// value actually changes, so setting the same state again writes nothing.
        /// </summary>
        public AgentState CurrentState
        {
            get
            {
                lock (m_mutex)
                {
                    return m_currentState;
                }
            }
            set
            {
                lock (m_mutex)
                {
                    if (value != m_currentState)
                    {
                        Log.Information("Changing current state from {0} to {1}", m_currentState, value);
                        m_currentState = value;
                        // The registry write happens while the lock is held, so the registry
                        // mirror changes in the same order as the field.
                        SetRegistryCurrentState(value);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CurrentState, this property takes no lock, although SessionPing, GetServers and
        /// ErrorOccurred write it from different callbacks.
        /// </summary>
        private string CurrentStateDescription
        {
            get
            {
                return m_currentStateDescription;
            }
            set
            {
                // Plain string equality decides whether anything is logged or written, so
                // repeating the same description costs nothing.
                if (value != m_currentStateDescription)
                {
                    Log.Information("Setting current state description to '{0}'", value);

                    m_currentStateDescription = value;
                    SetRegistryCurrentStateDescription(value);
                }
            }
        }

        /// <summary>
        /// Used by GetServers before the installation name is set, so the name setter's event
        /// reports the right source.
        /// </summary>
        private bool CurrentInstallationSecured
        {
            get
            {
                return m_currentInstallationSecured;
            }
            set
            {
                if (value != m_currentInstallationSecured)
                {
                    Log.Information("Changing current installation secured value from {0} to {1}",
                                    m_currentInstallationSecured, value);

                    m_currentInstallationSecured = value;
                    SetRegistryCurrentInstallationSecured(value);
                }
            }
        }

        private string CurrentInstallationName
        {
            get
            {
                return m_currentInstallationName;
            }
            set
            {
                // A null name is refused; "no installation" is expressed as an empty string, which
                // raises the no-installation warning below.
                if (value == null)
                    throw new ArgumentNullException("CurrentInstallationName");

                if (value != m_currentInstallationName)
                {
                    Log.Information("Changing current installation from '{0}' to '{1}'",
                                        FormatNone(m_currentInstallationName), FormatNone(value));

                    m_currentInstallationName = value;
                    SetRegistryCurrentInstallation(value);

                    // Both outcomes produce an event, but only when the name actually changes, so
                    // a steady installation is announced once.
                    if (string.IsNullOrEmpty(m_currentInstallationName))
                    {
                        // No installations chosen.
                        Event.Warning(WdadEventInfo.EVENT_AGENT_NO_INSTALLATION);
                    }
                    else
                    {
                        // The event names the source. A secured installation shows "GP" or
                        // "Zalmevik Client" depending on the AD join state at startup. Otherwise
                        // it shows "local configuration". CurrentInstallationSecured has to be set
                        // before the name for this text to match.
                        Event.Information(WdadEventInfo.EVENT_AGENT_INSTALLATION_INFO,
                                          m_currentInstallationSecured
                                              ? (m_isADJoined ? "GP" : "Zalmevik Client")
                                              : "local configuration",
                                          m_currentInstallationName);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as CurrentInstallationName: null throws, an empty string raises
        /// the no-audit-store warning, and events fire only on a change.
        /// </summary>
        private string CurrentAuditStore
        {
            get
            {
                return m_currentAuditStore;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("CurrentAuditStore");

                if (value != m_currentAuditStore)
                {
                    Log.Information("Changing current Audit Store from '{0}' to '{1}'",
                                    FormatNone(m_currentAuditStore), FormatNone(value));

                    m_currentAuditStore = value;
                    SetRegistryCurrentAuditStore(value);

                    if (string.IsNullOrEmpty(m_currentAuditStore))
                    {
                        // No installations chosen.
                        Event.Warning(WdadEventInfo.EVENT_AGENT_NO_AUDIT_STORE);
                    }
                    else
                    {
                        Event.Information(WdadEventInfo.EVENT_AGENT_AUDIT_STORE_INFO, m_currentAuditStore);
                    }
                }
            }
        }

        private string CurrentCollector
        {
            get
            {
                return m_currentCollector;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("CurrentCollector");

                // The comparison ignores case, so "HOST:5063" replacing "host:5063" is not treated
                // as a change and raises no event.
                if (String.Compare(value, m_currentCollector, true) != 0)
                {
                    // The old value is kept so that the disconnect warning can name the collector
                    // that was lost.
                    var oldCollector = m_currentCollector;

                    Log.Information("Changing the current collector from '{0}' to '{1}'",
                                    FormatNone(m_currentCollector), FormatNone(value));

                    m_currentCollector = value;
                    SetRegistryCurrentCollector(value);

                    // An empty value means the binding was lost. It produces the disconnected
                    // warning, while any non-empty value produces the reconnected event.
                    if (string.IsNullOrEmpty(m_currentCollector))
                    {
                        // No installations chosen.
                        Event.Warning(WdadEventInfo.EVENT_AGENT_DISCONNECTED_FROM_COLLECTOR, oldCollector);
                        Log.Warning("The agent is disconnected from collector '{0}'.", oldCollector);
                    }
                    else
                    {
                        Event.Information(WdadEventInfo.EVENT_RECONNECTED_TO_COLLECTOR, m_currentCollector);
                        Log.Information("The agent is now connected to '{0}'", m_currentCollector);
                    }
                }
            }
        }

        //  The per agent video audit flag GP has the highest priority,
        // and the video audit flag from Vegas and agent reg have
        // lower priority
        public bool VideoAudit
        {
            get
            {
                lock (m_lock)
                {
                    return m_videoAudit;
                }
            }
            set
            {
                // m_lock is separate from m_mutex, so changing video audit never waits on a state
                // update.
                lock (m_lock)
                {
                    if (value != m_videoAudit)
                    {
                        // The wash module is notified under m_lock, and only on a real change. The
                        // indexer throws if the wash module is not yet loaded, so this must run
                        // after LoadModules.
                        m_videoAudit = value;

                        // Log the event
                        Log.Information(string.Concat("video audit is ",
                            m_videoAudit ? "enabled" : "disabled"));

                        // Notify the wash module
                        m_modules[ModuleTyes.EWash].VideoAuditChange(m_videoAudit);
                    }
                }
            }
        }

        /// <summary>
        /// Writes default values into the registry mirror directly, without going through the
        /// properties, so no events are raised and the in-memory fields are not changed.
        /// </summary>
        private static void ClearCurrentSettings()
        {
            SetRegistryCurrentState(AgentState.Unknown);
            SetRegistryCurrentStateDescription(string.Empty);
            SetRegistryCurrentInstallationSecured(false);
            SetRegistryCurrentInstallation(string.Empty);
            SetRegistryCurrentAuditStore(string.Empty);
            SetRegistryCurrentCollector(string.Empty);
        }

        /// <summary>
        /// Each registry mirror helper swallows and logs write failures, so losing the registry
        /// never breaks a state change.
        /// </summary>
        private static void SetRegistryCurrentState(AgentState agentState)
        {
            try
            {
                // The agent enum is cast to the database enum of the same name; the two are
                // assumed to share their underlying values.
                AgentSettings.CurrentState = (AuditDatabase.AgentState)agentState;
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to set current state in registry: {0}", e);
            }
        }

        private static void SetRegistryCurrentStateDescription(string stateDescription)
        {
            try
            {
                AgentSettings.CurrentStateDescription = stateDescription;
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to set current state description in registry: {0}", e);
            }
        }

        private static void SetRegistryCurrentInstallationSecured(bool installationSecured)
        {
            try
            {
                AgentSettings.CurrentInstallationSecured = installationSecured;
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to set current installation secured in registry: {0}", e);
            }
        }

        private static void SetRegistryCurrentInstallation(string installationName)
        {
            try
            {
                AgentSettings.CurrentInstallation = installationName;
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to set current installation in registry: {0}", e);
            }
        }

        private static void SetRegistryCurrentAuditStore(string auditStore)
        {
            try
            {
                AgentSettings.CurrentAuditStore = auditStore;
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to set current audit store in registry: {0}", e);
            }
        }

        private static void SetRegistryCurrentCollector(string currentCollector)
        {
            try
            {
                AgentSettings.CurrentCollector = currentCollector;
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to set current collector in registry: {0}", e);
            }
        }

        private static string FormatNone(string arg)
        {
            return string.IsNullOrEmpty(arg) ? "<none>" : arg;
        }

        /// <summary>
        /// Broker errors become the state description, except empty messages and messages starting
        /// with "Audit Trail", which leave the description as it is.
        /// </summary>
        private void ErrorOccurred(string errorMessage)
        {
            // Sanitize error messages from Broker class.
            if (!string.IsNullOrEmpty(errorMessage) && !errorMessage.StartsWith("Audit Trail"))
            {
                CurrentStateDescription = errorMessage;
            }
        }

        // Updating the audit status in the OnDesktopInfoChange which comes after this timer
        public event EventHandler<AuditNoAuditListUpdatedEventArgs> AuditListsUpdatedEvent;

        /// <summary>
        /// Re-reads the audited and not-audited user lists, passes them to every subscribed module,
        /// and then schedules the next run a ReconfigureInterval later.
        /// </summary>
        private void Reconfigure(object state)
        {
            // Re-read user selective/no audit lists
            try
            {
                var auditedUserHelper = new AuditedUserHelper();
                // The event is copied to a local first, so a module unsubscribing between the null
                // check and the call cannot cause a null invocation.
                var copiedEvent = AuditListsUpdatedEvent;
                if (copiedEvent != null)
                {
                    copiedEvent(this, new AuditNoAuditListUpdatedEventArgs(auditedUserHelper));
                }
            }
            catch (Exception e)
            {
                Log.Verbose("Problem reading selective lists: {0}", e);
            }
            // Rescheduling happens even after a failed read. A null field, set by Stop, ends the
            // cycle.
            if (m_reconfigureTimer != null)
                m_reconfigureTimer.Change(AgentSettings.ReconfigureInterval, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// onDiskSpaceCheckUpdate is used to Notifies the modules about the change in disk space status
        /// </summary>

        public event EventHandler<DiskSpaceCheckUpdateEventArgs> DiskSpaceCheckUpdateEvent;


        /// <summary>
        /// Called by the timer that regular checks the available disk space (for the spool directory)
        /// If the space is less than the threshold specified then it Notifies all the modules to
        /// start hold the operations
        /// </summary>
        /// <param name="state"></param>
        private void DiskSpaceCheck(object state)
        {
            // Measures the free space on the volume holding the broker's spool directory and tells
            // every module whether to hold or resume. It always reschedules, even after an error.
            try
            {
                Log.Verbose("Checking free space for spool");
                float thresholdPercentage = AgentSettings.DiskCheckThreshold;
                // We need a valid string, so use the broker's own spoolDir rather than AgentSettings.spoolDir()
                string washSpoolDirectory = m_broker.SpoolDirectory;
                // A null result from the free-space query skips notification for this round; the
                // timer is still rescheduled below.
                var disk = WindowsApi.GetDiskFreeSpace(washSpoolDirectory);
                if (disk != null)
                {
                    // The ratio ranges from 0 to 1 and is compared directly with the threshold,
                    // with no scaling. For example, 5 GB free of 100 GB gives 0.05, which counts
                    // as low against a threshold of 0.1. A total of zero gives NaN, which fails
                    // the <= test and takes the resume branch.
                    float freeDiskSpacePercentage = disk.FreeBytesAvailable / (float)disk.TotalNumberOfBytes;
                    Log.Verbose("FreeBytesAvailable: {0} TotalNumberOfBytes: {1} TotalNumberOfFreeBytes: {2} FreeSpace: {3}", disk.FreeBytesAvailable, disk.TotalNumberOfBytes, disk.TotalNumberOfFreeBytes, freeDiskSpacePercentage);

                    // Equality counts as low: a ratio exactly equal to the threshold pauses the
                    // modules.
                    if (freeDiskSpacePercentage <= thresholdPercentage)
                    {
                        // we are running low on space.
                        var diskSpaceEvent = Zalmevik.Garratia.SafeFormat.Format(WdadEventInfo.EVENT_LOW_DISK_SPACE_FOR_AUDIT.EventMsg, washSpoolDirectory, freeDiskSpacePercentage, thresholdPercentage);

                        // Modules receive the event on every check, not only when the state
                        // changes, so they must handle repeated low or resume notices.
                        var copiedEvent = DiskSpaceCheckUpdateEvent;
                        if (copiedEvent != null)
                        {
                            copiedEvent(this, new DiskSpaceCheckUpdateEventArgs(true, diskSpaceEvent));
                        }
                    }
                    else
                    {
                        // we are not running low on space.
                        var diskSpaceEvent = Zalmevik.Garratia.SafeFormat.Format(WdadEventInfo.EVENT_RESUME_AUDIT_AFTER_LOW_DISK.EventMsg, washSpoolDirectory, freeDiskSpacePercentage);
                        var copiedEvent = DiskSpaceCheckUpdateEvent;
                        if (copiedEvent != null)
                        {
                            copiedEvent(this, new DiskSpaceCheckUpdateEventArgs(false, diskSpaceEvent));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at error level and do not stop the periodic checks.
                Log.Error("Exception caught in DiskSpaceCheck timer thread: {0}", ex);
            }

            //re-schedule the timer after DiskCheckIntervals
            if (m_diskSpaceTimer != null)
                m_diskSpaceTimer.Change(AgentSettings.DiskCheckInterval, TimeSpan.FromMilliseconds(-1));
        }
        /// <summary>
        /// Caches directory entries for the global catalog and for each domain. A failure to bind
        /// to any one target is logged and skipped, so the agent runs with whatever connections
        /// succeeded.
        /// </summary>
        private void InitializeCatelogConnections()
        {
            // We want to be robust initializing these connections.
            // The agent should still work, albeit less efficient, in the presence of failures in one or more DCs or GC.
            try
            {
                Log.Verbose("Initializing the Direct agent catelog connections");

                // Get and bind to Global Catalog DomainController object
                ADForest adForest = ADForest.CreateInstance();
                // A failure to connect to the forest, or to reach the root domain controller
                // below, ends the whole method through the outer catch and leaves the list partly
                // filled.
                adForest.Connect();
                if (!string.IsNullOrEmpty(adForest.DefaultGlobalCatalog))
                {
                    // Contruct GC URI by using Global DNS and the best Global Catalog to bind against.
                    try
                    {
                        // The URI uses the GC scheme with the forest's default global catalog
                        // server, bound with secure, server-bound authentication.
                        m_globalCatalog = DirectoryEntryHelper.GetDirectoryEntry(
                            string.Format(CultureInfo.InvariantCulture, "GC://{0}", adForest.DefaultGlobalCatalog), null,
                            null, AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);

                        // RefreshCache forces the bind now, so an unreachable catalog fails inside
                        // this try instead of at first use.
                        m_globalCatalog.RefreshCache();
                        Log.Verbose("Bind to Global Catalog {0}",
                                    adForest.DefaultGlobalCatalog);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to bind to Global Catalog {0} because {1}",
                                    adForest.DefaultGlobalCatalog, e.Message);
                    }
                }
                else
                {
                    Log.Verbose(
                        "Global Catalog cannot be found in the forest");
                }

                // Get and bind to each domain's Domain Controller DSA object
                m_domainControllers.Clear();

                // The root domain controller's RootDSE entry is always the first item in the list
                // when this step succeeds.
                DirectoryEntry rootDomainDirectoryEntry =
                    adForest.DomainController.RootDse.DirectoryEntry;
                rootDomainDirectoryEntry.RefreshCache();
                m_domainControllers.Add(rootDomainDirectoryEntry);

                // Each domain is bound on its own, so one unreachable domain does not prevent
                // caching the others.
                foreach (ADDomain domain in adForest.Domains)
                {
                    try
                    {
                        DirectoryEntry domainControllerDirectoryEntry = domain.DirectoryObject.DirectoryEntry;
                        domainControllerDirectoryEntry.RefreshCache();
                        m_domainControllers.Add(domainControllerDirectoryEntry);

                        Log.Verbose("Bind to domain {0}", domain.ToString());
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to bind to domain {0} because {1}", domain.ToString(), e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is only logged at verbose level, so LoadModules carries on as if it
                // had succeeded.
                string errMsg = "Unable to InitializeCatelogConnections in DA agent. ";

                Log.Verbose("{0} {1}", errMsg, e);
                return;
            }
        }

        /// <summary>
        /// Exposes the DZ pipe timeout from AgentSettings for the audit-state request in
        /// ConnectDZAgent.
        /// </summary>
        public static TimeSpan GetPipeTimeoutValue()
        {
            return AgentSettings.DzAgentPipeTimeout;
        }

        /// <summary>
        /// "Installed" here means that at least one process with the configured DZ agent name is
        /// running at the moment of the call.
        /// </summary>
        public static bool DZWinInstalled()
        {
            bool installed = false;

            if (Process.GetProcessesByName(AgentSettings.DZAgentProcessName).Length > 0)
            {
                installed = true;
            }

            return installed;
        }
        #region IDisposable Members
        /// <summary>
        /// Standard dispose pattern: releases the managed resources, then skips finalization
        /// because they are already released.
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Internal Dispose method
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The m_disposed flag makes repeated calls do nothing. Only the log-level watcher and
            // the global catalog entry are released here; the cached domain controller entries are
            // not disposed.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Dispose of any managed resources that are created by the class so that they are available to be GC'd
                    
                    if (m_logLevelWatcher != null)
                    {
                        m_logLevelWatcher.Dispose();
                    }
                    
                    if (m_globalCatalog != null)
                    {
                        m_globalCatalog.Dispose();
                    }
                }
                m_disposed = true;
            }
        }
        #endregion
    }
}
