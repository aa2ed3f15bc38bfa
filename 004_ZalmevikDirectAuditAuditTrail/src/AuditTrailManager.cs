/*
 * Queues audit events and hands them, on a background thread, to the storage targets whose bits
 * are set for each event. AuditTrailManager is a single per-process instance created by Load. Its
 * constructor sets up logging, starts the AuditTrailEventManager worker thread and gives it an
 * AuditTrailTargetManager. AuditTrailEvent builds an AuditTrailEventData, whose setters fill a
 * missing host, user, SID and session from the current machine and process, then passes it to
 * AuditTrailManager.AddEvent, which queues it only while loaded. The worker drains the whole queue
 * in batches; before each batch the target manager rereads the configured targets, creates or
 * disposes target objects to match, then delivers each event to every target its product and
 * category select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Security.Principal;
using Zalmevik.Garratia;
using System.Diagnostics;
using AuditTrail.Properties;
using DirectoryServices = Zalmevik.Garratia.DirectoryServices;

using System.Timers;
namespace Zalmevik.DirectAudit.AuditTrail
{
    /// <summary>
    /// One event's fields, ready for a target to send; the property setters normalize caller input,
    /// so the values read back differ from what was passed in whenever the caller gave an empty
    /// host, user, SID or session.
    /// </summary>
    internal class AuditTrailEventData
    {
        /// <summary>
        /// Variable to hold the event Product Name
        /// </summary>
        string m_productName;
        /// <summary>
        /// The Category name of the event
        /// </summary>
        string m_category;

        /// <summary>
        /// The event id in the event text file
        /// </summary>
        int m_eventID;

        /// <summary>
        /// The parameter specified in the eventid text file
        /// </summary>
        Object[] m_parameters;

        /// <summary>
        /// Session, host, SID and user are filled by their setters, which fall back to the current
        /// process, machine or Windows identity when the caller passes null or empty.
        /// </summary>
        string m_Session;
        string m_Host;
        string m_UserSid;
        string m_User;

        string m_EventName;

        // Keep upn cached to compare with the sent out values from last collect
        static Dictionary<string, KeyValuePair<string, DateTime>> m_UserUPNCache = new Dictionary<string, KeyValuePair<string, DateTime>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Minutes a cached UPN stays valid in m_UserUPNCache; read once from Helper.ADCacheTTL
        /// when the type is first used.
        /// </summary>
        static int m_adCacheTTL;
        public static string DnsHostName;
        public static string ComputerName;
        static AuditTrailEventData()
        {
            // Resolving the empty host name returns the local machine's own entry; the lower-cased
            // name becomes the domain part of UPNs built for local accounts in GetUserName.
            DnsHostName = System.Net.Dns.GetHostEntry(string.Empty).HostName.ToLower();
            // Compared with the domain part of an account name in GetUserName to recognize local
            // accounts.
            ComputerName = Environment.MachineName;
            m_adCacheTTL = Helper.ADCacheTTL;
        }
        public String Product
        {
            get { return m_productName; }
            set { m_productName = value; }
        }

        public String Category
        {
            get { return m_category; }
            set { m_category = value; }
        }


        public int EventId
        {
            get { return m_eventID; }
            set { m_eventID = value; }
        }

        public Object[] Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }

        /// <summary>
        /// The constructor overwrites this default with the caller's timestamp; the short
        /// CreateEvent overload passes DateTime.UtcNow.
        /// </summary>
        private DateTime m_timestamp = DateTime.Now;

        public DateTime TimeStamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        public String Host
        {
            get
            {

                return m_Host.ToLower();
            }
            set
            {
                // An empty or null host is replaced by the name resolved for "localhost"; a
                // resolution error escapes the constructor and AddAuditTrailEvent turns it into a
                // Failed result.
                m_Host = String.IsNullOrEmpty(value) ? System.Net.Dns.GetHostEntry("localhost").HostName : value;
            }
        }
        public String User
        {
            get { return m_User.ToLower(); }
            set
            {
                m_User = value;
                // With no user given, the current Windows identity's name and SID are converted to
                // a UPN; on failure the error is logged and the value passed in is kept. A name
                // with no '@' is treated as an account name and converted by GetUpn, which finds
                // the SID itself.
                if (String.IsNullOrEmpty(value))
                {
                    try
                    {
                        using (System.Security.Principal.WindowsIdentity current = System.Security.Principal.WindowsIdentity.GetCurrent())
                        {
                            m_User = GetUpn(current.Name, current.User);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error("Failed to convert user name to UPN format. {0}", e.Message);
                    }
                }
                else if (!value.Contains("@"))
                {
                    // Name is not in UPN format so convert it to UPN.
                    m_User = GetUpn(value, null);
                }
            }
        }

        public String UserSid
        {
            get { return m_UserSid; }
            set
            {
                m_UserSid = value;
                try
                {
                    if (String.IsNullOrEmpty(m_UserSid))
                    {
                        // Empty SID falls back to the SID string of the current Windows identity;
                        // any exception is swallowed and the empty value kept.
                        m_UserSid = WindowsIdentity.GetCurrent().User.Value.ToString();
                    }
                }
                catch (Exception) { }
            }
        }

        public String Session
        {
            get { return m_Session; }

            set
            {
                m_Session = value;
                // Empty session falls back to the current process's Windows session id, formatted
                // as a decimal string.
                m_Session = String.IsNullOrEmpty(m_Session) ? Convert.ToString(Process.GetCurrentProcess().SessionId) : m_Session;
            }
        }

        public String EventName
        {
            get
            {
                return m_EventName;
            }
            set
            {
                m_EventName = value;
                m_EventName = m_EventName ?? "";
            }
        }
        
        public int ProcessID
        {
            get
            {
                // Queried on every read; targets read it on the worker thread of the same process,
                // so it is the id of the process that raised the event.
                return Process.GetCurrentProcess().Id; 
            }
        } 

        /// <summary>
        /// Because the setters do the normalizing, building an instance can run DNS, Windows
        /// identity and directory lookups on the caller's thread before the event is queued.
        /// </summary>
        public AuditTrailEventData(string productName, string category, int eventID, DateTime datetime, string host, string user, string userSid, string session, params object[] parameters)
        {
            Product = productName;
            EventId = eventID;
            Category = category;
            Parameters = parameters;
            TimeStamp = datetime;
            Host = host;
            User = user;
            UserSid = userSid;
            Session = session;
        }

        /// <summary>
        /// Cache lookup keyed by account name, case-insensitively; an entry is stale once its
        /// stored UTC time plus m_adCacheTTL minutes has passed, e.g. with a TTL of 30 an entry
        /// stored at 10:00 is refreshed on a call at 10:31. The lock covers only dictionary access,
        /// not the directory lookup, so two threads can resolve the same name at once and the later
        /// write wins.
        /// </summary>
        private static string GetUpn(string samName, SecurityIdentifier sid)
        {
            KeyValuePair<string, DateTime> upnAndTs;

            bool cached;
            lock (m_UserUPNCache)
            {
                cached = m_UserUPNCache.TryGetValue(samName, out upnAndTs);
            }

            if (!cached || upnAndTs.Value.AddMinutes(m_adCacheTTL) < DateTime.UtcNow)
            {
                Log.Verbose("UPN unavailable in cache for SAM name {0} or cache has expired.", samName);
                try
                {
                    // Without a SID the account name is first translated to one through NTAccount;
                    // a translation or lookup error skips the cache update.
                    upnAndTs = new KeyValuePair<string, DateTime>(GetUserName(sid ?? (SecurityIdentifier)new NTAccount(samName).Translate(typeof(SecurityIdentifier))), DateTime.UtcNow);
                    lock (m_UserUPNCache)
                    {
                        m_UserUPNCache[samName] = upnAndTs;
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Failed to convert non-UPN format user name to UPN format. {0}", e.Message);
                }
            }
            else
            {
                Log.Verbose("Returning cached UPN {0} for SAM name {1}.", (upnAndTs.Key ?? string.Empty), samName);
            }

            // A failed refresh of an expired entry returns the old cached UPN; a failure with
            // nothing cached returns the input name unchanged.
            return upnAndTs.Key ?? samName;
        }

        /// <summary>
        /// Resolves a SID to a user name: SID to account name; if that is empty, the SID string is
        /// returned. Otherwise a directory UPN translation is tried; if it yields nothing, an
        /// account with no domain or whose domain equals ComputerName gets user@DnsHostName, and
        /// any other account tries ToUpn and then ToImplicitUpn. An exception during translation
        /// returns the account name.
        /// </summary>
        public static string GetUserName(SecurityIdentifier sid)
        {
            string userName;
            string samName = DirectoryServices.NameFormats.GetAccountName(sid);

            Log.Trace("Converting user name {0} to UPN format.", samName);
            if (!String.IsNullOrEmpty(samName))
            {
                try
                {
                    string upn = DirectoryServices.NameFormats.TranslateName(samName, DirectoryServices.NameFormats.ExtendedNameFormat.NameSamCompatible, DirectoryServices.NameFormats.ExtendedNameFormat.NameUserPrincipal);
                    if (!String.IsNullOrEmpty(upn))
                    {
                        userName = upn;
                    }
                    else
                    {
                        DirectoryServices.SamName name = new DirectoryServices.SamName(samName);
                        if (null == name.Domain ||
                            name.Domain.Equals(ComputerName, System.StringComparison.OrdinalIgnoreCase))
                        {
                            userName = SafeFormat.Format("{0}@{1}", name.User, DnsHostName);
                        }
                        else
                        {
                            Log.Verbose("Missing UPN for SAM name: {0}", name);
                            userName = name.ToUpn(sid);
                            if (String.IsNullOrEmpty(userName))
                            {
                                Log.Verbose("Trying to get name from other forests  : {0}", name);
                                userName = name.ToImplicitUpn(sid);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Failed to translate account name to upn: {0}", e);
                    userName = samName;
                }

            }
            else
            {
                userName = sid.ToString();
            }

            return userName;
        }
        
    }



    /// <summary>
    /// This class handles queuing up a series of events to be logged and tells a 
    /// separate category of targets to save the events.
    /// </summary>
    internal class AuditTrailEventManager
    {
        /// <summary>
        /// The queue and also the monitor used for Wait and PulseAll; m_Stop is read and written
        /// only while holding it.
        /// </summary>
        private List<AuditTrailEventData> m_EventsList = new List<AuditTrailEventData>();

        AuditTrailTargetManager m_AuditTrailTargetManager;

        Thread m_EventThread;

        bool m_Stop;


        /// <summary>
        /// The worker starts before SetAuditTrailTargetManager runs, but it touches the target
        /// manager only after an event is queued, and AuditTrailManager.AddEvent accepts events
        /// only once Initialized is set, which happens after the target manager is assigned.
        /// </summary>
        public AuditTrailEventManager()
        {
            m_EventThread = new Thread(this.ProcessEvents);
            // A background thread does not keep the process alive if Unload is never called.
            m_EventThread.IsBackground = true;
            m_EventThread.Start();
        }

        public void SetAuditTrailTargetManager(AuditTrailTargetManager manager)
        {
            m_AuditTrailTargetManager = manager;
        }

        public void Stop()
        {
            lock (m_EventsList)
            {
                m_Stop = true;
                Monitor.PulseAll(m_EventsList);
            }

            // Waits at most five seconds for the worker to deliver its final batch; the Join
            // result is not checked.
            m_EventThread.Join(5000);
        }

        /// <summary>
        /// Returns false once Stop has run, which AuditTrailEvent reports as Failed.
        /// </summary>
        public bool AddEvent(AuditTrailEventData eventObject)
        {
            lock (m_EventsList)
            {
                if (m_Stop == false)
                {
                    m_EventsList.Add(eventObject);
                    Monitor.PulseAll(m_EventsList);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on the worker thread. After a stop, GetEvents still hands over whatever was queued
        /// and returns false, so that last batch is delivered before the loop exits.
        /// </summary>
        private void ProcessEvents()
        {
            List<AuditTrailEventData> events = new List<AuditTrailEventData>();
            bool work;
            do
            {
                work = this.GetEvents(events);
                if (events.Count > 0)
                {
                   m_AuditTrailTargetManager.ProcessEvents(events);
                }

                // The same list is reused for every batch.
                events.Clear();
            } while (work);
        }

        private bool GetEvents(List<AuditTrailEventData> eventList)
        {
            lock (m_EventsList)
            {
                // Looped because PulseAll can wake the thread when nothing is queued and stopping
                // is not requested.
                while (!m_Stop && m_EventsList.Count == 0)
                {
                    Monitor.Wait(m_EventsList);
                }

                // Takes the whole queue in one step, keeping arrival order; events added while
                // this batch is delivered form the next batch.
                eventList.AddRange(m_EventsList);
                m_EventsList.Clear();
                return !m_Stop;
            }
        }
    }

	
    /// <summary>
    /// This class manages the events and the targets. 
    /// </summary>
    internal class AuditTrailManager
    {
        /// <summary>
        /// Guards creation in Load, Unload and AddEvent, so no event is queued on an instance that
        /// is being stopped.
        /// </summary>
        private static object m_lockObject = new Object();
        private static AuditTrailManager m_AuditTrailManager = null;
        
        /// <summary>
        /// The object to handle the event processing
        /// </summary>
        private AuditTrailEventManager m_AuditTrailEventManager;

        /// <summary>
        /// this is used to manage the target for audit trail
        /// </summary>
        private AuditTrailTargetManager m_AuditTrailTargetManager = new AuditTrailTargetManager();
        
        
        private AuditTrailManager()
        {
        
            InitializeLogging();
            m_AuditTrailEventManager = new AuditTrailEventManager();
            m_AuditTrailEventManager.SetAuditTrailTargetManager(m_AuditTrailTargetManager);
            m_Initialized = true;
        }
        private bool m_Initialized;
        public bool Initialized
        {
            get { return m_Initialized; }
        }
  
        
        public AuditTrailEventManager TrailEventManager
        {
            get { return m_AuditTrailEventManager; }
        }
        
        public AuditTrailEventManager AuditTrailEventManager
        {
            get { return m_AuditTrailEventManager; }
        }

        /// <summary>
        /// Initialized is cleared first so AddEvent refuses new events; the queue is stopped before
        /// the targets so its last batch still reaches live targets.
        /// </summary>
        public void Stop()
        {
            m_Initialized = false;
            Log.Verbose("Stopping the AuditTrailManager");
          
            if (m_AuditTrailEventManager != null)
                m_AuditTrailEventManager.Stop();
            
            m_AuditTrailEventManager = null;
            m_AuditTrailTargetManager.Stop();
        }

        /// <summary>
        /// Double-checked creation: once an instance exists the call returns true without locking;
        /// an exception from the constructor propagates to the caller and leaves no instance.
        /// </summary>
        public static bool Load()
        {
            
            if (m_AuditTrailManager == null)
            {
                lock (m_lockObject)
                {
                    if (m_AuditTrailManager == null)
                    {
                        m_AuditTrailManager = new AuditTrailManager();
                    }

                    return m_AuditTrailManager.Initialized;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Holds the same lock as AddEvent, so concurrent AddEvent calls wait until the queue and
        /// targets are stopped and then return false; a later Load creates a new instance.
        /// </summary>
        public static void Unload()
        {
            lock (m_lockObject)
            {
                Log.Verbose("Unloading the Event manager");
                if (m_AuditTrailManager != null)
                {
                    m_AuditTrailManager.Stop();
                    m_AuditTrailManager = null;
                }
            }
        }
        
        /// <summary>
        /// Returns false when the manager is not loaded, has been unloaded, or its queue has
        /// stopped.
        /// </summary>
        public static bool AddEvent(AuditTrailEventData objectEventObject)
        {

            lock (m_lockObject)
            {
                if (m_AuditTrailManager != null && m_AuditTrailManager.Initialized)
                {
                    return m_AuditTrailManager.TrailEventManager.AddEvent(objectEventObject);
                }
            }
            return false;
        }

        /// <summary>
        /// Must be run at least once per process
        /// </summary>
        void InitializeLogging()
        {
            // Runs only when Log has no listeners yet, so an existing logging setup in the host
            // process is kept. Turning off AssertUiEnabled stops a failed Debug assertion from
            // showing a message box.
            if (Log.Listeners.Count == 0)
            {
                foreach(TraceListener tl in System.Diagnostics.Debug.Listeners)
                {
                    if (tl is DefaultTraceListener )
                    {
                        ((DefaultTraceListener)tl).AssertUiEnabled = false;
                    }
                }

                GlobalDebugTraceListener listener = new GlobalDebugTraceListener("AuditTrail", "ZALMEVIK_DIRECTAUDIT");
                Log.Listeners.Add(listener);
               
                Log.LoggingLevel = Helper.LoggingLevel;
                
            }
            Log.Verbose("AuditTrail is started. ");
        }
    }

    /// <summary>
    /// This class handles the asynchronous handling of the events
    /// </summary>
    internal class AuditTrailEvent
    {
        string m_ProductName = string.Empty;
        string m_CategoryName = string.Empty;

        /// <summary>
        /// Conductor for adding the event to the Queue
        /// </summary>
        /// <param name="product"></param>
        /// <param name="category"></param>
        public AuditTrailEvent(string product, string category)
        {
            m_ProductName = product;
            m_CategoryName = category;
        }

        /// <summary>
        /// Returns AuditTrailResult.Success (0) only when the event was queued, not delivered.
        /// Failed (1) covers an empty product or category, an exception while building the event
        /// data, and a manager that is not loaded.
        /// </summary>
        public int AddAuditTrailEvent(int eventID, DateTime timestamp, string host, string user, string userSid, string session, params object[] parameters)
        {
            int retVal = AuditTrailResult.Failed;
            try
            {
                if (string.IsNullOrEmpty(m_ProductName) || string.IsNullOrEmpty(m_CategoryName))
                { return retVal; }

                if (AuditTrailManager.AddEvent(new AuditTrailEventData(m_ProductName, m_CategoryName, eventID, timestamp, host, user, userSid, session, parameters)))
                   retVal =  AuditTrailResult.Success; 
            }
            catch (Exception e)
            {
                Log.Error("Error  adding event {0}", e.Message);
            }
            
            return retVal;
        }
    }

    /// <summary>
    /// This class manages the targets.
    /// </summary>
    internal class AuditTrailTargetManager
    {
        /// <summary>
        /// At most one live target object per target type; guarded by lockObj because the worker
        /// thread delivers through it while Stop may dispose it.
        /// </summary>
        private Dictionary<AuditTrailTargetType, AuditTrailTarget> m_TargetList = new Dictionary<AuditTrailTargetType, AuditTrailTarget>();
        object lockObj = new object();

        /// <summary>
        /// Manage the changes in target list. this is because the Agent can change the target list on the fly
        /// </summary>
        private class Targets
        {
            /// <summary>
            /// Maps a "product.category" key, or the AUDITTRAIL_TARGETS default key, to a bitmask
            /// of target types; lockObj lets the whole map be swapped while it is read.
            /// </summary>
            object lockObj = new object();

            public Targets()
            {

            } 
            public void SetNewtargets(Dictionary<string, UInt32> target)
            {
                lock (lockObj)
                {
                    // Stores the caller's dictionary reference as the new map.
                    currentTarget = target;
                }
            }

            public UInt32 GetCombinedTarget()
            {
                UInt32 combinedTrarget = 0;
                lock (lockObj)
                {
                    // ORs every mask together, e.g. entries with masks 1 and 2 combine to 3, so
                    // every type any entry needs is created.
                    combinedTrarget = currentTarget.Aggregate(combinedTrarget, (current, u) => current | u.Value);
                }
                return combinedTrarget;
            }

            /// <summary>
            /// Lookup order: exact "product.category" key, then the default entry, then 0, which
            /// selects no target.
            /// </summary>
            public UInt32 GetTargetforEvent(string product, string category)
            {
                UInt32 ret = 0;
                string targetEvent = product + '.' + category;
                lock (lockObj)
                {
                    if (currentTarget.ContainsKey(targetEvent))
                    {
                        ret = currentTarget[targetEvent];
                    }
                    else if (currentTarget.ContainsKey(RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS))
                    {
                        ret = currentTarget[RegistrySchema.AUDITTRAILSETTINGS.AUDITTRAIL_TARGETS];
                    }
                }
                return ret;
            }
            Dictionary<string, UInt32> currentTarget = new Dictionary<string, uint>();
        }

        Targets m_target = new Targets();

        /// <summary>
        /// A one-shot timer: Restart reports whether the previous interval had elapsed and rearms
        /// it.
        /// </summary>
        private class IntervalTimer
        {
            private System.Timers.Timer m_aTimer;
            object lockObj = new object();
            /// <summary>
            /// Starts true so the first Restart reports expired.
            /// </summary>
            bool m_expired = true;
            public IntervalTimer(int interval)
            {
                m_aTimer = new System.Timers.Timer(interval);
                // Hook up the Elapsed event for the timer. 
                m_aTimer.AutoReset = false;
                m_aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            }

            private void OnTimedEvent(object source, ElapsedEventArgs e)
            {
                lock (lockObj)
                {
                    m_expired = true;
                    m_aTimer.Enabled = false;
                }
            }
            /// <summary>
            /// restart the timer and return the expiry so taht listners can act accordingly.
            /// </summary>
            /// <returns></returns>
            public bool Restart()
            {
                bool retVal = false;
                lock (lockObj)
                {
                    retVal = m_expired;
                    m_expired = false;
                    m_aTimer.Enabled = true;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Reconciles live targets with the new configuration: each type whose bit is in the
        /// combined mask gets created if absent, and each type whose bit is clear is removed and
        /// disposed.
        /// </summary>
        private void UpdateAuditTrailTargets(Dictionary<string, UInt32> targetList)
        {
            m_target.SetNewtargets(targetList);
            UInt32 combinedTarget = m_target.GetCombinedTarget();
            Log.Information("Upadating targets . Target {0}", combinedTarget);
            foreach (AuditTrailTargetType targetType in Enum.GetValues(typeof(AuditTrailTargetType)))
            {
                try
                {
                    lock (lockObj)
                    {
                        // Each enum value is used as a bit flag in the mask.
                        if ((combinedTarget & (UInt32)targetType) > 0)
                        {
                            //Check if the target object is created.
                            //If it is, do not create again.
                            if (!m_TargetList.ContainsKey(targetType))
                            {
                                AuditTrailTarget target = CreateTarget(targetType);
                                // CreateTarget returns null for an unknown type; nothing is
                                // stored, so creation is tried again on the next batch.
                                if (target != null)
                                {
                                    m_TargetList[targetType] = target;
                                }
                            }
                        }
                        else
                        {
                            if (m_TargetList.ContainsKey(targetType))
                            {
                                AuditTrailTarget current = m_TargetList[targetType];
                                // Removed from the map before Dispose, so no later delivery
                                // reaches a disposed target.
                                m_TargetList.Remove(targetType);
                                current.Dispose();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Caught per type, so one failing target does not stop the others from being
                    // updated.
                    Log.Error("Error creating target {0}, Error:  {1}", targetType, e);
                }
            }
        }

        private AuditTrailTarget CreateTarget(AuditTrailTargetType targetType)
        {
            if (targetType == AuditTrailTargetType.Auditdb)
            {
                return new AuditTrailTargetDb();
            }
            else if (targetType == AuditTrailTargetType.EventsViewer)
            {
                return new AuditTrailTargetEventViewer();
            }

            Log.Error("Error unknown target type {0} ", targetType);
            return null;
        }


        /// <summary>
        /// Rereads the configuration before every batch; if that fails, delivery uses the targets
        /// from the previous batch. Always returns true.
        /// </summary>
        public bool ProcessEvents(List<AuditTrailEventData> events)
        {

            try
            {
                Dictionary<string, UInt32> newTargetList = Helper.GetTargets();
                UpdateAuditTrailTargets(newTargetList);
            }
            catch (Exception e)
            {
                Log.Error("Problem updating the Targets {0}", e);
            }

           

            lock (lockObj)
            {
                foreach (AuditTrailEventData eventObject in events)
                {
                    foreach (AuditTrailTargetType targetType in m_TargetList.Keys)
                    {
                        UInt32 targetDecided = m_target.GetTargetforEvent(eventObject.Product, eventObject.Category);

                        // Delivers only when the target type's bit is set in the event's mask,
                        // e.g. with a mask of 3 a type valued 2 passes because 2 & 3 == 2; a mask
                        // of 0 sends the event nowhere. The bool from ProcessEvent is ignored.
                        if ((targetType & (AuditTrailTargetType)targetDecided) == targetType)
                        {
                            m_TargetList[targetType].ProcessEvent(eventObject);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Disposes every target under the lock, so no batch can be delivering at the same time.
        /// </summary>
        public void Stop()
        {
            Log.Verbose("Stopping the AuditTargetManager");
            lock (lockObj)
            {
                foreach (AuditTrailTargetType targetCategory in m_TargetList.Keys)
                {
                    Log.Verbose("Stopping the  Target  {0} ", targetCategory.ToString());
                    m_TargetList[targetCategory].Dispose();
                }
                m_TargetList.Clear();
            }
        }

        public int GetTragetCounts()
        {
            lock (lockObj)
            {
                return m_TargetList.Count;
            }
        }
    }


    /// <summary>
    /// Contract for an event destination: ProcessEvent reports whether the event was sent, and
    /// Dispose releases its resources; the flags are for subclasses to track connection and
    /// disposal.
    /// </summary>
    internal abstract class AuditTrailTarget : IDisposable
    {
        protected bool m_Initialized;
        public bool Initialized
        {
            get { return m_Initialized; }
            set { m_Initialized = value; }
        }
        protected bool m_Disposed;

        public abstract bool ProcessEvent(AuditTrailEventData eventObject);

        public abstract void Dispose();

    }

    /// <summary>
    /// The protocol version AuditTrailTargetDb sends in its version exchange with the agent.
    /// </summary>
    class Version
    {
        public static int version = 1;
        public Version()
        { 
        
        }

    
    }
}
