/*
 * Runs an optional local HTTP forwarding proxy that passes traffic only to the configured cloud
 * service hosts. It also publishes the proxy and related settings in the machine's service
 * connection point. UpdateConfig compares the stored port and enabled flag with the current
 * configuration and rebuilds the listener only when either differs, but rewrites the connection
 * point on every call. Shutdown stops the listener and rewrites the connection point. Both run
 * under one lock, which guards the static listener and stored settings. Each accepted connection
 * gets its own FilterLogic, which checks the target host and can tunnel through an upstream
 * network proxy.
 */
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Extensions;
using Zalmevik.Dravonex.Core.Net;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ADProxy
{
    internal static class WebProxyHelper
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(WebProxyHelper).Name);
        private static TrotiNet.TcpServer s_webProxy;

        // Live variables
        private static int s_port = 8080;
        /// <summary>
        /// These hold the values the current listener was built from. The starting values matter
        /// only for the first comparison in AnythingToDo: a first configuration that is disabled on
        /// port 8080 causes no rebuild, and none is needed.
        /// </summary>
        private static bool s_enabled = false;
        private static object s_lockObj = new object();
        // End Live variables

        const string s_scpAttribute = "zalmevik.core.webproxy";
        /// <summary>
        /// Attribute names written into the service connection point; their values are read from
        /// the configuration on each update.
        /// </summary>
        const string s_scpEnabledAttribute = "zalmevik.core.webproxyenabled";
        const string s_cloudNameAttribute = "zalmevik.core.cloudurl";
        const string s_iwaHttpPortAttribute = "zalmevik.core.iwa.httpPort";
        const string s_iwaHttpsPortAttribute = "zalmevik.core.iwa.httpsPort";
        const string s_iwaUseHttpsAttribute = "zalmevik.core.iwa.useHttps";
        const string s_iwaEnabledAttribute = "zalmevik.core.iwa.enabled";
        const string s_iwaHostnameAttribute = "zalmevik.core.iwa.hostname";

        public static void UpdateConfig()
        {
            s_logger.DebugFormat("UpdateConfig: Before lock");
            lock (s_lockObj)
            {
                s_logger.DebugFormat("UpdateConfig: Enterred lock");

                // The restart is skipped when neither port nor enabled flag changed, so other
                // setting changes do not disturb a running listener. Stop runs before the stored
                // values are replaced so it acts on the old listener.
                if (AnythingToDo())
                {
                    Stop();
                    UpdateStoredSettings();
                    Start();
                }
                // The connection point is refreshed whether or not the listener was restarted.
                UpdateServiceConnectionPoint();
            }
            s_logger.DebugFormat("UpdateConfig: Exited lock");
        }

        public static void Shutdown()
        {
            s_logger.DebugFormat("Shutdown: Before lock");
            lock (s_lockObj)
            {
                s_logger.DebugFormat("Shutdown: Enterred lock");

                Stop();
                // After Stop, the connection point still publishes the configured port and enabled
                // flag read from the configuration, not the stopped state.
                UpdateServiceConnectionPoint();
            }
            s_logger.DebugFormat("Shutdown: Exited lock");
        }

        private static bool AnythingToDo()
        {
            // if port changed
            if (s_port != CoreProxy.GetWebProxyPort())
            {
                return true;
            }

            // if enabled changed
            if (s_enabled != CoreProxy.GetWebProxyEnabled())
            {
                return true;
            }

            return false;
        }

        private static void UpdateStoredSettings()
        {
            s_port = CoreProxy.GetWebProxyPort();
            s_enabled = CoreProxy.GetWebProxyEnabled();
            // The old listener reference is dropped here. A new one is built only for a positive
            // port with the proxy enabled; otherwise Start sees null and logs the proxy as
            // disabled.
            s_webProxy = null;

            if (s_port > 0 && s_enabled)
            {
                IPAddress ipAddress = IPAddress.Any;

                // IPAddress.Any is an IPv4 address, so this flag is false and the server listens
                // on all IPv4 interfaces.
                bool ipv6 = ipAddress.AddressFamily == AddressFamily.InterNetworkV6;
                s_webProxy = new TrotiNet.TcpServer(s_port, ipv6);
                s_webProxy.BindAddress = ipAddress;
            }
        }

        private static void Start()
        {
            if (s_webProxy == null)
            {
                s_logger.DebugFormat("Web proxy disabled");
                return;
            }

            try
            {
                s_logger.DebugFormat("Starting web proxy at {0}", s_port);

                s_webProxy.Start(FilterLogic.CreateProxy, FilterLogic.BeforeBindListeningSocket);
                // Waiting on this event makes sure the listener has finished its setup before
                // InitListenException is read next.
                s_webProxy.InitListenFinished.WaitOne();

                // A listen failure is only logged, so UpdateConfig goes on to refresh the
                // connection point either way.
                if (s_webProxy.InitListenException != null)
                {
                    s_logger.WarnFormat("Error starting web proxy: {0}", s_webProxy.InitListenException);
                }
                else
                {
                    s_logger.DebugFormat("Successfully started web proxy at {0}", s_port);
                }
            }
            catch (Exception x)
            {
                s_logger.WarnFormat("Unknown error starting web proxy: {0}", x);
            }
        }

        private static void Stop()
        {
            if (s_webProxy == null)
            {
                return;
            }

            try
            {
                s_logger.DebugFormat("Stopping web proxy at {0}", s_port);

                s_webProxy.Stop();

                s_logger.DebugFormat("Stopped web proxy at {0}", s_port);
            }
            catch (Exception x)
            {
                s_logger.WarnFormat("Failed to stop web proxy: {0}", x);
            }

            // The reference is cleared even if Stop threw, so UpdateStoredSettings always starts
            // from no listener.
            s_webProxy = null;
        }

        private static void UpdateServiceConnectionPoint()
        {
            s_logger.DebugFormat("Updating ServiceConnectionPoint");
            
            // When the machine has no connection point object, nothing is written and only the log
            // lines appear.
            using (ServiceConnectionPoint scpCore = ServiceConnectionPoint.GetForCurrentMachine())
            {
                if (scpCore != null)
                {
                    int port = CoreProxy.GetWebProxyPort();
                    bool enabled = CoreProxy.GetWebProxyEnabled();
                    string hostName = CoreProxy.GetWebProxyHostname();

                    // With no configured hostname, the published name is built from the computer
                    // name and the machine's DNS domain. Computer srv1 in domain dom gives
                    // srv1.dom, and a name already ending in the domain is used as is. An empty
                    // domain leaves the bare computer name, because every string ends with the
                    // empty string.
                    if (string.IsNullOrEmpty(hostName))
                    {
                        string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName ?? String.Empty;
                        string computerName = Dns.GetHostName();
                        
                        hostName = computerName.EndsWith(domainName)
                            ? computerName
                            : $"{computerName}.{domainName}";
                    }

                    // Create or update SCP
                    scpCore.SetValue(s_scpAttribute, $"{hostName}:{port}");
                    // The host and port go in as one host:port value, and the flag as the text
                    // True or False.
                    scpCore.SetValue(s_scpEnabledAttribute, enabled.ToString());

                    // Update cloud name
                    UriBuilder uriBuilder = new UriBuilder(Settings.CoreUrl);
                    // Clearing the path keeps the scheme, host and port of the core URL for
                    // publication.
                    uriBuilder.Path = string.Empty;
                    scpCore.SetValue(s_cloudNameAttribute, uriBuilder.ToString());

                    // Update IWA
                    DataEntity settings = CoreProxy.GetSettings();
                    // Missing IWA settings fall back to false and 0, so these attributes are
                    // written even when unconfigured.
                    scpCore.SetValue(s_iwaEnabledAttribute, settings.Get(CoreProxySettings.IwaEnabled, false).ToString());
                    scpCore.SetValue(s_iwaHttpPortAttribute, settings.Get(CoreProxySettings.IwaHttpPort, 0).ToString());
                    scpCore.SetValue(s_iwaHttpsPortAttribute, settings.Get(CoreProxySettings.IwaHttpsPort, 0).ToString());
                    scpCore.SetValue(s_iwaUseHttpsAttribute, settings.Get(CoreProxySettings.IwaUsesHttps, false).ToString());
                    // Unlike the web proxy entry above, this attribute gets the configured
                    // hostname as is, without the computed fallback.
                    scpCore.SetValue(s_iwaHostnameAttribute, CoreProxy.GetWebProxyHostname());

                    // Values set with SetValue are written out only when Commit runs.
                    scpCore.Commit();
                }
            }

            s_logger.DebugFormat("Updated ServiceConnectionPoint");
        }

        /// <summary>
        /// Proxy behaviour for one client connection. CreateProxy builds a new instance per
        /// connection, so the allowed host set is rebuilt from settings each time.
        /// </summary>
        private class FilterLogic : TrotiNet.ProxyLogic
        {
            private HashSet<string> m_webProxyHostHash;

            private static readonly char[] HOST_PORT_SEPARATOR = new[] { ':' };

            /// <summary>
            /// Time constants in milliseconds, the unit the keep-alive control expects; HOUR is
            /// 3,600,000.
            /// </summary>
            const int MILLI_SECOND = 1;
            const int SECOND = MILLI_SECOND * 1000;
            const int MINUTE = SECOND * 60;
            const int HOUR = MINUTE * 60;

            public static TrotiNet.AbstractProxyLogic CreateProxy(TrotiNet.HttpSocket socket)
            {
                return new FilterLogic(socket);
            }

            /// <summary>
            /// Passed to Start as the callback for the listening socket; it applies keep-alive from
            /// settings in milliseconds. With the defaults, time is 10 * 60,000 = 600,000 and
            /// interval is -1, so only the time is set and the interval falls back to 1,000.
            /// Setting only the interval gives a two-hour idle time, and neither value positive
            /// leaves the socket's keep-alive untouched.
            /// </summary>
            public static void BeforeBindListeningSocket(Socket socket)
            {
                bool onOff = Settings.GetBool("WebProxy.KeepAliveOnOff", true);
                int keepAliveTime = Settings.GetInt("WebProxy.KeepAliveTime", 10 * MINUTE);
                int keepAliveInterval = Settings.GetInt("WebProxy.KeepAliveInterval", -1);

                if (!onOff)
                {
                    SetKeepAliveValues(socket, false);
                    return;
                }

                if (keepAliveTime > 0 && keepAliveInterval > 0)
                {
                    SetKeepAliveValues(socket, onOff, (uint)keepAliveTime, (uint)keepAliveInterval);
                }
                else if (keepAliveTime > 0)
                {
                    SetKeepAliveValues(socket, onOff, (uint)keepAliveTime);
                }
                else if (keepAliveInterval > 0)
                {
                    SetKeepAliveValues(socket, onOff, 2 * HOUR, (uint)keepAliveInterval);
                }
            }

            private FilterLogic(TrotiNet.HttpSocket socket)
                : base(socket)
            {
                // Host names are compared without regard to case, so Host and HOST match.
                m_webProxyHostHash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (string host in Settings.WebProxyHosts)
                {
                    m_webProxyHostHash.Add(host);
                }

                s_logger.DebugFormat("Constructed FilterLogic for the cloud services at {0}", string.Join("|", Settings.WebProxyHosts));
            }

            protected override void OnReceiveRequest()
            {
                // Null means EOF
                if (RequestLine == null || string.IsNullOrWhiteSpace(RequestLine.URI))
                {
                    s_logger.ErrorFormat("501 as Request or URI is invalid");
                    SocketBP.Send501();
                    // Send501 answers the client, and AbortRequest ends this request without
                    // contacting any server.
                    State.NextStep = AbortRequest;
                    return;
                }

                s_logger.Debug("Request: " + RequestLine.RequestLine);
                s_logger.VerboseDebug("Request headers: " + RequestHeaders.HeadersInOrder);

                string[] hostAndPort = RequestLine.URI.Split(HOST_PORT_SEPARATOR, 2);
                string hostName = hostAndPort.Length > 0 ? hostAndPort[0] : null;
                Uri requestUri;
                if (RequestLine.URI.Contains("://") && Uri.TryCreate(RequestLine.URI, UriKind.Absolute, out requestUri))
                {
                    hostName = requestUri.Host;
                }

                // The ForwardingAllowAll setting lifts the host restriction entirely.
                if (Settings.GetBool("ForwardingAllowAll", false))
                {
                    s_logger.VerboseDebug($"Traffic to {RequestLine.URI} allowed due to registry setting");
                }
                else if (!m_webProxyHostHash.Contains(hostName))
                {
                    s_logger.DebugFormat("Aborting request for {0} as it is not destined for the cloud services at {1}", hostName, string.Join("|", Settings.WebProxyHosts));
                    // The client receives 403, and the exception ends the request without
                    // forwarding it.
                    SocketBP.Send403();
                    throw new System.ApplicationException("Abort request not to cloud service");
                }
            }

            protected override void OnReceiveResponse()
            {
                s_logger.Debug("Response: " + ResponseStatusLine.StatusLine);
                s_logger.VerboseDebug("Response headers: " + ResponseHeaders.HeadersInOrder);

                base.OnReceiveResponse();
            }

            protected override void HandleConnect()
            {
                s_logger.Debug("Opening connection");

                base.HandleConnect();

                s_logger.Debug("Closing connection");
            }

            protected override void HandleConnectEstablishConnection(string targetHost, int targetPort)
            {
                // With an upstream network proxy configured, the tunnel target is reached through
                // a client socket from NetworkProxy instead of a direct connection. The accept
                // response goes to the client once that socket is in place.
                if (NetworkProxy.IsProxyEnabled())
                {
                    TcpClient targetHostTcpClient = NetworkProxy.GetTcpClient(targetHost, targetPort);

                    this.SocketPS = new TrotiNet.HttpSocket(targetHostTcpClient.Client);

                    SendAcceptResponse();
                }
                else
                {
                    base.HandleConnectEstablishConnection(targetHost, targetPort);
                }
            }

            public override bool LogicLoop()
            {
                try
                {
                    return base.LogicLoop();
                }
                catch (Exception x)
                {
                    s_logger.WarnFormat("Error in handling requests as web proxy: {0}", x);
                    // The error is logged and rethrown unchanged so the base library still sees
                    // the failure.
                    throw;
                }
            }

            private static int SetKeepAliveValues(Socket socket,
                bool onOff,
                uint keepAliveTime = 2 * HOUR,
                uint keepAliveInterval = SECOND)
            {
                // The control takes three 32-bit unsigned values in order: on/off, idle time
                // before the first probe, and time between probes, in milliseconds. With a 4-byte
                // uint the array is 12 bytes, written at offsets 0, 4 and 8.
                int uintSize = Marshal.SizeOf(typeof(uint));
                byte[] array = new byte[uintSize * 3];

                BitConverter.GetBytes((uint)(onOff ? 1 : 0)).CopyTo(array, 0 * uintSize);
                BitConverter.GetBytes(keepAliveTime).CopyTo(array, 1 * uintSize);
                BitConverter.GetBytes(keepAliveInterval).CopyTo(array, 2 * uintSize);

                // Returns the byte count from IOControl; the callers here ignore it.
                return socket.IOControl(IOControlCode.KeepAliveValues, array, null);
            }
        }
    }
}
