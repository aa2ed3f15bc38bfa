/*
 * Runs as the Windows service body for the AD proxy. Start applies TLS settings in the registry
 * and in SystemSettings, configures web proxy settings and creates a Quartz-backed
 * BackgroundJobManager, then hands the slow cloud-facing start-up to StartHelper on a separate
 * task so that service start returns at once. StartHelper syncs settings, cleans certificates,
 * schedules the retrying on-premise TCP host, installs a fallback that relays unknown RPC methods
 * to the cloud, waits for AD environment initialisation and then schedules the recurring settings,
 * environment-logging and auto-update jobs. Stop cancels the shared CancellationTokenSource, waits
 * for that start task, disposes the job manager and then tears down hosts and cloud connections in
 * turn.
 */
using log4net;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Generic;
using System.IdentityModel.Protocols.WSTrust;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Dravonex.Core.Utilities;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Dravonex.Helpers.Quartz;
using Zalmevik.Dravonex.Rpc;
using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Dravonex.TcpRelay.Common;
using Zalmevik.Dravonex.TcpRelay.Host;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLDAP;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.ProxySignalR;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Random = Zalmevik.Dravonex.Core.Random;

namespace Zalmevik.Cloud.Core.ADProxy
{
    // Class that controls the start and stop of the Windows Service
    public class ADService : ICfw2Service
    {
        private ILog m_logger;
        private ServiceHost m_tcpHost;
        /// <summary>
        /// Created without an owner. AutoUpdate takes it with a zero timeout so that overlapping
        /// job runs skip rather than queue, and releases it in its finally block.
        /// </summary>
        private Mutex m_autoUpdateMutex = new Mutex(false);
        /// <summary>
        /// Shared by the job manager, the start task and SetupOnPremiseTCPHost. Stop cancels it
        /// first so they all see the request, then disposes it and sets it to null.
        /// </summary>
        private CancellationTokenSource m_cancel;
        private BackgroundJobManager m_backgroundMgr;
        /// <summary>
        /// The task running StartHelper; Stop waits on it before taking apart what it set up.
        /// </summary>
        private Task m_startThread;

        /// <summary>
        /// Set by the updater's UpdateStarted event and never cleared in this class, so once an
        /// update begins every later AutoUpdate run returns early.
        /// </summary>
        private bool m_hasUpdateStarted;

        public ADService()
        {
            m_logger = LogManager.GetLogger("ADService");

            // Only add related handlers
            Zalmevik.Garratia.Log.RawTraceListeners += ProxyLib.Log4NetTraceListener.LogMessage;
            // Enables every listed level so all Garratia messages reach the log4net listener
            // attached just above.
            Zalmevik.Garratia.Log.LoggingLevel = LoggingLevel.Verbose |
                                           LoggingLevel.Trace |
                                           LoggingLevel.Information |
                                           LoggingLevel.Warning |
                                           LoggingLevel.Error;
        }

        public void Start(string[] args)
        {
            m_logger.Debug("ADService Start");

            m_logger.Debug(string.Format("Protocols specified in protocolBypassList are {0}",ProxyLib.Settings.ConnectorProtocolBypassList));

            // Splits the comma-separated setting and trims each entry, so " TLS 1.2" becomes "TLS
            // 1.2" before alias matching.
            string[] protocolBypassListInConfig = ProxyLib.Settings.ConnectorProtocolBypassList.Split(',').Select(p => p.Trim()).ToArray();
            string[] tempold = {"TLS", "TLS10", "TLS 1.0"};
            string[] tempTLS11 = { "TLS11", "TLS 1.1"};
            string[] tempTLS12 = { "TLS12", "TLS 1.2" };

            // Rewrites each alias to its SecurityProtocolType name, comparing in upper case, so
            // "tls 1.1", "TLS11" and "Tls11" all become "Tls11". Entries that match no alias stay
            // unchanged and therefore never match the Contains checks below.
            for (int i=0; i<protocolBypassListInConfig.Length;i++)
            {
                if (tempold.Contains(protocolBypassListInConfig[i].ToUpper()))
                {
                    protocolBypassListInConfig[i] = SecurityProtocolType.Tls.ToString();
                }
                if (tempTLS11.Contains(protocolBypassListInConfig[i].ToUpper()))
                {
                    protocolBypassListInConfig[i] = SecurityProtocolType.Tls11.ToString();
                }
                if (tempTLS12.Contains(protocolBypassListInConfig[i].ToUpper()))
                {
                    protocolBypassListInConfig[i] = SecurityProtocolType.Tls12.ToString();
                }
            }

            try
            {
                // Sets SchUseStrongCrypto under both the native and the Wow6432Node .NET 4 keys.
                // Any failing write jumps to the catch and skips every later key in this block.
                RegUtils.SetDwordRegKey(@"SOFTWARE\Microsoft\.NETFramework\v4.0.30319", "SchUseStrongCrypto", 1, false);

                RegUtils.SetDwordRegKey(@"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\v4.0.30319", "SchUseStrongCrypto",
                    1, false);

                // Enables the TLS 1.1 SCHANNEL client and server keys only when TLS 1.1 is not in
                // the bypass list; for a bypassed protocol the registry is left as it was.
                if (!protocolBypassListInConfig.Contains(SecurityProtocolType.Tls11.ToString()))
                {
                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Client",
                        "DisabledByDefault", 0, false);

                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Client",
                        "Enabled", 1, false);

                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Server",
                        "DisabledByDefault", 0, false);

                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.1\Server",
                                            "Enabled", 1, false);
                }

                // Same rule for TLS 1.2: its client and server keys are written only when Tls12 is
                // not bypassed.
                if (!protocolBypassListInConfig.Contains(SecurityProtocolType.Tls12.ToString()))
                {
                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client",
                        "DisabledByDefault", 0, false);

                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client",
                                            "Enabled", 1, false);

                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server",
                        "DisabledByDefault", 0, false);

                    RegUtils.SetDwordRegKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Server",
                                            "Enabled", 1, false);
                }

                // Builds the WinHttp DefaultSecureProtocols mask. An existing value is kept and
                // extended; without one, the mask starts at 128 unless Tls is bypassed. Then 512
                // is ORed in unless Tls11 is bypassed, and 2048 unless Tls12 is. Example: with no
                // existing value and a bypass list of "TLS 1.1", the result is 128 | 2048 = 2176.
                // Bits already present are never cleared.
                int defaultProtocols = 0;
                var keyValue = RegUtils.GetDwordRegKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\WinHttp", "DefaultSecureProtocols", false);
                if (keyValue.HasValue)
                {
                    defaultProtocols = keyValue.Value;
                }
                else
                {
                    defaultProtocols = protocolBypassListInConfig.Contains(SecurityProtocolType.Tls.ToString())
                                           ? 0
                                           : 128;
                }

                defaultProtocols |= (protocolBypassListInConfig.Contains(SecurityProtocolType.Tls11.ToString())
                                         ? 0
                                         : 512) | (protocolBypassListInConfig.Contains(SecurityProtocolType.Tls12.ToString())
                                         ? 0
                                         : 2048);
                RegUtils.SetDwordRegKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\WinHttp",
                    "DefaultSecureProtocols", defaultProtocols , false);
            }
            catch (Exception ex)
            {
                m_logger.Warn("Unable to set one or more cryptography-related registry values, availability of TLS 1.1/1.2 may be impacted.  "
                    + "Ensure correct user is being used to run connector.", ex);
            }

            SystemSettings.CheckServerCertificates = !ProxyLib.Settings.SkipServerCertCheck;
            SystemSettings.ConnectionLimit = ProxyLib.Settings.ConnectionLimit;
            SystemSettings.CheckCRLs = ProxyLib.Settings.CheckCRLs;
            // Only adds protocols. default(SecurityProtocolType) is zero, so a bypassed protocol
            // ORs in nothing, and protocols already enabled are never removed.
            SystemSettings.SupportedProtocols |= (protocolBypassListInConfig.Contains(SecurityProtocolType.Tls11.ToString()) ? default(SecurityProtocolType) : SecurityProtocolType.Tls11)
                | (protocolBypassListInConfig.Contains(SecurityProtocolType.Tls12.ToString()) ? default(SecurityProtocolType) : SecurityProtocolType.Tls12);

            m_logger.DebugFormat( "SystemSettings: SupportedProtocols set to {0}", SystemSettings.SupportedProtocols.ToString());

            // Initial call to set up web proxy
            // We may have additional web proxy setting that needs to be retrieved from cloud
            ProxyLib.Settings.RefreshWebProxySettings(null, null,
                delegate
                {
                    // This delegate only logs; Start carries on with the rest of start-up either
                    // way.
                    m_logger.ErrorFormat(
                        "Invaild URL: Please check the configuration of the web proxy server.");
                });

            // Created before the job manager and the start task because both take it. Stop relies
            // on it being non-null.
            m_cancel = new CancellationTokenSource();

            // The scheduler comes from StdSchedulerFactory's default configuration. The
            // "ADServiceJobs" manager owns every job added later, and Stop disposes it.
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler();
            m_backgroundMgr = new BackgroundJobManager(scheduler, "ADServiceJobs", false, m_cancel);

            // Start it in a task so that CDS communication does not stall the service start
            // but still report success for service start up
            m_startThread = ProxyOperationContext.StartTask(StartHelper, m_cancel.Token);
        }

        // To be run in its own thread with cancellation token that starts when Zalmevik.Cloud.Core.ProxyLib.ProxyOperationContext.Current returns.
        // Currently we do minimum stuff in Connector OnStart, starting everything in a task it self, completing OnStart, and waiting
        // for initial starting task to complete before trying to shut down stuff.
        // May look into doing more in OnStart, but care need to be taken especially if you are interacting with WcfUtil because
        // the session used there is not good for re-entry ...
        private void StartHelper()
        {
            // Runs first because every later step reads ProxyLib.Settings: proxy id, ports,
            // intervals and URLs.
            SettingsHelper.SyncSettingsDuringStart("ADService.StartHelper");
            if (ProxyLib.Settings.NavelGazingEnabled)
            {
                m_logger.DebugFormat("Starting navel gazing");
                ProxyLib.NavelWrapper.Gaze(ProxyLib.Settings.ProxyId,
                    ProxyLib.Settings.ProxyGuid.ToString());
            }

            // Failures are logged inside the method and do not stop start-up.
            RemoveExpiredServerCert(StoreLocation.LocalMachine);

            // Firewall stuff has experienced hang up. If we are starting from command line, or when running
            // tests, the step fails and setting the connector to be in error state. This is to trap unexpected
            // exception so that it does not affect connector start up
            try
            {
                FirewallHelper.WhitelistCurrentProcess(Resx.GetString(() => Properties.Resources.FIREWALL_DESCRIPTION));
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unable to create a rule to white list AD Proxy. Exception is {0}", ex);
            }

            // Output web proxy env.
            IWebProxy webProxy = WebRequest.DefaultWebProxy;
            if (webProxy == null)
                m_logger.Info("No proxy configured locally");
            else
            {
                // Asks the default proxy which proxy it would use for CoreUrl, only so it can be
                // logged. Nothing here changes the proxy.
                Uri coreUrl = new Uri(ProxyLib.Settings.CoreUrl);
                Uri proxyUri = webProxy.GetProxy(coreUrl);
                if (webProxy.IsBypassed(coreUrl))
                {
                    m_logger.InfoFormat("Local web-proxy bypasses the uri: {0}", coreUrl);
                }
                else
                {
                    m_logger.InfoFormat("Web proxy is used when connecting to {0}", coreUrl);
                    m_logger.InfoFormat("Host: {0}, port: {1}", proxyUri.Host, proxyUri.Port);
                }
            }

            // First run is immediate. The job repeats every OnPremiseTcpHostRetryInterval seconds
            // until SetupOnPremiseTCPHost succeeds and stops the job itself.
            m_backgroundMgr.AddInfiniteJob("SetupOnPremiseTCPHost", TimeSpan.FromSeconds(ProxyLib.Settings.OnPremiseTcpHostRetryInterval),
                    DateTime.UtcNow, SetupOnPremiseTCPHost, null);

            // From here on, RPC calls to methods with no local handler go to
            // OnRemoteMethodNotFound, which may relay them to the cloud.
            RpcHostEndpointRegistrar.RemoteMethodNotFoundCallback = OnRemoteMethodNotFound;

            // Initialize AD environment if necessary
            if (ADHelper.IsADIntegrated && ProxyLib.Settings.GetBool("AD.WaitForInit", true))
            {
                // Update blocks this task until the AD environment cache is filled.
                // "AD.WaitForInit" defaults to true, so only an explicit false skips the wait.
                m_logger.DebugFormat("ADService.StartHelper: Start initializing AD environment cache");
                ADUtility.Environment.Update(ProxyOperationContext.Current.CancellationToken, false,
                    "ADService.StartHelper");
            }

            // Checked after the possibly long AD initialisation, so if Stop has cancelled in the
            // meantime, no periodic jobs are added.
            if (ProxyOperationContext.Current.CancellationToken.IsCancellationRequested)
            {
                m_logger.InfoFormat("Operation cancelled during start.");
                return;
            }

            m_logger.DebugFormat( "Setting up periodic jobs for autoupdate, enviornment info, and settings...");
            // Unlike logEnvironment, settingsUpdate first runs one full interval after now. An
            // interval of zero or less disables it.
            AddBackgroundJob("settingsUpdate", ProxyLib.Settings.SettingsUpdateInterval, SettingsUpdate);
            // Add background job with max delay time p_logEnvironmentInfoInterval, but runs right away
            m_backgroundMgr.AddInfiniteJob("logEnvironment", TimeSpan.FromSeconds(ProxyLib.Settings.LogEnvironmentInfoInterval), DateTime.UtcNow, EnvironmentLogger.LogEnvironmentInfo, null);
            ScheduleAutoUpdate();

            // This adds two jobs - one to see if compon is needed (will do so only if not running, not finished or if crash count down)
            // and another to check for log pull that will happen every X seconds
            CloudPipeHostManager.Initialize(m_backgroundMgr);
        }

        /// <summary>
        /// Returns without work once cancellation has been requested, so retries stop during
        /// shutdown. The host listens on all IPv4 addresses at InternalProxyPort under the
        /// OnPremRpc path. On failure it only logs and waits for the next scheduled retry.
        /// </summary>
        private void SetupOnPremiseTCPHost()
        {
            if (m_cancel.IsCancellationRequested)
            {
                return;
            }

            try
            {
                m_logger.DebugFormat( "Establishing on premise secure tcp host");
                m_tcpHost = TcpWcfHost.GetSSPIServiceHost(string.Format("net.tcp://0.0.0.0:{0}/OnPremRpc", ProxyLib.Settings.InternalProxyPort));
                m_tcpHost.Open();
                m_logger.DebugFormat( "On premise secure tcp host established");

                // No need to call SetupOnPremiseTCPHost over and over again
                if (m_backgroundMgr != null)
                {
                    // Stops its own job after the first successful open. m_backgroundMgr is null
                    // only after Stop has disposed it.
                    m_backgroundMgr.StopJob("SetupOnPremiseTCPHost", null);
                }
            }
            catch (Exception e)
            {
                m_logger.WarnFormat( "Failed to establish on premise secure tcp host. Exception: {0}", e);
            }
        }

        /// <summary>
        /// With no schedule set, the job runs at a random interval between AutoUpdateIntervalMin
        /// and AutoUpdateIntervalMax seconds. With a schedule, it runs hourly from a random start
        /// minute, and AutoUpdate checks the schedule bits on each run.
        /// </summary>
        private void ScheduleAutoUpdate()
        {
            if (ProxyLib.Settings.AutoUpdateSchedule == null)
            {
                AddBackgroundJobRandomInterval("autoUpdate", ProxyLib.Settings.AutoUpdateIntervalMin,
                                    ProxyLib.Settings.AutoUpdateIntervalMax, AutoUpdate);
            }
            else
            {
                var now = DateTime.UtcNow;
                DateTime startTime;
                // Example: at 10:45 the start is 11:00 plus an offset from Next(40), and at 10:15
                // the start is 10:15 plus an offset from Next(25). The seconds of the current time
                // are kept in both cases.
                if (now.Minute >= 40)
                {
                    var nextHour = now.AddMinutes(-now.Minute).AddHours(1);
                    startTime = nextHour.AddMinutes(Random.Instance.Next(40));
                }
                else
                {
                    startTime = now.AddMinutes(Random.Instance.Next(40 - now.Minute));
                }

                m_backgroundMgr.AddInfiniteJob("autoUpdate", TimeSpan.FromHours(1), startTime, AutoUpdate, null);
            }
        }

        /// <summary>
        /// Opens the personal store read-write and selects certificates whose subject name matches
        /// the wildcard domain and that have expired by the local current time. It removes those
        /// and logs the count. Any exception is logged and swallowed, so start-up continues.
        /// </summary>
        private void RemoveExpiredServerCert(StoreLocation location)
        {
            try
            {
                X509Store store = new X509Store(StoreName.My, location);
                store.Open(OpenFlags.ReadWrite);
                var x509Certificate2Collection = store.Certificates.Find(X509FindType.FindBySubjectName,
                                                                         "*.zalmevik.com", false)
                                                      .Find(X509FindType.FindByTimeExpired, DateTime.Now, false);
                if (x509Certificate2Collection.Count > 0)
                {
                    store.RemoveRange(x509Certificate2Collection);
                    m_logger.InfoFormat("Removed {0} {1} expired server certs.", x509Certificate2Collection.Count, location);
                }
                store.Close();
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Unable to remove {0} expired server certs. Exception is {1}", location, e);
            }
        }

        /// <summary>
        /// Both bounds are in seconds, and either being zero or less disables the job. A minimum
        /// above the maximum is lowered to it. The repeat interval and the first delay are drawn
        /// separately, so with 3600 and 7200 the job might first run after 5000 s and then every
        /// 4000 s.
        /// </summary>
        private void AddBackgroundJobRandomInterval(string jobName, int minRepeatInterval, int maxRepeatInterval, BackgroundJobManager.TimedCancellableJobDelegate callback)
        {
            if (minRepeatInterval <= 0 || maxRepeatInterval <= 0)
            {
                m_logger.InfoFormat("Job '{0}' has been disabled", jobName);
                return;
            }

            if (minRepeatInterval > maxRepeatInterval)
                minRepeatInterval = maxRepeatInterval;

            var rand = Random.Instance;
            var repeatInterval = rand.Next(minRepeatInterval, maxRepeatInterval);
            var firstCallTime = rand.Next(minRepeatInterval, maxRepeatInterval);

            m_backgroundMgr.AddInfiniteJob(jobName, TimeSpan.FromSeconds(repeatInterval),
                                          DateTime.UtcNow + TimeSpan.FromSeconds(firstCallTime), callback, null);
        }

        /// <summary>
        /// The first run comes one interval after scheduling, not at once. For example, 300 gives a
        /// first run in five minutes and then one every five minutes.
        /// </summary>
        private void AddBackgroundJob(string jobName, int repeatInterval, BackgroundJobManager.TimedJobDelegate callback)
        {
            if (repeatInterval <= 0)
            {
                m_logger.InfoFormat("Job '{0}' has been disabled", jobName);
                return;
            }

            m_backgroundMgr.AddInfiniteJob(jobName, TimeSpan.FromSeconds(repeatInterval),
                                          DateTime.UtcNow + TimeSpan.FromSeconds(repeatInterval), callback, null);
        }

        /// <summary>
        /// Returns false without relaying when there is no RPC context or incoming WCF action, or
        /// when the action does not end with the ExecuteJsonMethod operation. Otherwise it forwards
        /// the method name, call info, arguments and the caller's user name to the cloud, and
        /// returns the cloud's string as the result. Exceptions from the cloud call are not caught
        /// here.
        /// </summary>
        private static bool OnRemoteMethodNotFound(string methodName, string callInfoJson, string argumentJson, out string result)
        {
            ILog logger = LogManager.GetLogger("ADService.OnRemoteMethodNotFound");
            result = string.Empty;
            var rpcContext = RpcHostEndpointRegistrar.RpcContext;
            if (rpcContext == null || rpcContext.WcfIncomingOperationAction == null)
            {
                logger.ErrorFormat("Cannot relay to cloud because calling context is not valid.");
                return false;
            }

            // http://www.w3.org/2005/08/addressing/anonymous or null would be the action
            if (!rpcContext.WcfIncomingOperationAction.EndsWith("/IWcfRpc/ExecuteJsonMethod", StringComparison.OrdinalIgnoreCase))
            {
                logger.WarnFormat("Cannot relay to cloud because call is not to OnPremise TCP host. Action is {0}. Method name: {1}", rpcContext.WcfIncomingOperationAction, methodName);
                return false;
            }

            logger.DebugFormat( "Going to relay call to cloud. Method name: {0}, RPC Context user name: {1}", methodName,RpcHostEndpointRegistrar.RpcContext.Username);

            string callResult = String.Empty;
            ServiceCallHelper.ExecuteCloudRpc<ICoreService>(service =>
            {
                callResult = service.ExecuteRedirectedMethod(methodName, callInfoJson, argumentJson, RpcHostEndpointRegistrar.RpcContext.Username);
            });
            result = callResult;
            return true;
        }

        /// <summary>
        /// Returns null when the cloud call fails. Endpoint-not-found and other exceptions are
        /// logged with separate messages.
        /// </summary>
        private String GetUpdateLocation(Dictionary<string, string> parameters)
        {
            String updateLocation = null;
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel =>
                    updateLocation = channel.GetSoftwareUpdateLocation(parameters));
            }
            catch (EndpointNotFoundException)
            {
                m_logger.Error("Unable to connect to " + ProxyLib.Settings.CoreUrl +
                                    " - endpoint not found.");
            }
            catch (Exception ex)
            {
                m_logger.Error("Unable to connect to " + ProxyLib.Settings.CoreUrl + " - Exception: " + ex);
            }

            return updateLocation;
        }

        /// <summary>
        /// Skips the run when another run holds the mutex, when auto update is disabled or
        /// prevented, outside the scheduled hours, or after an update has started. Every early
        /// return inside the try still releases the mutex in finally.
        /// </summary>
        private void AutoUpdate( CancellationToken cancelToken )
        {
            m_logger.Debug("AutoUpdate");
            if (!m_autoUpdateMutex.WaitOne(0)) 
            {
                m_logger.Debug("Waiting auto update mutex timeout, other thread is running auto update. Skipping update check.");
                return;
            }

            try
            {
                if (!ProxyLib.Settings.AutoUpdateEnabled || ProxyLib.Settings.AutoUpdatePrevented)
                {
                    m_logger.Debug("Auto update disabled. Skipping update check.");
                    return;
                }

                byte[] schedule = ProxyLib.Settings.AutoUpdateSchedule;
                // A 21-byte schedule holds one bit per UTC hour of the week: three bytes per day,
                // starting at DayOfWeek 0, with eight hours per byte. Example: Wednesday 13:00 UTC
                // gives index 3*3 + 13/8 = 10 and mask 1 << 5 = 32. Any other length, or no
                // schedule, allows every hour.
                if (schedule != null && schedule.Length == 21)
                {
                    var now = DateTime.UtcNow;
                    var bitIndex = (int) now.DayOfWeek*3 + now.Hour/8;
                    if ((schedule[bitIndex] & (1 << (now.Hour%8))) == 0)
                    {
                        m_logger.Debug("Auto update is not allowed now. Skipping update check.");
                        return;
                    }
                }

                if (m_hasUpdateStarted)
                {
                    m_logger.Debug("Already applying update. Skipping update check.");
                    return;
                }

                // The handler is attached before Update is called, so the start of an update is
                // recorded for later runs.
                var updater = AutoUpdater.Create( cancelToken );
                updater.UpdateStarted += (s, e) => m_hasUpdateStarted = true;
                updater.Update();
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("ERROR {0}", ex);
            }
            finally
            {
                m_autoUpdateMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so a failed sync does not escape into the job manager.
        /// </summary>
        private void SettingsUpdate()
        {
            m_logger.Debug("SettingsUpdate");
            try
            {
                SettingsHelper.SyncWithCloud();
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("Failed to sync proxy settings with cloud: {0}", e);
            }
        }

        // Invoked when later Windows versions need to shutdown immediately
        public void Shutdown()
        {
            Stop();
        }

        /// <summary>
        /// Order matters. Cancellation comes first, then a wait of up to 90 s for StartHelper, then
        /// disposal of the job manager, so no start step adds work to a manager being torn down.
        /// Several later steps catch their own errors, so one failure there does not block the
        /// rest.
        /// </summary>
        public void Stop()
        {
            m_logger.Debug("ADService Stop");
            m_cancel.Cancel();

            if (m_startThread != null)
            {
                TimeSpan waitTime = TimeSpan.FromSeconds(90);
                // Status is checked only for the warning. Wait runs either way and returns false
                // if the task is still running after 90 s, in which case Stop continues anyway.
                if (m_startThread.Status == TaskStatus.Running) // If we are still running, try to wait for it to finish
                {
                    m_logger.WarnFormat( "Trying to stop before fully started, waiting for initial start to finish for up to {0} seconds", waitTime.TotalSeconds);
                }
                bool completed = m_startThread.Wait(waitTime);
                m_logger.DebugFormat("Start thread terminated:{0}", completed);
                m_startThread = null;
            }

            try
            {
                m_logger.Debug("Shutting down Job Background Manager...");

                m_backgroundMgr.Dispose();
                m_backgroundMgr = null;

                m_logger.Debug("Shut down Job Background Manager successfully.");
            }
            catch (Exception e1)
            {
                m_logger.Error("Background Manager shut down thrown exception. error = " + e1.Message);
            }

            CloudPipeHostManager.Disconnect();
            ADProxy.Stop();

            // Stop web proxy helper
            WebProxyHelper.Shutdown();

            // Stop any log pull
            LogPuller.CancelPull();

            try
            {
                m_logger.DebugFormat( "Saying goodbye to cloud");
                // Tells the cloud the proxy is leaving. A failure is only logged, because the
                // service stops regardless.
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => channel.ProxyGoodbye());
                m_logger.DebugFormat("Cloud has been informed");
            }
            catch (Exception ex)
            {
                m_logger.WarnFormat( "Unable to say goodbye to cloud: {0}", ex);
            }

            try
            {
                // Null when SetupOnPremiseTCPHost never created the host.
                if (m_tcpHost != null)
                {
                    m_tcpHost.Close();
                }
            }
            catch (Exception e1)
            {
                m_logger.Error("On premise secure tcp host shut down thrown exception. error = " + e1.Message);
            }

            try
            {
                m_logger.DebugFormat( "Stopping Windows Authentication Service host");
                WindowsAuthServiceHost.Stop();
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Stopping Windows Authentication Service host failed. error is {0} ", ex);
            }

            m_cancel.Dispose();
            m_cancel = null;
            m_logger.DebugFormat( "Waiting for Navel");
            NavelWrapper.Nirvana();
            m_logger.DebugFormat( "Shutdown complete");
        }

        public void Continue()
        {
        }

        public void Pause()
        {
        }

        /// <summary>
        /// Reports every power event as accepted without acting on it.
        /// </summary>
        public bool PowerEvent(PowerChangeEvent powerEvent)
        {
            return true;
        }

        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }

        public void WebEvent(WebEvent eventType, object sender, EventArgs args)
        {
        }
    }
}
