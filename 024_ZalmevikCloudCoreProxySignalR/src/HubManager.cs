/*
 * Keeps the process's SignalR client connections to the core host: one incoming connection, plus
 * an outgoing one when the settings ask for dual hubs. Connect builds each connection with a
 * client certificate, creates every configured hub proxy on it, starts it synchronously, and
 * stores the connection and its proxies in static fields guarded by s_lockObject. When a
 * connection closes and auto-reconnect is allowed, a queued work item restarts that same
 * connection with growing random delays, then republishes the incoming connection id to the cloud.
 * Disconnect disposes both connections and clears their proxies, and callers fetch proxies through
 * the GetHubProxy methods.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.AspNet.SignalR.Client;
using System.Security.Cryptography.X509Certificates;
using Zalmevik.Dravonex.Core;
using Microsoft.AspNet.SignalR.Client.Http;
using Microsoft.AspNet.SignalR.Client.Transports;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Settings = Zalmevik.Cloud.Core.ProxyLib.Settings;
using System.Threading;
using System.Threading.Tasks;

namespace Zalmevik.Cloud.Core.ProxySignalR
{
    public static class HubManager
    {
        /// <summary>
        /// Serializes Connect, Disconnect and the field swap done after a reconnect, so the
        /// connection fields and proxy maps are changed by one thread at a time.
        /// </summary>
        private static Object s_lockObject = new object();
        private static HubConnection s_hubIncoming = null;
        private static HubConnection s_hubOutgoing = null;
        /// <summary>
        /// Bounds how long one restart attempt waits for Start; the first start in
        /// CreateHubConnection waits without a limit.
        /// </summary>
        readonly static TimeSpan MAX_START_WAITTIME = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Maps hub name to proxy for the incoming connection; it is filled when the connection is
        /// created and emptied by Disconnect. The outgoing map does the same for the outgoing
        /// connection.
        /// </summary>
        private static ConcurrentDictionary<string, IHubProxy> s_hubsIncoming = new ConcurrentDictionary<string, IHubProxy>();
        private static ConcurrentDictionary<string, IHubProxy> s_hubsOutgoing = new ConcurrentDictionary<string, IHubProxy>();
        private enum HubConnectionState { Unknown, Starting, Started }
        /// <summary>
        /// Per-connection restart state; Starting makes further RestartHubConnection calls for that
        /// connection return at once.
        /// </summary>
        private static ConcurrentDictionary<HubConnection, HubConnectionState> s_hubState = new ConcurrentDictionary<HubConnection, HubConnectionState>();
        private static log4net.ILog s_logger = log4net.LogManager.GetLogger("HubManager");
        /// <summary>
        /// Read by the Closed wrapper from OnHubConnectionClosed; when false, a closed connection
        /// is left closed.
        /// </summary>
        private static bool s_allowAutoReconnect = true;
        /// <summary>
        /// True only while Disconnect disposes the connections, so the Error handler skips errors
        /// seen during that disposal.
        /// </summary>
        private static bool s_explicitDisconnectInProgress = false;

        /// <summary>
        /// Both properties read false until settings have been supplied.
        /// </summary>
        public static bool UsingDualHubs { get { return Config.SignalRSettings == null ? false : Config.SignalRSettings.UseDualHubs; } }
        public static bool SyncSend { get { return Config.SignalRSettings == null ? false : Config.SignalRSettings.SyncSend; } }

        /// <summary>
        /// Extension used for both the first start and restarts; the returned task finishes when
        /// the connection has started. The transport comes from Settings.SignalRTransport, parsed
        /// case-insensitively against the TransportType enum, so "longpolling" selects LongPolling.
        /// </summary>
        public static Task Start(this HubConnection hub, string url)
        {
            s_logger.DebugFormat("Connecting to signalr at {0}", url);
            var t = TransportType.Auto;
            if (!String.IsNullOrWhiteSpace(Settings.SignalRTransport))
            {
                // On a failed parse TryParse leaves t at its default, Auto, so an unreadable
                // setting falls back to automatic negotiation.
                if (Enum.TryParse(Settings.SignalRTransport, true, out t))
                    s_logger.InfoFormat("Using SignalR transport type {0}", t);
                else
                    s_logger.WarnFormat("Found SignalR transport type in settings, but could not parse the string {0} to a valid SignalR transport type.", Settings.SignalRTransport);
            }
            var http = new DefaultHttpClient();
            switch (t)
            {
                case TransportType.Auto: return hub.Start();
                case TransportType.LongPolling: return hub.Start(new LongPollingTransport(http));
                case TransportType.Websockets: return hub.Start(new WebSocketTransport(http));
                case TransportType.ServerSentEvents: return hub.Start(new ServerSentEventsTransport(http));
                // ForeverFrame lands here because it has no case of its own, and is started with
                // automatic negotiation.
                default:
                    s_logger.WarnFormat("Unhandled transport type {0}", t.ToString());
                    return hub.Start();
            }
        }

        /// <summary>
        /// Builds, wires and synchronously starts a connection; name is "Incoming" or "Outgoing"
        /// and labels the LintBall keys and the trace logger. Proxies go into the given map before
        /// the start, since the SignalR client takes no new hub proxies once a connection has
        /// started. Returns only after Start completes, blocking the caller.
        /// </summary>
        private static HubConnection CreateHubConnection(ConcurrentDictionary<string, IHubProxy> proxies, string name)
        {
            return
            LintBall.Build("SigR").Get("CreateHubConnection").Drop(
                () =>
                LintBall.Build("SigR").Get("CreateHubConnection/" + name).Drop(
                    () =>
                    {
                        X509Certificate2 cert = null;
                        // A configured certificate wins, loaded with an empty password; otherwise
                        // ServiceCallHelper supplies one.
                        if (Config.SignalRSettings != null && Config.SignalRSettings.SignalRClientCertificate != null)
                        {
                            cert = new X509Certificate2(Config.SignalRSettings.SignalRClientCertificate, string.Empty, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                        }
                        else
                        {
                            cert = ServiceCallHelper.GetClientCertificate();
                        }

                        var coreUri = new Uri(Settings.CoreUrl);
                        // Only the host of CoreUrl is kept: the scheme is forced to https, the
                        // port is dropped, and the path becomes /cert_signalr.
                        var url = string.Format("https://{0}/cert_signalr", coreUri.Host);
                        s_logger.DebugFormat("Creating HubConnection, str={0}", url);
                        // false stops the client from appending its default /signalr path, so the
                        // URL above is used as is.
                        var hub = new HubConnection(url, false);
                        hub.AddClientCertificate(cert);
                        hub.TraceLevel = TraceLevels.Events | TraceLevels.Messages | TraceLevels.StateChanges;
                        hub.TraceWriter = new Log4NetStreamWriter(log4net.LogManager.GetLogger("HubManager." + name));
                        hub.Closed +=
                            () =>
                            {
                                LintBall.Build("SigR").Get("Connection/" + name + "/Closed", Lint.Style.Cavity).Deposit();
                                s_logger.Debug("Closed");
                            };
                        hub.ConnectionSlow +=
                            () =>
                            {
                                LintBall.Build("SigR").Get("Connection/" + name + "/ConnectionSlow", Lint.Style.Cavity).Deposit();
                                s_logger.Warn("ConnectionSlow");
                            };
                        hub.Error += (Exception e) =>
                            {
                                // Errors seen while Disconnect is disposing connections are
                                // neither counted nor logged.
                                if (!s_explicitDisconnectInProgress)
                                {
                                    LintBall.Build("SigR").Get("Connection/" + name + "/Exception", Lint.Style.Cavity).Deposit();
                                    s_logger.ErrorFormat("Exception => {0}", e);
                                }
                            };
                        hub.Reconnected +=
                            () =>
                            {
                                LintBall.Build("SigR").Get("Connection/" + name + "/Reconnected", Lint.Style.Cavity).Deposit();
                                s_logger.Debug("Reconnected");
                            };
                        hub.Reconnecting +=
                            () =>
                            {
                                LintBall.Build("SigR").Get("Connection/" + name + "/Reconnecting", Lint.Style.Cavity).Deposit();
                                s_logger.Debug("Reconnecting...");
                            };
                        // Each transition gets its own counter key; for example, Connected to
                        // Reconnecting gives "StateChange/Connected-Reconnecting".
                        hub.StateChanged += (StateChange change) =>
                            {
                                string changeString = string.Format("{0}-{1}", change.OldState, change.NewState);
                                LintBall.Build("SigR").Get("Connection/" + name + "/StateChange/" + changeString, Lint.Style.Cavity).Deposit();
                                s_logger.DebugFormat("State Change => {0} to {1} - ID: {2}", change.OldState, change.NewState, hub.ConnectionId);
                            };

                        if (Config.SignalRSettings?.SignalRClientHubList != null)
                        foreach (var hubName in Config.SignalRSettings.SignalRClientHubList)
                        {
                            s_logger.DebugFormat("Creating hub proxy for {0}", hubName);
                            // A name listed twice, or already in the map from an earlier
                            // connection, gets a fresh proxy on this connection in place of the
                            // old one.
                            proxies.AddOrUpdate(hubName, hub.CreateHubProxy(hubName), (s, old) => hub.CreateHubProxy(hubName));
                        }

                        s_logger.DebugFormat("Created HubConnection, str={0}", url);

                        LintBall.Build("SigR").Get("Connection/" + name + "/Connect").Drop(() =>
                        {
                            // Blocks with no timeout until the start finishes; Connect holds
                            // s_lockObject during this wait.
                            Start(hub, url).Wait();
                        });
                        s_logger.DebugFormat("Started HubConnection, str={0}", url);
                        return hub;
                    }
                )
            );
        }

        /// <summary>
        /// Runs on a queued work item after a close. The check-and-set under the s_hubState lock
        /// lets only one thread restart a given connection; other calls, and calls made while the
        /// client is connected or reconnecting by itself, return at once. It then retries until a
        /// start succeeds, with no limit on the number of tries.
        /// </summary>
        private static void RestartHubConnection(HubConnection hub)
        {
            s_logger.DebugFormat("Restarting HubConnection");
            lock (s_hubState)
            {
                var state = s_hubState.GetOrAdd(hub, HubConnectionState.Unknown);
                s_logger.DebugFormat("RestartHubConnection - Current state: {0} Hub says: {1}", state, hub.State);
                if (state == HubConnectionState.Starting || (hub.State != ConnectionState.Disconnected))
                {
                    s_logger.DebugFormat("RestartHubConnection - Skipping - another thread is doing this already or hub is connected/reconnecting");
                    return;
                }
                s_hubState[hub] = HubConnectionState.Starting;
            }
            var connected = false;
            var tryNumber = 1;
            while (!connected)
            {
                // Sleep between 15 seconds and 60 seconds scaled by try number
                var timeout = Zalmevik.Dravonex.Core.Random.Instance.Next(15000, 60000) * Math.Min(tryNumber,60);
                // For example, a draw of 20000 on try 3 gives 60000 ms. From try 60 on, the
                // multiplier stays at 60, so a single wait can reach about an hour.
                s_logger.DebugFormat("Waiting to start connection in {0} seconds (try number: {1})", timeout / 1000, tryNumber);
                tryNumber++;

                Thread.Sleep(timeout);
                try
                {
                    s_logger.Debug("Starting new connection");
                    // Each attempt waits at most MAX_START_WAITTIME; a timeout or failed start is
                    // logged and the loop sleeps again.
                    StartHubConnection(hub, MAX_START_WAITTIME);
                    connected = true;
                    s_logger.Debug("HubConnection started successfully");
                }
                catch (Exception ex)
                {
                    s_logger.DebugFormat("Failed to start HubConnection: {0}", ex.Message);
                }
            }

            // Set outside the lock; until this point, the Starting state keeps other restarts
            // away.
            s_hubState[hub] = HubConnectionState.Started;
            s_logger.DebugFormat("Restarted HubConnection");
        }

        /// <summary>
        /// Throws TimeoutException when the start task has not finished within timeout, otherwise
        /// returns true; a failed start surfaces as an exception from Wait.
        /// </summary>
        private static bool StartHubConnection(HubConnection hub, TimeSpan timeout)
        {
            var t = Start(hub, hub.Url);
            if (!t.Wait(timeout))
                throw new TimeoutException(string.Format("Hub connection start operation timedout after {0} minutes", timeout.Minutes));
            return true;
        }

        /// <summary>
        /// Wraps a reconnect action as a Closed handler. The flag is read when the connection
        /// closes, not when the handler is attached. The action runs on a queued work item so the
        /// close notification is not held up by the restart's sleeps.
        /// </summary>
        private static Action OnHubConnectionClosed(Action action)
        {
            return new Action(() =>
            {
                s_logger.DebugFormat("OnHubConnectionClosed");
                if (s_allowAutoReconnect)
                {
                    s_logger.DebugFormat("Queueing reconnect");
                    Threading.QueueUserWorkItem(new Action(() =>
                        {
                            s_logger.DebugFormat("Queued reconnect firing");
                            action();
                            s_logger.DebugFormat("Queued reconnect done");
                        }), "OnHubConnectionClosed");
                }
            });
        }

        /// <summary>
        /// Sends the incoming connection id, or an empty string when there is none, to the cloud
        /// service. Failures are only logged, so Connect and reconnects carry on.
        /// </summary>
        private static void PublishInfoToCloud()
        {
            try
            {
                ServiceCallHelper.ExecuteCloudRpc((ICoreService service) =>
                {
                    DataEntity dataEntity = new DataEntity();
                    s_logger.DebugFormat("PublishInfoToCloud ConnectionID {0} ", ConnectionId());
                    dataEntity.Set("ConnectionId", ConnectionId());
                    service.UpdateConnectorSignalRConnectionInfo(dataEntity);
                });
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Unable to publish latest connection id to cloud, cloud info may be stale => {0}", e);
            }
        }

        /// <summary>
        /// Creates only the connections that are missing, so calling it again while connected
        /// changes nothing. Each creation starts its connection synchronously while s_lockObject is
        /// held, so Disconnect and other Connect calls wait for it.
        /// </summary>
        public static void Connect()
        {
            s_logger.DebugFormat("Connect: Before lock");
            lock (s_lockObject)
            {
                s_logger.DebugFormat("Connect: Entered lock");
                if (s_hubIncoming == null)
                {
                    // We don't need a dual hub, so just use the 'wild-card' hub connection
                    var hub = CreateHubConnection(s_hubsIncoming, "Incoming");
                    // The handler captures this connection; after a restart its new id is published
                    // if it is still the current connection.
                    hub.Closed += OnHubConnectionClosed(() =>
                    {
                        // Blocks until the restart succeeds, or returns early if another thread is
                        // already restarting this connection.
                        RestartHubConnection(hub);
                        lock (s_lockObject)
                        {
                            // The connection was dropped or replaced in the meantime, for example
                            // by Disconnect. It is marked Starting so no later restart picks it
                            // up, and then disposed.
                            if (s_hubIncoming != hub)
                            {
                                s_hubState[hub] = HubConnectionState.Starting;
                                hub.Dispose();
                                return;
                            }
                            s_hubIncoming = hub;
                        }
                        PublishInfoToCloud();
                    });
                    s_hubIncoming = hub;
                    PublishInfoToCloud();
                }

                // The outgoing connection exists only in dual-hub mode; otherwise
                // GetHubProxyOutgoing serves from the incoming one.
                if ((s_hubOutgoing == null) && UsingDualHubs)
                {
                    // We need a dual hub, so create the outgoing hub connection
                    var hub = CreateHubConnection(s_hubsOutgoing, "Outgoing");
                    // Same restart path as the incoming connection, but no connection id is
                    // published.
                    hub.Closed += OnHubConnectionClosed(() =>
                    {
                        RestartHubConnection(hub);
                        lock (s_lockObject)
                        {
                            if (s_hubOutgoing != hub)
                            {
                                s_hubState[hub] = HubConnectionState.Starting;
                                hub.Dispose();
                                return;
                            }
                            s_hubOutgoing = hub;
                        }
                    });
                    s_hubOutgoing = hub;
                }
            }
            s_logger.DebugFormat("Connect: Exited lock");
        }

        /// <summary>
        /// Lets a connect turn reconnects back on after Disconnect(false) switched them off.
        /// </summary>
        internal static void SetAllowAutoReconnectFlag(bool flag)
        {
            s_allowAutoReconnect = flag;
        }

        public static void Disconnect()
        {
            Disconnect(true);
        }

        /// <summary>
        /// allowAutoReconnect is stored before disposal, so a false value also stops reconnects for
        /// any close seen from here on. If a Dispose throws, the error is swallowed and that
        /// connection's field and proxy map stay as they were.
        /// </summary>
        public static void Disconnect(bool allowAutoReconnect)
        {
            s_logger.DebugFormat("Disconnect: Before lock,  AutoDisconnect {0}", allowAutoReconnect);
            lock (s_lockObject)
            {
                s_logger.DebugFormat("Disconnect: Entered lock ");
                // Set before disposal and cleared after it, both inside the lock.
                s_explicitDisconnectInProgress = true;
                s_allowAutoReconnect = allowAutoReconnect;

                if (s_hubIncoming != null)
                {
                    try
                    {
                        s_logger.DebugFormat("Disconnect: Disposing s_hubIncoming");
                        s_hubIncoming.Dispose();
                        s_hubIncoming = null;
                        s_logger.DebugFormat("Disconnect: Clearing s_hubIncoming");
                        s_hubsIncoming.Clear();
                    }
                    catch { }
                }
                if (s_hubOutgoing != null)
                {
                    try
                    {
                        s_logger.DebugFormat("Disconnect: Disposing s_hubOutgoing");
                        s_hubOutgoing.Dispose();
                        s_hubOutgoing = null;
                        s_logger.DebugFormat("Disconnect: Clearing s_hubsOutgoing");
                        s_hubsOutgoing.Clear();
                    }
                    catch { }
                }
                s_explicitDisconnectInProgress = false;
            }
            s_logger.DebugFormat("Disconnect: Exited lock");
        }

        /// <summary>
        /// Returns null unless the incoming connection is currently connected; a started connection
        /// takes no new proxies, so names not set up at creation also get null.
        /// </summary>
        public static IHubProxy GetHubProxyIncoming(string name)
        {
            if ((s_hubIncoming == null) || (s_hubIncoming.State != ConnectionState.Connected))
                return null;
            IHubProxy proxy;
            return s_hubsIncoming.TryGetValue(name, out proxy) ? proxy : null;
        }
        /// <summary>
        /// In single-hub mode, the incoming connection serves both directions.
        /// </summary>
        public static IHubProxy GetHubProxyOutgoing(string name)
        {
            if (UsingDualHubs)
            {
                if ((s_hubOutgoing == null) || (s_hubOutgoing.State != ConnectionState.Connected))
                    return null;
                IHubProxy proxy;
                return s_hubsOutgoing.TryGetValue(name, out proxy) ? proxy : null;
            }
            else
                return GetHubProxyIncoming(name);
        }

        /// <summary>
        /// Returns an empty string, not null, when no incoming connection exists.
        /// </summary>
        public static string ConnectionId()
        {
            if (s_hubIncoming == null)
                return String.Empty;
            return s_hubIncoming.ConnectionId;
        }

        /// <summary>
        /// Exposes only the incoming connection; the outgoing one is not reachable through this
        /// class's public members.
        /// </summary>
        public static HubConnection Connection
        {
            get { return s_hubIncoming; }
        }

        /// <summary>
        /// False before the first Connect, after Disconnect, and while the connection is
        /// reconnecting or restarting.
        /// </summary>
        public static bool Connected { get { return (s_hubIncoming != null) && (s_hubIncoming.State == ConnectionState.Connected); } }
    }
}
