using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Newtonsoft.Json;

using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Core.ADProxy.Properties;
using Zalmevik.Dravonex.TcpRelay.Common;
using Zalmevik.Dravonex.TcpRelay.Host;
// using Zalmevik.Dravonex.TcpRelay.Host.Interfaces; (a namespace no part holds; nothing from it is used)
using Zalmevik.Dravonex.TcpRelay;
using System.ServiceModel.Security;
using Zalmevik.Dravonex.Rpc;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Description;
using Zalmevik.Dravonex.Helpers.Quartz;
using Zalmevik.Dravonex.Data;
// using Zalmevik.Dravonex.ServiceModel.Service.Contracts.TenantOwned; (a namespace no part holds; nothing from it is used)

namespace Zalmevik.Cloud.Core.ADProxy
{
    /// <summary>
    /// Manager class to manage CloudPipeHost - establishing connection to cloud with chosen pipe mechanism, testing connectivity and reestablishing connection when requested.
    /// </summary>
    public static class CloudPipeHostManager
    {
        /// <summary>
        /// Config key read through Settings.GetBool; when absent it defaults to false, so
        /// exhausting the connect retries does not shut the process down.
        /// </summary>
        private const string SHUTDOWN_ON_CONNECTION_FAILURES_CONFIG = "ShutdownOnConnectionFailures";

        private static ILog s_logger = LogManager.GetLogger("CloudPipeHostManager");

        /// <summary>
        /// Last pipe data the cloud accepted. It is set only after a full connect succeeds, and
        /// Disconnect never clears it, so it survives a reconnect and can be compared with new
        /// data.
        /// </summary>
        private static CloudPipeData s_pipeData = null;
        /// <summary>
        /// Live pipe. A null value means "not connected", and Connect and HealthCheck rely on that.
        /// It is assigned only once hello and ping have both succeeded.
        /// </summary>
        private static CloudPipeHostBase s_cloudPipe = null;

        /// <summary>
        /// On startup, manager calls this method with reference to pool job manager.
        /// A background job will be create to periodically check pipe connectivity and reestablish if needed.
        /// </summary>
        /// <param name="jobManager"></param>
        internal static void Initialize(BackgroundJobManager jobManager)
        {
            s_logger.DebugFormat("Starting up, establishing listener for cloud RPC");
            // Runs synchronously on startup. If every attempt fails, the health-check job below
            // retries later, because it calls Connect whenever s_cloudPipe is null.
            Connect();
            // A zero or negative interval schedules no health-check job, so a failed startup
            // connect is never retried automatically.
            if (Settings.SbInfoInterval > 0)
            {
                s_logger.DebugFormat("Adding job to ensure listener viability every {0} seconds", Settings.SbInfoInterval);
                // The first run is delayed by one full interval so it does not overlap the startup
                // Connect above.
                jobManager.AddInfiniteJob("RpcHostValidateOrConnect", TimeSpan.FromSeconds(Settings.SbInfoInterval), DateTime.UtcNow + TimeSpan.FromSeconds(Settings.SbInfoInterval), HealthCheck);
            }

        }

        /// <summary>
        /// Connect to Cloud by selecting pipe mechanism and initiating connection.  
        /// </summary>
        /// <param name="cloudPipeData">If specified, cloud pipe data to use to connect. If null, connector will reach to cloud to retrieve cloud pipe data.</param>
        private static void Connect(CloudPipeData cloudPipeData = null)
        {
            // Callers must Disconnect first. Building a second pipe here would leave the first one
            // listening with no reference kept to it.
            if (s_cloudPipe != null)
            {
                s_logger.ErrorFormat("Connect called while pipe already exists: {0}, connect will be ignored.", s_cloudPipe.PipeName);
                return;
            }

            // support multiple retries when trying to connect to Cloud.
            int retryCounter = Settings.ProxyMaxConnectionAttempts;
            int retryIndex;
            for (retryIndex = 0; retryIndex < retryCounter; retryIndex++)
            {
                try
                {
                    // Data is fetched from the cloud only once. Every later retry reuses the same
                    // pipe data instead of asking again.
                    cloudPipeData = cloudPipeData ?? GetCloudPipeData();
                    // s_cloudPipe is always null at this point. This branch therefore only logs
                    // the mode change, and Disconnect has nothing to close.
                    if (s_pipeData != null && cloudPipeData.PipeName != s_pipeData.PipeName)
                    {
                        s_logger.DebugFormat("Pipe mode changed from {0} to {1}, closing existing host and startin fresh", s_pipeData.PipeName, cloudPipeData.PipeName);
                        Disconnect();
                    }
                    s_logger.DebugFormat("Setting up pipe for service->connector access using mode: {0}", cloudPipeData.PipeName);

                    CloudPipeHostBase localPipe = CreatePipeObject(cloudPipeData);
                    // If Connect throws partway through, the pipe is torn down so that a half-open
                    // listener does not stay up between retries.
                    try
                    {
                        ProxyStatusHelper.ReportException(Resx.GetString(() => Resources.SERVICE_BUS_HOST_ESTABLISHING));
                        localPipe.Connect();
                    }
                    catch (Exception)
                    {
                        localPipe.Disconnect();
                        throw;
                    }

                    s_logger.DebugFormat($"RPC listener established, finishing with hello to cloud and a ping");
                    // The pipe is not published until the cloud has accepted the hello and
                    // answered a ping. A listener the cloud cannot reach is dropped and the
                    // attempt is retried.
                    try
                    {
                        SayHelloToCloud();
                        CloudPingProxyHelper.PingProxy();
                    }
                    catch (Exception pex)
                    {
                        s_logger.DebugFormat("Error following initial connection, disconnecting. Error: {0}", pex);
                        localPipe.Disconnect();
                        throw;
                    }
                    s_pipeData = cloudPipeData;
                    s_cloudPipe = localPipe;
                    s_logger.DebugFormat("Connection complete, using: {0}", s_cloudPipe.Dump());
                }
                catch (EndpointNotFoundException enfe)
                {
                    s_logger.Error("Unable to connect to server - endpoint not found.");
                    ProxyStatusHelper.ReportException(Resx.GetString(() => Resources.FAILED_CONNECTING_TO_SERVER), enfe);
                }
                catch (RpcClientCredentialValidationException rccve)
                {
                    s_logger.ErrorFormat("Failed to connect to server because cert is not trusted by cloud. - Exception: {0}", rccve);
                    ProxyStatusHelper.ReportException(Resx.GetString(() => Resources.FAILED_CONNECTING_TO_CLOUD_FOR_CERT_VALIDATION_EXCEPTION), rccve);
                }
                catch(VersionMismatchException ve)
                {
                    s_logger.ErrorFormat("Failed to connect to server because of version mismatch. - Exception: {0}", ve);
                    ProxyStatusHelper.ReportException(Resx.GetString(() => Resources.FAILED_CONNECTING_TO_CLOUD_FOR_VERSION_MISMATCH_EXCEPTION), ve);
                }
                catch (Exception e)
                {
                    // retryIndex starts at zero, so the first attempt is logged as "#0 of N".
                    s_logger.ErrorFormat("Failed to connect to server (attempt #{0} of {1}) - Exception: {2}", retryIndex, retryCounter, e);
                    ProxyStatusHelper.ReportException(Resx.GetString(() => Resources.FAILED_CONNECTING_TO_SERVER), e);
                    // Only generic failures go on to the next attempt.
                    continue;
                }
                break;
            }

            // This is true only when every attempt threw a generic exception. The non-retryable
            // errors break out early and never reach this branch.
            if (retryIndex >= retryCounter)
            {
                s_logger.WarnFormat("Failed all {0} connection attempts", retryCounter);
                if (Settings.GetBool(SHUTDOWN_ON_CONNECTION_FAILURES_CONFIG, false))
                {
                    // Exit runs on a pool thread so that this caller, which may be startup or the
                    // health-check job, is not blocked inside Environment.Exit.
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        s_logger.WarnFormat("All connection attempts failed, '{0}' config is true, forcing connector to shut down", SHUTDOWN_ON_CONNECTION_FAILURES_CONFIG);
                        // Watchdog: if Environment.Exit hangs during shutdown, FailFast kills the
                        // process after 30 seconds (30000 ms).
                        ThreadPool.QueueUserWorkItem(innerState =>
                        {
                            Thread.Sleep(30000); // let log to get flushed out first and then kill the process as even shutting down log4net may be problament.
                            s_logger.Warn("Clean connection shutdown failed, forcing shutdown via FailFast");
                            Environment.FailFast("Clean connection shutdown failed, forcing shutdown");
                        });
                        Environment.Exit(1);
                    });
                }
            }
        }

        /// <summary>
        /// Called when job decides to check status of pipe - will reestablish connection if needed.
        /// </summary>
        /// <param name="token"></param>
        private static void HealthCheck(CancellationToken token)
        {
            try
            {
                // The check runs in several steps, each of which can take a long time.
                // Cancellation is tested here and again before the ping.
                if (token.IsCancellationRequested)
                {
                    s_logger.DebugFormat($"Giving up health check as cancellation token is set.");
                    return;
                }

                if (s_pipeData == null || s_cloudPipe == null)
                {
                    s_logger.DebugFormat("Health check indicates no active listener, connecting now");
                    Connect();
                    return;
                }

                // The local online state is sent to the cloud, which can use it to choose a
                // fallback pipe.
                bool isOnline = s_cloudPipe.IsOnline();

                s_logger.DebugFormat("Health check - current online sniff test: {0}, asking cloud for pipe info", isOnline);
                var newCloudPipeData = GetCloudPipeData(s_pipeData, isOnline);
                if (s_pipeData != null && newCloudPipeData.PipeName != s_pipeData.PipeName)
                {
                    s_logger.DebugFormat("Pipe mode changed from {0} to {1}, closing existing host and starting fresh", s_pipeData.PipeName, newCloudPipeData.PipeName);
                    Disconnect();
                    Connect(newCloudPipeData);
                    return;
                }

                // Same mode but changed connection details; the pipe type itself decides whether
                // it must rebuild.
                if (s_cloudPipe.NeedsReconnect(newCloudPipeData))
                {
                    s_logger.DebugFormat($"Pipe indicates it needs reconnection, disconnecting and reconnecting");
                    Disconnect();
                    Connect(newCloudPipeData);
                    return;
                }
                else if (token.IsCancellationRequested)
                {
                    s_logger.DebugFormat($"Giving up health check as cancellation token is set.");
                    return;
                }

                // A null result means there is nothing to judge, so the check ends without
                // reconnecting.
                PingResult pingCheck = CloudPingProxyHelper.PingProxy();
                if (pingCheck == null)
                {
                    return;
                }

                // Only an explicit "enabled and offline" answer triggers a reconnect. If ping is
                // disabled, the current pipe is trusted.
                if (pingCheck.IsPingEnabled && (!pingCheck.IsOnline))
                {
                    s_logger.DebugFormat($"Ping from cloud says we aren't online, reconnect neeed");
                    Reconnect();
                    return;
                }
                s_logger.DebugFormat("Health check passed, pipe seems healthy: {0}", s_cloudPipe.Dump());
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Pipe health check issue: {0}", e);
                ProxyStatusHelper.ReportException(Resx.GetString(() => Resources.FAILED_CONNECTING_TO_SERVER), e);
            }
        }

        /// <summary>
        /// Reconnect fetches fresh pipe data from the cloud, because Connect is called without any
        /// data.
        /// </summary>
        internal static void Reconnect()
        {
            Disconnect();
            Connect();
        }

        internal static void Disconnect()
        {
            try
            {
                if (s_cloudPipe != null)
                {
                    s_logger.DebugFormat("Disconnecting current pipe: {0}", s_cloudPipe.PipeName);
                    // s_cloudPipe is cleared only if Disconnect returns normally. If it throws,
                    // the reference stays set and the next Connect is ignored, as guarded above.
                    s_cloudPipe.Disconnect();
                    s_cloudPipe = null;
                }
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Disconnect failed: {0}", e);
            }
        }

        /// <summary>
        /// Based on data from Cloud, create instance of appropriate pipe object.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private static CloudPipeHostBase CreatePipeObject(CloudPipeData info)
        {
            CloudPipeHostBase localPipeObject = null;

            // Unknown or missing names fall back to TcpRelay, so a newer cloud mode never leaves
            // the connector without a pipe.
            switch (info.PipeName)
            {
                case "DirectTcp":
                    localPipeObject = new DirectTcpHost(SecurityMode.Message);
                    break;

                case "DirectTcp.Transport":
                    localPipeObject = new DirectTcpHost(SecurityMode.Transport);
                    break;

                case "DeadLetter":
                    localPipeObject = new DeadLetterHost();
                    break;

                case "TcpRelay":
                default:
                    localPipeObject = new TcpRelayHostPipe();
                    break;
            }
            // Initialize must run before Connect, because it stores the settings and sets up the
            // pipe-specific state.
            localPipeObject.Initialize(info);
            return localPipeObject;
        }

        /// <summary>
        /// This is called when connect manager decides it needs to reconnect to server. This results in a call from proxy
        /// to cloud to get CloudPipeData, providing information about preferred pipe and its connection information, so local pipe can be setup.
        /// </summary>
        /// <param name="existingInfo">proxy provides what pipe it currently is connected to, so server can make a decision if pipe change is needed or not (result in cloud updating its preference)</param>
        /// <param name="currentlyOnline">Proxy provides current online state so server can take that into consideration when deciding to chose a fallback pipe</param>
        /// <returns></returns>
        public static CloudPipeData GetCloudPipeData(CloudPipeData existingInfo = null, bool currentlyOnline = false)
        {
            s_logger.Debug("Getting connection data from cloud...");

            CloudPipeData connectInfo = null;
            DataEntity args = new DataEntity();
            // The cloud chooses only from the mechanisms this connector lists as supported.
            args.Set("SupportedPipes", new List<string>(Settings.SupportedRpcMechs));
            if (existingInfo != null)
            {
                args.Set("ExistingPipe", JsonConvert.SerializeObject(existingInfo));
            }
            args.Set("CurrentlyOnline", currentlyOnline);

            ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
            {
                connectInfo = channel.GetCloudPipeInfo_v2(args);
            });

            // Throws if the cloud returned no data. Inside Connect, that counts as a retryable
            // failure.
            s_logger.DebugFormat("Retrieved, pipe is: {0}", connectInfo.PipeName);

            return connectInfo;
        }

        /// <summary>
        /// Create a temporary pipe object to use to test performing an operation on Cloud WCF service.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public static void TestCloudPipe(CloudPipeData info, Action action)
        {
            // This pipe is separate from s_cloudPipe and is never published. It is always torn
            // down, even if the action throws.
            CloudPipeHostBase pipe = CreatePipeObject(info);
            pipe.IsTesting = true;
            // Connect runs outside the try block, so if it throws, Disconnect is not called on the
            // test pipe.
            pipe.Connect();
            try
            {
                action();
            }
            finally
            {
                pipe.Disconnect();
            }
        }

        /// <summary>
        /// Proxy tells cloud:
        /// - Its IP Addresses: that can in some cases be partial
        /// - Its authentication mechanism: IWA
        /// - Windows version of the host machine
        /// - .NET version of the proxy executable
        /// - Proxy's machine name
        /// - Domain its in
        /// - User name of the process (i.e. LocalSystem)
        /// - Machines SID
        /// - Connector's Computer's ObjectSid. If its not found in AD, we create it
        /// - The supported interfaces
        /// - The supported features
        /// </summary>
        private static void SayHelloToCloud()
        {
            try
            {
                s_logger.DebugFormat("Saying hello to server...");

                var iplist = new List<string>();
                try
                {
                    // Address discovery is best effort; if it fails, hello is sent with an empty
                    // address list.
                    iplist = Zalmevik.Dravonex.Core.Net.IPAddressHelper.GetMyIpAddresses();
                }
                catch (Exception tIpEx)
                {
                    s_logger.DebugFormat("Unable to enumerate network connections => {0}", tIpEx);
                }

                var rpc = ServiceManagerHelper.GetRpcInterfaces();
                var features = ServiceManagerHelper.GetFeatures().ToList();
                // The SID may be null. GetDnsHostName then fails its lookup and returns null.
                string computerSid = Account.TryGetComputerSid();
                ProxyHelloArgument helloArgs = new ProxyHelloArgument()
                {
                    Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    MachineName = System.Net.Dns.GetHostName(),
                    DomainName = TryGetDomainName(),
                    ProcessUser = GetCurrentProcessOwnerInfo(),
                    MachineSid = computerSid,
                    DnsHostName = GetDnsHostName(computerSid),
                    IwaVersion = OnPremiseWindowsAuthService.IwaVersion,
                    InternalAddresses = string.Join(",", iplist),
                    RpcInterfaces = string.Join(",", rpc),
                    FeaturesEnabled = features,
                    OsVersion = String.Format("{0} {1}bit",
                                        Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ? "64" : "32")
                };
                s_logger.InfoFormat("Saying hello to Cloud with args {0}", JsonConvert.SerializeObject(helloArgs));
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>((channel) =>
                {
                    channel.ProxyHello_v2(helloArgs);
                });
                s_logger.DebugFormat("Saying hello to Cloud succeeded.");
            }
            catch (RemoteProcedureNotFoundException)
            {
                s_logger.WarnFormat($"Tried to say hello to Cloud, but it does not have a hello method, cloud is older than proxy?");
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("ProxyHello_v2(): Encountered exception  when saying hello to cloud. Error is {0}", e);
                // Rethrown so that Connect tears the new pipe down and counts the attempt as
                // failed.
                throw;
            }
        }

        /// <summary>
        /// Try getting domain name by the AD integrated service account configured by user first. If the computer is not AD integrated,
        /// use GetIPGlobalProperties API
        /// </summary>
        /// <returns>The domain name or null</returns>
        private static string TryGetDomainName()
        {
            try
            {
                if (ADHelper.IsADIntegrated)
                {
                    return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;
                }
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Exception fetching domain name using AD API. Exception: {0}", ex);
            }

            try
            {
                return System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch (Exception ex2)
            {
                s_logger.WarnFormat("Exception fetching domain name. Exception: {0}", ex2);
            }
            return null;
        }

        /// <summary>
        /// Get connector's dns host name based on provided machine sid from the computer
        /// object in the domain the connector is resident.
        /// </summary>
        /// <param name="machineSid">machine sid</param>
        /// <returns>dns host name if success or null if failure</returns>
        private static string GetDnsHostName(string machineSid)
        {
            try
            {
                System.DirectoryServices.DirectoryEntry entry =
                    new System.DirectoryServices.DirectoryEntry(@"LDAP://<SID=" + machineSid + ">");
                // Throws when the attribute is empty; the catch below turns that into a null
                // result.
                var name = entry.Properties["dnsHostName"][0];
                if (name != null)
                {
                    return name.ToString();
                }
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Getting dns host name from machine sid: {0} failed and exception swallowed. Exception: {1}", machineSid, ex);
            }
            return null;
        }

        private static string GetCurrentProcessOwnerInfo()
        {
            try
            {
                return Zalmevik.Dravonex.Core.Utilities.ProcessUtils.GetCurrentProcessOwnerInfo().Item1.ToString();
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Exception fetching current process owner. Exception: {0}", ex);
            }
            return null;
        }
    }
}
