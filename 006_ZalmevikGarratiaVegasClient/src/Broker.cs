using System;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using Zalmevik.Garratia.Vegas.Common;

namespace Zalmevik.Garratia.Vegas.Client
{
    /// <summary>
    ///     Provides all the support needed to connect to the Server,
    ///     spool DirectAudit messages, send application messages, and open
    ///     communication channels with other modules.
    /// </summary>
    /// <example>
    ///    var binder = new Binder(
    ///        new[] { Vegas.ServerEndpointListEntry.Create("server.example.com", 0, "") },
    ///        new byte[] { 0x05, 0xDE, 0xAD, 0xBE, 0xEF });
    ///    var client = = new Broker(binder, @"C:\ProgramData\Zalmevik\Core\audit");
    ///    client.Start();
    ///    
    ///    client.SendApplicationMessage(MemoryWriter.FromBytes(new byte[] { 0x02, 0x00 }).GetBytes());
    ///    client.Stop();
    /// </example>
    public class Broker
    {
        static readonly TimeSpan DEFAULT_FORCE_REBIND_INTERVAL = TimeSpan.FromHours(2);
        /// <summary>
        /// -1 ms equals Timeout.Infinite, so by default there is no limit on waiting for a reply.
        /// </summary>
        static readonly TimeSpan DEFAULT_READ_TIMEOUT = TimeSpan.FromMilliseconds(Timeout.Infinite);
        static readonly string CLOUD_KEY = "Cloud";
        static readonly string BINDING_INTERVAL_VALUE = "DirectAuditBindingInterval";
        readonly ReaderWriterLock m_rebindLock = new ReaderWriterLock();
        TimeSpan m_forceRebindInterval;
        readonly object m_vegasSessionMutex = new object();
        VegasSession m_vegasSession;
        ServiceEndpoint m_currentBinding;
        Timer m_bindingTimer, m_rebindTimer;
        TimeSpan m_replyTimeout;
        int BINDING_INTERVAL = (int)TimeSpan.FromMinutes(2).TotalSeconds;

        readonly TimeSpan m_controlChannelTimeout;
        bool m_forceRebind;
        readonly string m_spoolDirectoryPath;
        readonly IBinder m_binder;
        private Boolean m_bindInProgress;
        private readonly object m_bindInProgressMutex = new object();
        private bool m_stopped;
        readonly Dictionary<Guid, DespoolNotificationDelegate> m_callbacks = new Dictionary<Guid, DespoolNotificationDelegate>();
        readonly Random m_random = new Random();
        DeSpooler m_despooler;

        /// <summary>
        /// Constructs a new, unstarted Client
        /// </summary>
        /// <param name="binder">The binder that will provide the server connection.</param>
        /// <param name="spoolDirectoryPath">The name of a directory where DirectAudit messages will be spooled if they can't
        ///  be sent to the server.</param>
        public Broker(IBinder binder, string spoolDirectoryPath) : this(binder, spoolDirectoryPath, DEFAULT_FORCE_REBIND_INTERVAL)
        {
        }

        /// <summary>
        /// Constructs a new, unstarted Client
        /// </summary>
        /// <param name="binder">The binder that will provide the server connection.</param>
        /// <param name="spoolDirectoryPath">The name of a directory where DirectAudit messages will be created if they can't
        ///  be sent to the server.</param>
        /// <param name="forceRebindInterval">How often to force a rebind (if a newer one is available) (TimeSpan.Zero never rebinds, default 2 hours)</param>
        public Broker(IBinder binder, string spoolDirectoryPath, TimeSpan forceRebindInterval) : this(binder, spoolDirectoryPath, forceRebindInterval, DEFAULT_READ_TIMEOUT)
        {
        }

        /// <summary>
        /// Constructs a new, unstarted Client
        /// </summary>
        /// <param name="binder">The binder that will provide the server connection.</param>
        /// <param name="spoolDirectoryPath">The name of a directory where DirectAudit messages will be created if they can't
        ///  be sent to the server.</param>
        /// <param name="readTimeout">The maximum time to wait for a reply to readSpool appMsg before giving up.</param>
        /// <param name="forceRebindInterval">How often to force a rebind (if a newer one is available) (TimeSpan.Zero never rebinds, default 2 hours)</param>
        public Broker(IBinder binder, string spoolDirectoryPath, TimeSpan forceRebindInterval, TimeSpan readTimeout) : this(binder, spoolDirectoryPath, forceRebindInterval, readTimeout, Utilities.TimeSpanInfinite)
        {
        }

        /// <summary>
        /// Constructs a new, unstarted Client
        /// </summary>
        /// <param name="binder">The binder that will provide the server connection.</param>
        /// <param name="spoolDirectoryPath">The name of a directory where DirectAudit messages will be created if they can't
        ///  be sent to the server.</param>
        /// <param name="replyTimeout">The maximum time to wait for a reply to readSpool appMsg before giving up.</param>
        /// <param name="forceRebindInterval">How often to force a rebind (if a newer one is available)</param>
        /// <param name="controlChannelTimeout">The time (in seconds) between pings of the control channel.  Zero means no timeout.  Should be 
        ///  greater than one second.</param>
        public Broker(IBinder binder, string spoolDirectoryPath, TimeSpan forceRebindInterval, TimeSpan replyTimeout, TimeSpan controlChannelTimeout)
        {
            m_binder = binder;
            m_spoolDirectoryPath = spoolDirectoryPath;
            m_forceRebindInterval = forceRebindInterval;
            m_replyTimeout = replyTimeout;
            m_controlChannelTimeout = controlChannelTimeout;
            // This also creates missing parent directories and does nothing if the directory
            // already exists.
            Directory.CreateDirectory(spoolDirectoryPath);
        }

        /// <summary>
        /// Constructs a new, unstarted Client that looks for a binding every bindingCheckInterval
        /// (instead of the default 2 minutes).
        /// </summary>
        /// <param name="maxFilesToDespoolInSingleBatch">How many spool files the despooler sends in one pass.</param>
        /// <param name="certificate">The certificate the client authenticates with where it is not joined to AD.</param>
        public Broker(IBinder binder, string spoolDirectoryPath, TimeSpan forceRebindInterval, TimeSpan replyTimeout, TimeSpan controlChannelTimeout,
                      TimeSpan bindingCheckInterval, int maxFilesToDespoolInSingleBatch, byte[] certificate)
            : this(binder, spoolDirectoryPath, forceRebindInterval, replyTimeout, controlChannelTimeout)
        {
            // The interval is cut to whole seconds, so 90.7 seconds becomes 90.
            BINDING_INTERVAL = (int)bindingCheckInterval.TotalSeconds;
            MaxFilesToDespoolInSingleBatch = maxFilesToDespoolInSingleBatch;
            Certificate = certificate;
        }

        public int MaxFilesToDespoolInSingleBatch { get; private set; }

        public byte[] Certificate { get; private set; }

        /// <summary>
        /// Whether this computer is joined to Active Directory.
        /// </summary>
        public bool IsADJoined
        {
            get { return ADForest.IsJoined(); }
        }

        public string SpoolDirectory
        {
            get { return m_spoolDirectoryPath; }
        }

        /// <summary>
        /// A delegate representing a callback when the binding state changes.
        /// </summary>
        /// <param name="binding">The new binding.  Null if a binding can no longer be maintained.</param>
        public delegate void BoundStateChangedHandler(ServiceEndpoint binding);

        /// <summary>
        /// The BoundStateChanged event is called when the bound state changes,
        /// such as when a session has been made or lost.
        /// </summary>
        public event BoundStateChangedHandler BoundStateChanged;

        /// <summary>
        /// Runs the BoundStateChanged event.
        /// </summary>
        /// <param name="binding">the endpoint we are bound to (or null if the bind has been lost)</param>
        void OnBoundStateChanged(ServiceEndpoint binding)
        {
            Log.Verbose("Binding set to '{0}'", binding == null ? "none" : binding.ToString());
            if (BoundStateChanged != null)
            {
                try
                {
                    BoundStateChanged(binding);
                }
                catch (Exception e)
                {
                    Log.Verbose("Problem sending binding event: {0}", e);
                }
            }
        }

        public bool IsBound
        {
            get
            {
                lock (m_vegasSessionMutex)
                {
                    return m_vegasSession != null;
                }
            }
        }

        /// <summary>
        /// Returns true if we are currently bound AND have a session
        /// with our bound server.
        /// </summary>
        public bool Connected
        {
            get
            {
                VegasSession vs;
                lock (m_vegasSessionMutex)
                {
                    if (m_vegasSession == null)
                        return false;
                    vs = m_vegasSession;
                }
                // Ping runs outside the mutex because it may block, and a failed ping can raise
                // Disconnected, which takes the same mutex. The second check sees that result.
                vs.Ping();
                lock (m_vegasSessionMutex)
                {
                    return m_vegasSession != null;
                }
            }
        }

        internal DeSpooler DeSpooler { get { return m_despooler; } }

        /// <summary>
        /// Starts up the Client's communication threads.
        /// </summary>
        public void Start()
        {
            lock (m_bindInProgressMutex)
            {
                m_stopped = false;
            }
            // Due time 0 runs Bind at once. The infinite period makes the timer one-shot; Bind
            // re-arms it in its finally block.
            m_bindingTimer = new Timer(Bind, null, 0, Timeout.Infinite);
            m_rebindTimer = new Timer(Rebind);
            ScheduleRebind();
            m_despooler = new DeSpooler(this);
            m_despooler.ErrorOccurredEvent += ErrorOccurred;
            // Spool files left from an earlier run are reopened at start so their messages can
            // still be sent.
            FindSpoolFiles();
        }

        /// <summary>
        /// Schedules the next possible rebind.  The actual time will be randomized.
        /// </summary>
        void ScheduleRebind()
        {
            // TimeSpan.Zero or a negative interval never arms the rebind timer, so a forced rebind
            // never happens.
            if (m_forceRebindInterval > TimeSpan.Zero)
            {
                var randomFactor = 1d + 0.5d*m_random.NextDouble();
                // The factor lies in [1, 1.5), so the default two hours gives a delay of 2 to 3
                // hours. Spreading the delay keeps many clients from rebinding at the same moment.
                var timespan = TimeSpan.FromMilliseconds((int) (m_forceRebindInterval.TotalMilliseconds*randomFactor));
                Log.Verbose("Next check for rebind will be in {0}", timespan);
                // A period of -1 ms equals Timeout.Infinite, so the timer fires once. Rebind calls
                // this method again to arm the next check.
                m_rebindTimer.Change(timespan, TimeSpan.FromMilliseconds(1).Negate());
            }
        }

        /// <summary>
        /// Shuts down the Client's communication threads, closes the connection, and closes all channels
        /// </summary>
        public void Stop()
        {
            Log.Verbose("Stopping");
            lock (m_bindInProgressMutex)
            {
                // m_stopped is set under the same mutex that Bind's finally block uses to re-arm
                // the timer. After this point Bind can no longer schedule itself again.
                m_stopped = true;
                m_bindingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            m_despooler.Stop();

            m_rebindLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (IsBound)
                {
                    // The upgrade waits until other readers such as senders and Bind have released
                    // the lock, so no caller is still using the session when it is cleared.
                    var cookie = m_rebindLock.UpgradeToWriterLock(Timeout.Infinite);
                    VegasSession vs;
                    try
                    {
                        lock (m_vegasSessionMutex)
                        {
                            vs = m_vegasSession;
                            if (m_vegasSession != null)
                                m_vegasSession = null;
                            m_currentBinding = null;
                        }
                    }
                    finally
                    {
                        m_rebindLock.DowngradeFromWriterLock(ref cookie);
                    }
                    // The session is disposed after the writer lock is given back, so a slow
                    // dispose does not hold off waiting readers.
                    if (vs != null)
                    {
                        vs.Dispose();
                    }
                }
            }
            finally
            {
                m_rebindLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Sends an 'application' message to the Server.  An 'application' message is
        /// one that has no special meaning to the Client but is still to be sent to the Server.
        /// </summary>
        /// <param name="argument">The argument to the SSB, typically massaged
        ///  by a MemoryWriter</param>
        public void SendApplicationMessage(Byte[] argument)
        {
            SendApplicationMessage(argument, Utilities.TimeSpanInfinite);
        }

        /// <summary>
        /// Sends an 'application' message to the Server.  An 'application' message is
        /// one that has no special meaning to the Client but is still to be sent to the Server.
        /// </summary>
        /// <param name="argument">The argument to the SSB, typically massaged
        ///  by a MemoryWriter</param>
        /// <param name="timeout">How long to wait for a reply</param>
        public void SendApplicationMessage(Byte[] argument, TimeSpan timeout)
        {
            // The reader lock lets many sends run at once but keeps TryList and Bind, which take
            // the writer lock, from swapping the session mid-send.
            m_rebindLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VegasSession vs;
                lock (m_vegasSessionMutex)
                {
                    if (m_vegasSession == null)
                    {
                        throw new Exception("client not connected");
                    }

                    // The session is copied out so the send runs without holding the mutex, which
                    // DisconnectedHandler needs.
                    vs = m_vegasSession;
                }

                vs.SendApplicationMessage(argument, timeout);
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to send application message: {0}", e);
                throw;
            }
            finally
            {
                m_rebindLock.ReleaseReaderLock();
            }
        }

        void FindSpoolFiles()
        {
            var matches = DBQ_Manager.GetFiles(m_spoolDirectoryPath);
            foreach (var file in matches)
            {
                var shortName = file.Values[0];

                try
                {
                    // A file that fails to open is logged and skipped, so one bad spool file does
                    // not stop the others from loading.
                    new SpoolQueue(file, this, m_replyTimeout);
                }
                catch (Exception ex)
                {
                    Log.Verbose("Unable to open one of the spool files: {0}* {1}", shortName, ex);
                }
            }
            matches.Clear();
        }

        public void RegisterCallback(Guid moduleGuid, DespoolNotificationDelegate del)
        {
            // Registering the same module GUID again replaces the earlier delegate.
            m_callbacks[moduleGuid] = del;
        }

        internal void Callback(Guid moduleGuid, Byte[] arguments, Byte[] message, MemoryReader reply, Exception ex)
        {
            DespoolNotificationDelegate callback;
            // A module with no registered callback is ignored silently.
            if (m_callbacks.TryGetValue(moduleGuid, out callback))
            {
                callback(arguments, message, (reply == null) ? null : reply.GetRemainingBytes());
            }
        }

        /// <summary>
        /// Opens a channel to another module.  Once this method successfully completes,
        /// the channel will be considered 'open' because writes will be spooled if
        /// they can't be immediately sent to the server.
        /// </summary>
        /// <param name="moduleGuid">The GUID identifying the desired module.  If you only have a name, you can
        ///  use Microsoft.Cfw.CfwToolKit.Hash.Murmur.StringToGuid() to get a GUID from the module name.</param>
        /// <param name="sessionGuid">The session GUID provided by the server in the AuditEvent response
        ///  to the audit event sent to the server.</param>
        /// <param name="arguments">The argument to the SSB, typically massaged into an array
        ///  by a MemoryWriter</param>
        /// <returns>An Async_Channel to the target module</returns>
        public AsyncChannel OpenAsyncChannel(Guid moduleGuid, Guid sessionGuid, Byte[] arguments)
        {
            return new AsyncChannel(this, m_spoolDirectoryPath, moduleGuid, sessionGuid,
                                    arguments, m_replyTimeout);
        }

        /// <summary>
        /// Opens a channel to another module.  Once this method successfully completes,
        /// the channel will be considered 'open' because writes will be spooled if
        /// they can't be immediately sent to the server.
        /// </summary>
        /// <param name="moduleGuid">The GUID identifying the desired module.  If you only have a name, you can
        ///  use Microsoft.Cfw.CfwToolKit.Hash.Murmur.StringToGuid() to get a GUID from the module name.</param>
        /// <param name="arguments">The argument to the SSB, typically massaged into an array
        ///  by a MemoryWriter</param>
        /// <returns>A SyncChannel to the target module</returns>
        public SyncChannel OpenSyncChannel(Guid moduleGuid, Byte[] arguments)
        {
            m_rebindLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VegasSession vs;
                lock (m_vegasSessionMutex)
                {
                    if (m_vegasSession == null)
                    {
                        throw new Exception("client not connected");
                    }

                    vs = m_vegasSession;
                }

                var channel = vs.OpenChannel(new ChannelEndpoint(moduleGuid), arguments);

                return new SyncChannel(this, channel);
            }
            finally
            {
                m_rebindLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Called by the timer when we might want to rebind to a different server.
        /// </summary>
        /// <param name="state"></param>
        internal void Rebind(object state)
        {
            m_rebindLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                lock (m_vegasSessionMutex)
                {
                    if (m_vegasSession != null)
                    {
                        // This only raises a flag. The real rebind happens on the next Bind cycle,
                        // and only when the current server is still listed.
                        m_forceRebind = true;
                    }
                }

                ScheduleRebind();
            }
            finally
            {
                m_rebindLock.ReleaseReaderLock();
            }
        }

        private void Bind(object state)
        {
            Log.Trace("Checking connection");

            try
            {
                lock (m_bindInProgressMutex)
                {
                    // This guard makes sure only one Bind runs at a time. The early return still
                    // passes through the outer finally block, which re-arms the timer.
                    if (m_bindInProgress)
                    {
                        Log.Trace("A Bind operation is already in progress.");
                        return;
                    }
                    else
                    {
                        m_bindInProgress = true;
                    }
                }

                IList<ServiceEndpoint> servers;
                try
                {
                    servers = m_binder.GetServers();
                }
                catch (Exception ex)
                {
                    Log.Verbose("Unable to get list of servers: {0}", ex);
                    // An empty list means the current server will look unconfigured below, so a
                    // failed lookup drops an existing session.
                    servers = new List<ServiceEndpoint>(0);
                }

                bool boundStateChanged = false;
                IList<ServiceEndpoint> possibleServers;

                m_rebindLock.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    ServiceEndpoint currentBinding;
                    lock (m_vegasSessionMutex)
                    {
                        // A stored binding only counts while a session exists, because
                        // DisconnectedHandler clears both together.
                        currentBinding = m_vegasSession != null ? m_currentBinding : null;
                    }
                    if (currentBinding != null)
                    {
                        var currentIsValid = false;
                        possibleServers = new List<ServiceEndpoint>();
                        foreach (var server in servers)
                        {
                            if (currentBinding.HostAndSpnMatches(server))
                            {
                                currentIsValid = true;
                            }
                            else
                            {
                                // The current server is left out, so a forced rebind only tries
                                // other servers. If they all fail, the existing session stays.
                                possibleServers.Add(server);
                            }
                        }

                        if (currentIsValid)
                        {
                            // Returning here still releases the reader lock and re-arms the
                            // binding timer through the finally blocks.
                            if (!m_forceRebind)
                                return;
                            m_forceRebind = false;
                            Log.Trace("Checking to see whether we should rebind this connection");

                            if (possibleServers.Count == 0)
                            {
                                Log.Trace("No other servers are configured.  No rebind possible");
                                return;
                            }
                        }
                        else
                        {
                            Log.Verbose("{0} is no longer configured as a service endpoint", currentBinding);
                            // ReaderWriterLock may give up the reader lock during an upgrade, and
                            // another writer can run first. For that reason the session is read
                            // again under the mutex rather than reused from above.
                            var cookie = m_rebindLock.UpgradeToWriterLock(Timeout.Infinite);
                            VegasSession vegasSession;
                            try
                            {
                                // Despooler channels are closed before the session is removed so
                                // none of them keeps writing to it.
                                m_despooler.CloseChannels();
                                lock (m_vegasSessionMutex)
                                {
                                    vegasSession = m_vegasSession;
                                    if (m_vegasSession != null)
                                    {
                                        // Unsubscribing first means disposing the session does not
                                        // call DisconnectedHandler and raise a second unbound
                                        // event.
                                        m_vegasSession.Disconnected -= DisconnectedHandler;
                                        m_vegasSession = null;
                                    }
                                    m_currentBinding = null;
                                }
                                boundStateChanged = true;
                            }
                            finally
                            {
                                m_rebindLock.DowngradeFromWriterLock(ref cookie);
                            }

                            if (vegasSession != null)
                            {
                                vegasSession.Dispose();
                            }
                        }
                    }
                    else
                    {
                        Log.Trace("There is no connection to a server");
                        possibleServers = servers;
                    }
                }
                finally
                {
                    m_rebindLock.ReleaseReaderLock();
                }

                // The event is raised after all locks are released, so handlers can call back into
                // the Broker without deadlocking.
                if (boundStateChanged)
                    OnBoundStateChanged(null);

                // A random order spreads clients across equal servers. Only the first server that
                // succeeds is used.
                possibleServers = RandomizeList(possibleServers);
                TryList(possibleServers);
            }
            finally
            {
                lock (m_bindInProgressMutex)
                {
                    if (!m_stopped)
                        m_bindingTimer.Change(GetBindingInterval(), Timeout.Infinite);
                    m_bindInProgress = false;
                }
            }
        }

        private int GetBindingInterval()
        {
            // BINDING_INTERVAL is in seconds. The registry value overrides it and is read again on
            // every cycle, so a change takes effect without a restart.
            var interval = BINDING_INTERVAL;
            try
            {
                interval = RegistryReader.GetMachineInt(CLOUD_KEY, BINDING_INTERVAL_VALUE, false, interval);
            }
            catch (Exception e)
            {
                Log.Trace("Exception in GetBindingInterval, Error {0}", e);
            }

            // The timer needs milliseconds. For example, 120 seconds gives 120000.
            return (int)TimeSpan.FromSeconds(interval).TotalMilliseconds;
        }

        /// <summary>
        /// Returns a random permutation of the list provided
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        IList<T> RandomizeList<T>(IList<T> list)
        {
            // The input list is copied so the caller's list, which may belong to the binder, is
            // left unchanged. An empty list gives an empty result.
            var newList = new List<T>(list);

            var result = new List<T>();
            while (newList.Count > 0)
            {
                // Drawing from the remaining items without replacement gives each order an equal
                // chance.
                var index = m_random.Next(newList.Count);
                result.Add(newList[index]);
                newList.RemoveAt(index);
            }

            return result;
        }

        void TryList(IList<ServiceEndpoint> servers)
        {
            foreach (var server in servers)
            {
                try
                {
                    Log.Trace("Attempting bind to {0}", server);
                    var client = new TcpClient();
                    // Connecting and authenticating happen before the writer lock is taken. A slow
                    // or failed server therefore never blocks senders, and the old session stays
                    // in place until a new one is ready.
                    client.Connect(server.Hostname, server.Port);
                    var ssl = new SecureStream(client.GetStream(), false);
                    ssl.AuthenticateAsClient(server.ServicePrincipalName,
                                              SecureStream.Options.AnyRC4 | SecureStream.Options.AnyAES);
                    ssl.WriteDataBlock(new byte[] { 0x02 });
                    m_rebindLock.AcquireWriterLock(Timeout.Infinite);
                    try
                    {
                        Log.Trace("Closing old channels");
                        // Channels tied to the old session are closed before it is replaced.
                        m_despooler.CloseChannels();

                        VegasSession oldVS;
                        lock (m_vegasSessionMutex)
                        {
                            oldVS = m_vegasSession;
                            if (m_vegasSession != null)
                            {
                                Log.Trace("Closing old connection to {0}", m_currentBinding);
                                m_vegasSession.Disconnected -= DisconnectedHandler;
                                m_vegasSession = null;
                                m_currentBinding = null;
                            }
                        }
                        if (oldVS != null)
                        {
                            oldVS.Dispose();
                        }

                        var newVS = new VegasSession(ssl, null, m_controlChannelTimeout);
                        // The handler is attached before Start so a disconnect that happens during
                        // start-up is not missed.
                        newVS.Disconnected += DisconnectedHandler;
                        newVS.Start();
                        newVS.SetRemoteType(RemoteType.Server);

                        // The session and binding are published together under the mutex so
                        // readers never see one without the other.
                        lock (m_vegasSessionMutex)
                        {
                            m_vegasSession = newVS;
                            m_currentBinding = server;
                        }
                        Log.Trace("Bound to {0}", server);
                        // The despooler is woken only once the new session is published, so
                        // spooled messages go out over it.
                        m_despooler.WakeUp();
                    }
                    finally
                    {
                        m_rebindLock.ReleaseWriterLock();
                    }

                    OnBoundStateChanged(m_currentBinding);
                    // The first server that succeeds ends the loop. If every server fails, the
                    // client stays unbound until the next timer cycle.
                    return;
                }
                catch (Exception ex)
                {
                    Log.Trace("Failed to connect to {0}: {1}", server, ex);
                }
            }
        }

        void DisconnectedHandler(VegasSession vegasSession)
        {
            bool broadcast = false;

            lock (m_vegasSessionMutex)
            {
                // The identity check ignores late events from sessions that have already been
                // replaced or disposed.
                if (m_vegasSession == vegasSession)
                {
                    Log.Verbose("VegasSession has disconnected");
                    broadcast = true;
                    m_vegasSession = null;
                    m_currentBinding = null;
                }
            }
            if (broadcast)
            {
                OnBoundStateChanged(null);
            }
        }

        public delegate void ErrorOccurredHandler(string errorMessage);

        public event ErrorOccurredHandler ErrorOccurredEvent;

        internal void ErrorOccurred(string errorMessage)
        {
            // Null or empty messages are dropped and never reach subscribers.
            if (!String.IsNullOrEmpty(errorMessage))
            {
                if (ErrorOccurredEvent != null)
                {
                    ErrorOccurredEvent(errorMessage);
                }
            }
        }

        public const string VEGAS_CLIENT_CATEGORY = "Vegas Client";
        const string VEGAS_CLIENT_CATEGORY_HELP = "Counters for the Vegas Client library";
        public const string VEGAS_CLIENT_PACKET_SIZE = "Average Packet Size";
        const string VEGAS_CLIENT_PACKET_SIZE_HELP = "Average Packet Size";
        public const string VEGAS_CLIENT_PACKETS_PER_SECOND = "Packets Per Second";
        const string VEGAS_CLIENT_PACKETS_PER_SECOND_HELP = "Packets per second";
    }
}
