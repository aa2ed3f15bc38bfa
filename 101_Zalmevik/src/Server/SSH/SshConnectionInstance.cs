/*
 * Relays one terminal session between a remote client and an SSH slave session, with sequence
 * ordering, heartbeats and an optional scripted login. Client input enters through
 * IncomingClientData, is queued in a producer-consumer, put back in sequence order under
 * m_recvLock in IncomingClientDataAsync and passed to the slave through SendDataToUnix. Slave
 * output comes back through SendDataToClient, which numbers each chunk and sends it over a SignalR
 * hub proxy with one retry policy, or over cloud RPC with another. A one-shot timer re-arms itself
 * after each run to send heartbeats and to detect dead sessions and lost client packets. The
 * terminal shell starts only once the slave has no more continuation requests, and a supplied
 * script then runs on the thread pool while client input is discarded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.ProxySignalR;
using Zalmevik.Dravonex.Core;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Util;
using Zalmevik.Server.Audit;
using Zalmevik.Server.Common;
using Zalmevik.Server.Common.Infrastructure;
using Zalmevik.Server.Interface;
using Jint;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Zalmevik.Proxy.NetIO;

namespace Zalmevik.Server.SSH
{
    /// <summary>
    /// Each instance owns one SlaveSession and is known to Service by m_clientIdentity, which
    /// AnnounceClose and AnnounceDisconnect use to remove it.
    /// </summary>
    internal class SshConnectionInstance : IRemoteClient, IProtocolJumpDetails, ISshSession
    {
        /// <summary>
        ///     Logger.
        /// </summary>
        private SessionLogger Logger;

        /// <summary>
        ///     Default size of the outgoing message buffer.
        /// </summary>
        internal const int DefaultOutgoingBufferSize = 32 * 1024;

        /// <summary>
        ///     Default retry count.
        /// </summary>
        internal const int DefaultRetryCount = 30;

        /// <summary>
        ///     Default minimum backoff time.
        /// </summary>
        internal const int DefaultMinBackoffInMs = 5;

        /// <summary>
        ///     Default maximum backoff time.
        /// </summary>
        internal const int DefaultMaxBackoffInMs = 200;

        /// <summary>
        ///     Default delta backoff time.
        /// </summary>
        internal const int DefaultDeltaBackoffInMs = 10;

        /// <summary>
        ///     Default authentication timeout time.
        /// </summary>
        internal const int DefaultAuthTimeoutInSec = 300;

        /// <summary>
        ///     Default authentication timeout time.
        /// </summary>
        internal static readonly TimeSpan DefaultAuthTimeout = TimeSpan.FromSeconds(DefaultAuthTimeoutInSec);

        /// <summary>
        ///     SSH Proxy version, incremented when there is a backwards-incompatible update.
        /// </summary>
        private const int c_sshProxyVersion = 2;

        /// <summary>
        ///     The actual session instance.
        /// </summary>
        private SlaveSession m_slave;

        /// <summary>
        ///     The unique identity of the client.
        /// </summary>
        private readonly string m_clientIdentity;

        /// <summary>
        ///     The last time that the session instance was used.
        /// </summary>
        private DateTime m_lastUse = DateTime.UtcNow;

        /// <summary>
        ///     The time that the session was created.
        /// </summary>
        private DateTime m_created = DateTime.UtcNow;

        /// <summary>
        /// Holds (bytes, sequence number) pairs queued by IncomingClientData; the constructor binds
        /// IncomingClientDataAsync as its consumer, and Close stops it.
        /// </summary>
        private readonly AsyncProducerConsumer<Tuple<byte[], int>> m_incomingData;

        private readonly string m_sessionGuid;
        private readonly ISshAuditSession m_sshAuditSession;

        /// <summary>
        /// Outgoing chunk counter, post-incremented in SendDataToClient, so the first chunk sent to
        /// the client carries 0.
        /// </summary>
        private int m_sequence;

        private JumpSessionDescription m_desc;

        /// <summary>
        /// Set in the constructor: NotStarted when no audit session is passed, otherwise Started,
        /// with DASessionId copied from it.
        /// </summary>
        public AuditState AuditState { get; set; }

        public string DASessionId { get; set; }

        public DateTime Started => m_created;
        public DateTime LastUsed => m_lastUse;

        private string m_loggedUser;
        /// <summary>
        /// The lock lets the timer thread read this value while HeartBeat and the incoming-data
        /// consumer write it from other threads.
        /// </summary>
        private readonly object m_lastIncomingSigRLock = new object();
        /// <summary>
        /// Starts at creation time, so DroppedMessageDetector does not see a new session as silent
        /// before the client has sent anything.
        /// </summary>
        private DateTime m_lastIncomingSigR = DateTime.UtcNow;
        DateTime LastIncomingSigR
        {
            get
            {
                lock (m_lastIncomingSigRLock)
                {
                    return m_lastIncomingSigR;
                }
            }
            set
            {
                lock (m_lastIncomingSigRLock)
                {
                    m_lastIncomingSigR = value;
                }
            }
        }

        private readonly object m_lastOutgoingSigRLock = new object();
        /// <summary>
        /// Updated after each completed send to the client; HeartBeatTimerFunc skips its heartbeat
        /// while this is recent.
        /// </summary>
        private DateTime m_lastOutgoingSigR = DateTime.UtcNow;
        DateTime LastOutgoingSigR
        {
            get
            {
                lock (m_lastOutgoingSigRLock)
                {
                    return m_lastOutgoingSigR;
                }
            }
            set
            {
                lock (m_lastOutgoingSigRLock)
                {
                    m_lastOutgoingSigR = value;
                }
            }
        }

        /// <summary>
        /// Formatted with the invariant culture, so the digits do not depend on the server's
        /// locale.
        /// </summary>
        public static string GetSshProxyVersion()
        {
            return c_sshProxyVersion.ToString(CultureInfo.InvariantCulture);
        }

        public JumpSessionDescription Description
        {
            get
            {
                return m_desc;
            }
            private set
            {
                m_desc = value;
            }
        }

        /// <summary>
        /// Prefers the Username taken from the script arguments, falls back to the description's
        /// user name, and returns null if there is neither.
        /// </summary>
        public string LoggedUser
        {
            get
            {
                if (!string.IsNullOrEmpty(m_loggedUser))
                {
                    return m_loggedUser;
                }
                if (null != m_desc)
                {
                    return m_desc.UserName;
                }
                return null;
            }
        }

        public string SessionIdentity
        {
            get
            {
                return m_clientIdentity;
            }
        }

        public ISshAuditSession SshAuditSession => m_sshAuditSession;

        /// <summary>
        /// Called for each heartbeat from the client; the refreshed time is what
        /// DroppedMessageDetector uses to decide whether the session is still alive.
        /// </summary>
        public void HeartBeat()
        {
            LastIncomingSigR = DateTime.UtcNow;
            Logger.DebugFormat("TermHeartBeat received from client {0} at {1}", SessionIdentity, LastIncomingSigR);
        }

        /// <summary>
        /// Maximum number of out-of-order packets held in m_packetBag before HandleDropped runs;
        /// zero or less turns this count check off.
        /// </summary>
        private int m_droppedPacketThreshold;
        private TimeSpan m_sendTimeout;
        private bool m_continueOnDropped;
        private bool m_fastForwardOnDropped;
        private bool m_closed;
        private int m_heartBeatTimeSecs;
        private Timer m_heartBeatTimer;
        /// <summary>
        /// Seconds a missing expected packet may be waited for; the constructor replaces this
        /// initial 5 with the option value, defaulting to 120.
        /// </summary>
        private int m_droppedPacketThresholdTime = 5;

        /// <summary>
        /// Timing tick count at which the expected packet was first found missing; 0 means no drop
        /// timer is running.
        /// </summary>
        private long m_droppingTimerStart = 0;

        private SshRetryPolicy m_sshRetrySignalRpolicy;
        private SshRetryPolicy m_sshRetryRpcpolicy;

        /// <summary>
        /// Non-null while the slave needs another response before the shell can start; its Prompt
        /// and EchoResponse are reported by GetSessionDetails.
        /// </summary>
        private ContinuationRequest m_continuationRequest;
        private Func<SlaveSession, Dictionary<string, string>> m_envVarFunc;

        //for ReboTyper
        private Expector2 m_expect;
        private AsyncStream m_astrm;
        /// <summary>
        /// True from construction with a script until AutoExec ends; meanwhile client input is
        /// discarded and slave output is also written to m_astrm for the Expector.
        /// </summary>
        private bool m_autoexec;
        private string m_script;
        private Dictionary<string, object> m_args;
        SSHConnectionCloseReason m_closeReason;

        private string m_cloudUser;

        //global packet order state
        private int m_nextPacketSequenceNumber = 1;
        /// <summary>
        /// Packets that arrived ahead of m_nextPacketSequenceNumber, kept as (sequence, text) until
        /// the gap before them is filled or skipped.
        /// </summary>
        private readonly List<Tuple<int, string>> m_packetBag = new List<Tuple<int, string>>();
        private readonly object m_recvLock = new object();

        /// <summary>
        /// Each of the two steps has its own try, so a failed heartbeat still lets dropped-packet
        /// detection run. The timer is one-shot, so it is re-armed at the end and the next run
        /// starts a full heartbeat period after this one finishes, without overlapping it.
        /// </summary>
        public void HeartBeatTimerFunc(object state)
        {
            try
            {
                var now = DateTime.UtcNow;
                // With heartBeatTime 5: a send 3 s ago gives 3 + 1 = 4 < 5, so the heartbeat is
                // skipped; a send 4.5 s ago gives 5.5, so a heartbeat is sent.
                if (now - LastOutgoingSigR + TimeSpan.FromSeconds(1) < TimeSpan.FromSeconds(m_heartBeatTimeSecs))
                {
                    Logger.DebugFormat("HeartBeatTimeFunc - skipping heartbeat because a message has been recently sent");
                }
                else
                {
                    Logger.DebugFormat("HeartBeatTimeFunc - calling SendHeartBeatToClient at {0}", now);
                    SendHeartBeatToClient();
                }
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Unable to send hearbeat to client: {0}", ex);
            }
            Logger.DebugFormat("HeartBeatTimeFunc - done with SendHeartBeatToClient");
            try
            {
                Logger.DebugFormat("HeartBeatTimeFunc - calling DroppedMessageDetector");
                DroppedMessageDetector();
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Unable to check heartbeat from client: {0}", ex);
            }
            Logger.DebugFormat("HeartBeatTimeFunc - done with DroppedMessageDetector");
            try
            {
                // Once Close or an Announce method has disposed the timer, Change throws
                // ObjectDisposedException, and that ends the heartbeat loop.
                m_heartBeatTimer.Change(m_heartBeatTimeSecs * 1000, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                Logger.DebugFormat("HeartBeatTimer disposed.");
            }
            Logger.DebugFormat("HeartBeatTimeFunc - done");
        }

        /// <summary>
        /// The order matters: the logger and fields are set first, then options and retry policies
        /// are read, the slave is created and started, the timer is armed, and the shell starts
        /// only if no continuation is pending.
        /// </summary>
        public SshConnectionInstance(
            string identity,
            JumpSessionDescription desc,
            string sessionGuid,
            ISshAuditSession sshAuditSession,
            string cloudUser,
            string script,
            Dictionary<string, object> args,
            bool enableMfa,
            Func<SlaveSession, Dictionary<string, string>> envVarFunc
            )
        {
            Logger = SessionLogger.GetSessionLogger("CloudClient", identity);
            m_closeReason = SSHConnectionCloseReason.Disconnected;
            m_clientIdentity = identity;
            Description = desc;
            m_sessionGuid = sessionGuid;
            m_sshAuditSession = sshAuditSession;
            m_cloudUser = cloudUser;
            m_incomingData = new AsyncProducerConsumer<Tuple<byte[], int>>(
                "ssh", IncomingClientDataAsync);

            m_envVarFunc = envVarFunc;

            // A non-empty script turns on scripted execution with a stream and Expector2 that
            // receive the slave output.
            if (!string.IsNullOrEmpty(script))
            {
                m_astrm = new AsyncStream();
                m_expect = new Expector2(m_astrm, m => { Logger.Debug(m); });
                m_autoexec = true;
                m_script = script;
                m_args = args;
                // When a script is given, args must contain a "Username" entry; otherwise this
                // indexer throws and the instance is not constructed.
                m_loggedUser = args["Username"].ToString();
            }

            // Each tunable comes from the description's protocol options with the default shown;
            // the times are in seconds except for the backoff values, which are in milliseconds.
            m_droppedPacketThreshold = Description.ProtocolOptions.Get<int>("droppedPacketThreshold", 100);
            m_continueOnDropped = Description.ProtocolOptions.Get<bool>("continueOnDropped", true);
            m_fastForwardOnDropped = Description.ProtocolOptions.Get<bool>("useFastForwardOnDrop", true);
            m_heartBeatTimeSecs = Description.ProtocolOptions.Get<int>("heartBeatTime", 5);
            m_sendTimeout = TimeSpan.FromSeconds(Description.ProtocolOptions.Get<int>("sendTimeout", 3));
            m_droppedPacketThresholdTime = Description.ProtocolOptions.Get<int>("droppedPacketThresholdTime", 120);
            var outgoingBufferSize = Description.ProtocolOptions.Get<int>("outgoingBufferSize", DefaultOutgoingBufferSize);
            var retryCount = Description.ProtocolOptions.Get<int>("retryCount", DefaultRetryCount);
            var minBackoffInMs = Description.ProtocolOptions.Get<int>("minBackoffInMs", DefaultMinBackoffInMs);
            var maxBackoffInMs = Description.ProtocolOptions.Get<int>("maxBackoffInMs", DefaultMaxBackoffInMs);
            var deltaBackoffInMs = Description.ProtocolOptions.Get<int>("deltaBackoffInMs", DefaultDeltaBackoffInMs);
            var authTimeout = TimeSpan.FromSeconds(Description.ProtocolOptions.Get<int>("authTimeoutInSec", DefaultAuthTimeoutInSec));
            Logger.DebugFormat("SshConnectionInstance: retryCount={0}, minBackoffInMs={1}, maxBackoffInMs={2}, deltaBackoffInMs={3}, UsingDualHubs={4}",
                retryCount, minBackoffInMs, maxBackoffInMs, deltaBackoffInMs, HubManager.UsingDualHubs);
            // Sends over SignalR retry up to retryCount times (default 30), while RPC calls use
            // the Ssh.RpcRetryCount setting (default 3); both use the same backoff values.
            m_sshRetrySignalRpolicy = new SshRetryPolicy(retryCount, TimeSpan.FromMilliseconds(minBackoffInMs),
                TimeSpan.FromMilliseconds(maxBackoffInMs), TimeSpan.FromMilliseconds(deltaBackoffInMs), identity);
            m_sshRetryRpcpolicy = new SshRetryPolicy(Settings.GetInt("Ssh.RpcRetryCount", 3),
                    TimeSpan.FromMilliseconds(minBackoffInMs), TimeSpan.FromMilliseconds(maxBackoffInMs),
                    TimeSpan.FromMilliseconds(deltaBackoffInMs), identity);

            
            // The slave receives this instance and calls back into SendDataToClient and the other
            // Send methods with its output.
            m_slave = new SlaveSession(this, sshAuditSession, identity, desc, enableMfa, outgoingBufferSize, authTimeout);

            // A non-null result means authentication needs more input, which the client supplies
            // through SendContinuationResponse.
            m_continuationRequest = m_slave.Start();
            if (sshAuditSession == null)
            {
                AuditState = AuditState.NotStarted;
            }
            else
            {
                AuditState = AuditState.Started;
                DASessionId = sshAuditSession.SessionId;
            }

            // First fires after heartBeatTime seconds; the Infinite period makes it one-shot, and
            // HeartBeatTimerFunc re-arms it.
            m_heartBeatTimer = new Timer(HeartBeatTimerFunc, null, m_heartBeatTimeSecs * 1000, Timeout.Infinite);

            // Start Echo immediately if we do not have any continue request to start with.
            if (m_continuationRequest == null)
            {
                // Without an environment function the shell is started with a null dictionary.
                var dict = m_envVarFunc == null ? null : m_envVarFunc(m_slave);
                m_slave.StartTermShell(dict);
                RunAutoExec();
            }
        }

        /// <summary>
        /// Each response may produce another request, so the client calls this repeatedly; only
        /// when the slave returns null do the shell and the script start. Clearing the field first
        /// means that if Continue throws, no stale prompt is reported.
        /// </summary>
        public void SendContinuationResponse(string response)
        {
            m_continuationRequest = null;
            m_continuationRequest = m_slave.Continue(response);
            if (m_continuationRequest != null)
            {
                Logger.DebugFormat("Continuation needed: {0}", m_continuationRequest.ToString());
            }
            else
            {
                Logger.DebugFormat("Auth completed");
                var dict = m_envVarFunc == null ? null : m_envVarFunc(m_slave);
                m_slave.StartTermShell(dict);
                RunAutoExec();
            }

        }

        /// <summary>
        ///     Closes the session with the specified reason.
        /// </summary>
        /// <param name="reason">Reason for closing the session.</param>
        public void Close(SSHConnectionCloseReason reason)
        {
            // This stops the timer, the input queue and the slave, but it does not set m_closed or
            // notify the cloud; AnnounceClose does that.
            Logger.DebugFormat("Close({0})", reason);
            if (m_heartBeatTimer != null)
            {
                m_heartBeatTimer.Dispose();
            }
            SetLastUseTime();
            m_closeReason = reason;
            m_incomingData.Stop();
            m_slave.Close();

            if (m_autoexec)
            {
                m_astrm?.Dispose();
            }

            Logger.DebugFormat("Closed");
        }

        /// <summary>
        ///     Resizes the session.
        /// </summary>
        /// <param name="newHeight">New height.</param>
        /// <param name="newWidth">New width.</param>
        public void Resize(int newHeight, int newWidth)
        {
            // The description is updated as well, so GetSessionDetails reports the new size.
            SetLastUseTime();
            Description.Height = newHeight;
            Description.Width = newWidth;
            m_slave.Resize(newHeight, newWidth);
        }

        /// <summary>
        /// The script is queued to the thread pool, so the constructor or SendContinuationResponse
        /// returns without waiting for it to finish.
        /// </summary>
        public void RunAutoExec()
        {
            if (m_autoexec)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    AutoExec(m_script, m_args);
                });
            }
        }

        /// <summary>
        /// While a script runs, client keystrokes are discarded rather than held, but the sequence
        /// numbers still advance, so they are not replayed later.
        /// </summary>
        public void SendDataToUnix(byte[] data)
        {
            if (!m_autoexec)
            {
                m_slave.Send(data);
            }
        }

        /// <summary>
        /// Writes to the log4net logger named "Expect", which AutoExec sets as the Expector's log
        /// output.
        /// </summary>
        private void traceForExpect(string m)
        {
            var logName = "Expect";
            var logger = log4net.LogManager.GetLogger(logName);
            logger.Debug(m);
        }

        /// <summary>
        /// Exposed to scripts as their trace function and writes to the log4net logger named
        /// "AutoExec".
        /// </summary>
        private void trace(string m)
        {
            var logName = "AutoExec";
            var logger = log4net.LogManager.GetLogger(logName);
            logger.Debug(m);
        }

        /// <summary>
        /// Takes the include-script map and the shared dependencies out of args, sets up a Jint
        /// engine with the session, the arguments and a result object, and runs the script. It logs
        /// a proxy login event when the script asks for one, and closes the session with Error on
        /// any failure. m_autoexec is cleared whether the script succeeded or failed, and that
        /// turns client input back on.
        /// </summary>
        private void AutoExec(string script, Dictionary<string, object> args)
        {
            Logger.Debug("Running AutoExec script...");
            try
            {
                //Initialize loggers namespaces -- if they haven't already been init'd, they should be.
                log4net.LogManager.GetLogger("Expect").Debug("Expect logger created");
                log4net.LogManager.GetLogger("AutoExec").Debug("AutoExec logger created");

                //get include scripts
                Dictionary<string, string> includeScripts = new Dictionary<string, string>();
                string includeScriptsKey = RTScriptHelper.ConnectorPluginArgs.multiScript.ToString();
                if (args.ContainsKey(includeScriptsKey))
                {
                    // The entry must be a string holding a JSON object that maps names to script
                    // text; a value of another type throws here, and the catch below closes the
                    // session. The key is then removed, so the script does not see it in Args.
                    includeScripts = JsonConvert.DeserializeObject<Dictionary<string, string>>((string)args[includeScriptsKey]);
                    args.Remove(includeScriptsKey);
                }

                //get dependencies params
                Dictionary<string, object> paramsDependencies = new Dictionary<string, object>();
                string paramsDependenciesKey = RTScriptHelper.ConnectorPluginArgs.sharedDependencies.ToString();
                if (args.ContainsKey(paramsDependenciesKey))
                {
                    // Each deserialized pair becomes a global script variable in the loop further
                    // down.
                    paramsDependencies = JsonConvert.DeserializeObject<Dictionary<string, object>>((string)args[paramsDependenciesKey]);
                    args.Remove(paramsDependenciesKey);
                }

                //setup trace for Expect lib
                m_expect.Logger = m => { traceForExpect(m); };

                //setup js scripting
                var jint = new JintEngine();
                jint.DisableSecurity();
                jint.AllowClr = false;
                jint.SetFunction("trace", new Action<string>(trace));
                // include runs only scripts named in the multiScript map, in the same engine;
                // unknown names are ignored without error.
                Action<string> include = (path) =>
                {
                    if (includeScripts.ContainsKey(path))
                    {
                        jint.Run(includeScripts[path]);
                    }
                };
                jint.SetFunction("include", include);
                // parameters
                RTResult result = new RTResult();
                // Scripts drive the terminal through "Session", which wraps the slave and the
                // Expector fed by SendDataToClient.
                RoboTyperWrapper robotyper_lib = new RoboTyperWrapper(m_slave, m_expect);
                jint.SetParameter("Session", robotyper_lib);
                jint.SetParameter("Args", args);
                jint.SetParameter("Result", result);
                foreach (var pair in paramsDependencies)
                {
                    jint.SetParameter(pair.Key, pair.Value);
                }
                // Caps how many statements the engine will run for this script.
                jint.MaxStatements = 1000000;
                // run
                jint.Run(script);

                // Should we log a proxy login event?
                if (result.UseProxyAccount)
                {
                    var data = new DataEntity()
                        .Set(SessionEvent.eventType, "ProxyLogin")
                        .Set(SessionEvent.accountId, m_desc.AccountID)
                        .Set(SessionEvent.hostId, m_desc.HostID)
                        .Set(SessionEvent.cloudUser, m_cloudUser)
                        .Set(SessionEvent.message, result.Message)
                        .Set(SessionEvent.isLoginValid, result.Success)
                        .Set(SessionEvent.username, m_desc.UserName)
                        .Set(SessionEvent.hostName, m_desc.HostName)
                        .Set(SessionEvent.serviceId, m_desc.HostID)
                        .Set(SessionEvent.serviceUri, m_desc.Host)
                        .Set(SessionEvent.protocol, JumpType.SSH.ToString())
                        .Set(SessionEvent.sessionGuid, m_sessionGuid);
                    this.SendEventDataToHub(data);
                }

                // A failed result is turned into an exception so that it takes the same catch path
                // and closes the session with Error.
                if (!result.Success)
                {
                    // if failed, bring down the ssh connection
                    throw new Exception(result.Message);
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Failed to run AutoExec script");
                Logger.Debug(ex);
                Close(SSHConnectionCloseReason.Error);
            }
            // Reached after both success and failure.
            m_autoexec = false;
        }

        /// <summary>
        /// A missing hub connection only logs a warning; the details are still built, and with an
        /// empty connection id both identity strings become "&lt;ProxyGuid&gt;|".
        /// </summary>
        public SessionDetails GetSessionDetails()
        {
            if (string.IsNullOrEmpty(HubManager.ConnectionId()))
            {
                Logger.WarnFormat("sigR proxy connection is null");
            }
            var details = new SessionDetails
            {
                ProxyVersion = SshConnectionInstance.GetSshProxyVersion(),
                LoggedUser = LoggedUser,
                LastUse = LastUsed,
                CloudUser = m_cloudUser,
                Descriptor = Description,
                SessionGuid = m_sessionGuid,
                AuditId = DASessionId,
                AuditState = AuditState,
                Started = Started,
                ConnectionID = m_clientIdentity,
                ProxyIdentity = string.Format("{0}|{1}", Settings.ProxyGuid, HubManager.ConnectionId()),
                ContinuationPrompt = m_continuationRequest == null ? null : m_continuationRequest.Prompt,
                EchoContinuationResponse = m_continuationRequest == null ? false : m_continuationRequest.EchoResponse,
                SessionIdentity = string.Format("{0}|{1}", Settings.ProxyGuid, HubManager.ConnectionId()),
            };
            Logger.DebugFormat("Session identity: {0}", details.SessionIdentity);
            return details;
        }

        /// <summary>
        ///     Callback used by slave session to send data to client.
        /// </summary>
        public void SendDataToClient(byte[] data)
        {
            // A null chunk returns before any state changes, so it takes no sequence number.
            if (data == null) return;
            SetLastUseTime();

            if (m_autoexec)
            {
                // The chunk is also sent to the client below; the copy only lets Expector2 match
                // output while the script runs.
                m_astrm.Write(data, 0, data.Length);
            }

            var str = Encoding.UTF8.GetString(data);
            // The number is taken once, before the retry wrappers, so each retry of this chunk
            // reuses the same sequence value.
            var seq = m_sequence++;
            Logger.DebugFormat("unix -> js: {0} (size={1})", seq, data.Length);

            var lint = LintBall.Build("SSH");
            lint.Get("SendToClient/Bytes", Lint.Style.Counter).Deposit(data.Length);

            lint.Get("SendToClient").Drop(() =>
            {
                var sw = Stopwatch.StartNew();

                IHubProxy hubProxy = null;
                // A null hub proxy, whether from configuration or from HubManager, makes this
                // chunk go through RPC; SignalR carries the decoded text, while RPC carries the
                // raw bytes.
                if (Service.Config != null && Service.Config.UseSignalR)
                {
                    hubProxy = HubManager.GetHubProxyOutgoing("SshTermHub");
                    if (null == hubProxy)
                    {
                        Logger.WarnFormat("Unexpectedly got null sigR proxy connection, fallback to RPC");
                    }
                }

                if (null != hubProxy)
                {
                    m_sshRetrySignalRpolicy.ExecuteAction(() =>
                    {
                        Logger.DebugFormat("unix -> js(B): {0} (size={1})", seq, data.Length);
                        lint.Get("SendToClient/SignalR").Drop(() => 
                        hubProxy.Invoke<int>("DataFromUnix", m_clientIdentity, str, seq));
                    });
                }
                else
                {
                    m_sshRetryRpcpolicy.ExecuteAction(() =>
                    {
                        Logger.DebugFormat("unix -> js(C): {0} (size={1})", seq, data.Length);
                        lint.Get("SendToClient/Rpc").Drop(() => ServiceCallHelper.ExecuteCloudRpc<ISshProxyToCloud>(channel =>
                        {
                            channel.SshDataToTerminal(m_clientIdentity, data, seq);
                        }));
                    });
                }
                var elapedMs = sw.ElapsedMilliseconds;
                // Reached only when the send call returns, and it postpones the next heartbeat in
                // HeartBeatTimerFunc.
                LastOutgoingSigR = DateTime.UtcNow;
                Logger.DebugFormat("unix -> js(D): {0} (size={1}) - elapedMs={2} DONE.", seq, data.Length, elapedMs);
            });
        }

        /// <summary>
        /// Sends a session event over cloud RPC with the RPC retry policy, with no SignalR path;
        /// AutoExec uses it for proxy login events.
        /// </summary>
        public void SendEventDataToHub(DataEntity dataEntity)
        {
            var lint = LintBall.Build("SSH");
            lint.Get("SendEventDataToHub/Bytes", Lint.Style.Counter).Deposit();

            lint.Get("SendEventDataToHub").Drop(() =>
            {
                m_sshRetryRpcpolicy.ExecuteAction(() => lint.Get("SendEventDataToHub/Rpc").Drop(() => ServiceCallHelper.ExecuteCloudRpc<IPVToCloud>(channel =>
                {
                    channel.LogSessionEvent(dataEntity);
                })));
            });
        }

        /// <summary>
        ///     Callback used by slave session to send exit status to client.
        /// </summary>
        public void SendExitStatusToClient(int exitStatus)
        {
        }

        /// <summary>
        ///     Callback used by slave session to send EOF to client.
        /// </summary>
        public void SendEofToClient()
        {
        }

        /// <summary>
        ///     Callback used by slave session to send channel close to client.
        /// </summary>
        public void SendChannelCloseToClient()
        {
        }

        /// <summary>
        /// Uses SignalR when it is configured and a hub proxy is returned, otherwise cloud RPC.
        /// With SyncSend the timer thread waits and failures reach HeartBeatTimerFunc's catch;
        /// without it, a continuation logs the elapsed time and the result, and catches the
        /// exception from a faulted task.
        /// </summary>
        public void SendHeartBeatToClient()
        {
            IHubProxy hubProxy = null;
            if (Service.Config != null && Service.Config.UseSignalR)
            {
                hubProxy = HubManager.GetHubProxyOutgoing("SshTermHub");
            }

            if (null != hubProxy)
            {
                if (HubManager.SyncSend)
                {
                    hubProxy.Invoke<bool>("HeartBeatFromUnix", m_clientIdentity).Wait();
                }
                else
                {
                    Logger.DebugFormat("AsyncHeartbeat Before");
                    Stopwatch taskCompletionStopwatch = Stopwatch.StartNew();
                    var resultTask = hubProxy.Invoke<bool>("HeartBeatFromUnix", m_clientIdentity);
                    resultTask.ContinueWith((completedeTask) =>
                    {
                        taskCompletionStopwatch.Stop();
                        var elapsedMs = taskCompletionStopwatch.ElapsedMilliseconds;
                        Logger.DebugFormat("AsyncHeartbeat After: {0}, {1}, {2}, {3}, {4}", elapsedMs, resultTask.Id, resultTask.IsCompleted, resultTask.IsFaulted, resultTask.IsCanceled);
                        try
                        {
                            var result = completedeTask.Result;
                            Logger.DebugFormat("AsyncHeartbeat Result: {0}", result);
                        }
                        catch (Exception ex)
                        {
                            Logger.DebugFormat("AsyncHeartbeat Exception: {0}", ex);
                        }
                    });
                }
            }
            else
            {
                ServiceCallHelper.ExecuteCloudRpc<ISshProxyToCloud>(
                    channel => { channel.SshHeartBeatToTerminal(m_clientIdentity); });
            }
        }

        /// <summary>
        /// Queued so that the timer callback that detects a dead session does not run Close, which
        /// disposes that same timer, inline. The Error reason set by Close is the one AnnounceClose
        /// reports.
        /// </summary>
        private void AsyncDisconnect()
        {
            Threading.QueueUserWorkItem(() =>
            {
                try
                {
                    Logger.DebugFormat("Effecting disconnect for client {0}", this.SessionIdentity);
                    Close(SSHConnectionCloseReason.Error);
                    AnnounceClose();
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Unexpected exception during queued disconnect: {0}", ex);
                }
            }, "SshConnectionInstanceAsyncDisconnect");
        }
        /// <summary>
        /// The text decoded in IncomingClientDataAsync is encoded back to UTF-8 bytes for the
        /// slave.
        /// </summary>
        private void HandleIncomingClientPacket(string packet)
        {
            SendDataToUnix(Encoding.UTF8.GetBytes(packet));
        }

        /// <summary>
        /// Runs only with m_packetBag non-empty, because DroppedMessageDetector calls it only in
        /// that branch and the fast-forward search reads element 0. Example with fast-forward:
        /// expected 5 and queued {9, 7, 8}, so the expected number becomes 7; the queued packets
        /// are delivered when the next incoming packet runs the drain loop.
        /// </summary>
        private void HandleDropped()
        {
            lock (m_recvLock)
            {
                if (m_continueOnDropped)
                {
                    if (m_fastForwardOnDropped)
                    {
                        var smallestIdx = 0;
                        for (var i = 1; i < m_packetBag.Count; i++)
                        {
                            if (m_packetBag[i].Item1 < m_packetBag[smallestIdx].Item1)
                            {
                                smallestIdx = i;
                            }
                        }
                        Logger.DebugFormat("Fast forwarding to smallest received seq #: {0}", m_packetBag[smallestIdx].Item1);
                        m_nextPacketSequenceNumber = m_packetBag[smallestIdx].Item1;
                        return;
                    }
                    Logger.DebugFormat("Advancing expected value by one to {0}", m_nextPacketSequenceNumber + 1);
                    // Without fast-forward, only the single missing number is skipped; with
                    // expected 5 the next expected becomes 6.
                    m_nextPacketSequenceNumber++;
                    return;
                }
                Logger.WarnFormat("Closing connection, continue on dropped is disabled");
                // Continue-on-dropped is off, so the session closes with Error; the cloud is not
                // notified here.
                Close(SSHConnectionCloseReason.Error);
            }
        }

        /// <summary>
        /// Called on each timer run. It disconnects a silent client, applies the queued-packet
        /// limit, and otherwise starts, checks or resets a timer for the missing expected packet.
        /// </summary>
        private void DroppedMessageDetector()
        {
            var now = DateTime.UtcNow;
            var lastSig = LastIncomingSigR;
            var d = now - lastSig;
            // Arbitrary
            if (d > TimeSpan.FromSeconds(m_heartBeatTimeSecs * 9))
            {
                Logger.DebugFormat("Last sigr message was seen at {0} ago, considering this session dead, queuing disconnect for client {1}. now={2}, lastIncomingSigR={3}", d, SessionIdentity, now, lastSig);
                AsyncDisconnect();
            }
            else if (m_packetBag.Any())
            {
                // Example with the default of 100: a 101st queued packet makes the expected packet
                // count as dropped.
                if (m_droppedPacketThreshold > 0 && m_packetBag.Count > m_droppedPacketThreshold)
                {
                    Logger.DebugFormat("Dropped packet threshold of {0} hit, expecting {1} but have {2} queued packets",
                        m_droppedPacketThreshold, m_nextPacketSequenceNumber, m_packetBag.Count);
                    HandleDropped();
                    return;
                }
                // The expected number can already be in the bag after a fast-forward, until the
                // next incoming packet drains it.
                object item = null;
                lock (m_recvLock)
                {
                    item = m_packetBag
                    .Find((Tuple<int, string> packet) =>
                    {
                        return packet.Item1 == m_nextPacketSequenceNumber;
                    });
                }

                // Missing item
                if (item == null)
                {
                    // The first miss only starts the timer, so a gap is judged at the next run,
                    // one heartbeat period later.
                    if (m_droppingTimerStart > 0)
                    {
                        // Ticks are converted to milliseconds and then divided to get seconds; for
                        // example, 130000 ms gives 130, which exceeds the default of 120 s.
                        var age = Timing.TicksToMs(Timing.Now() - m_droppingTimerStart) / 1000;
                        Logger.DebugFormat("Drop timer already running for {0} ms", age);
                        if (age > m_droppedPacketThresholdTime)
                        {
                            Logger.DebugFormat("Threshold of {0} seconds hit, considering message dropped", m_droppedPacketThresholdTime);
                            m_droppingTimerStart = 0;
                            HandleDropped();
                            return;
                        }
                    }
                    else
                    {
                        m_droppingTimerStart = Timing.Now();
                        Logger.DebugFormat("Starting drop timer: {0}", m_droppingTimerStart);
                        return;
                    }
                }
                else
                {
                    // All clear
                    if (m_droppingTimerStart > 0)
                    {
                        Logger.DebugFormat("Resetting drop timer - all clear");
                    }
                    // The expected packet is present, so any running drop timer is reset.
                    m_droppingTimerStart = 0;
                }
            }
        }

        /// <summary>
        ///     Callback used by the incoming cloud rpc to send data to instance.
        /// </summary>
        public void IncomingClientData(byte[] data, int sequenceNumber)
        {
            Logger.DebugFormat("js -> unix, queueing {0}", sequenceNumber);
            m_incomingData.Produce(Tuple.Create(data, sequenceNumber));
        }

        /// <summary>
        /// Under m_recvLock it refreshes the activity times, drops stale numbers, delivers or
        /// queues the packet, then drains every queued packet that has become next. Example: with 3
        /// expected and 5 and 4 queued, the arrival of 3 sends 3, 4 and 5 in that order and leaves
        /// 6 expected.
        /// </summary>
        private void IncomingClientDataAsync(Tuple<byte[], int> dataPacket)
        {
            var data = dataPacket.Item1;
            var sequenceNumber = dataPacket.Item2;
            var str = Encoding.UTF8.GetString(data);
            Logger.DebugFormat("js -> unix, {0}", sequenceNumber);

            lock (m_recvLock)
            {
                SetLastUseTime();
                LastIncomingSigR = DateTime.UtcNow;

                // Numbers below the expected one have already been delivered or skipped, so late
                // repeats are discarded.
                if (sequenceNumber < m_nextPacketSequenceNumber)
                {
                    Logger.DebugFormat("js -> unix: {0} -> Old packet - dropped", sequenceNumber);
                    return;
                }

                if (m_nextPacketSequenceNumber == sequenceNumber)
                {
                    Logger.DebugFormat("js -> unix: sending {0}", sequenceNumber);
                    HandleIncomingClientPacket(str);
                    Logger.DebugFormat("js -> unix: {0} sent", sequenceNumber);
                    m_nextPacketSequenceNumber++;
                }
                else
                {
                    Logger.DebugFormat("QUEUE js -> unix: {0}", sequenceNumber);
                    m_packetBag.Add(Tuple.Create(sequenceNumber, str));
                }
                Tuple<int, string> packetOfInterest = null;
                // The loop repeats because each delivery may make another queued packet the next
                // in line.
                do
                {
                    packetOfInterest =
                        m_packetBag.Find((Tuple<int, string> item) => item.Item1 == m_nextPacketSequenceNumber);
                    if (null != packetOfInterest)
                    {
                        m_packetBag.Remove(packetOfInterest);
                        Logger.DebugFormat("DEQUEUE js -> unix: {0}", packetOfInterest.Item1);
                        m_nextPacketSequenceNumber++;
                        HandleIncomingClientPacket(packetOfInterest.Item2);
                    }
                } while (null != packetOfInterest);
            }
        }

        /// <summary>
        ///     Callback used to close the channel without an active connection to the server.
        /// </summary>
        public void AnnounceClose()
        {
            if (m_closed)
            {
                //Already closed once
                return;
            }
            m_closed = true;
            Logger.DebugFormat("AnnounceClose()");
            if (m_heartBeatTimer != null)
            {
                m_heartBeatTimer.Dispose();
            }
            ServiceCallHelper.ExecuteCloudRpc<ISshProxyToCloud>(channel => channel.SshDisconnect(m_clientIdentity, m_closeReason));
            Service.TryRemoveSession(m_clientIdentity);
        }
        /// <summary>
        ///     Callback used to close the channel without an active connection to the server.
        /// </summary>
        public void AnnounceDisconnect()
        {
            if (m_closed)
            {
                // Already closed once
                return;
            }
            m_closed = true;
            Logger.DebugFormat("AnnounceDisconnect()");
            if (m_heartBeatTimer != null)
            {
                m_heartBeatTimer.Dispose();
            }
            if (SshRpcService.IsShuttingDown)
            {
                ServiceCallHelper.ExecuteCloudRpc<ISshProxyToCloud>(channel => channel.SshDisconnect(m_clientIdentity, m_closeReason));
            }
            Service.TryRemoveSession(m_clientIdentity);
        }

        /// <summary>
        /// Recorded in UTC and exposed as LastUsed, which GetSessionDetails reports as LastUse.
        /// </summary>
        private void SetLastUseTime()
        {
            m_lastUse = DateTime.UtcNow;
        }
    }
}
