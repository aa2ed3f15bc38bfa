/*
 * Gets an authenticated HTTP session to a cloud tenant and drives multi-factor and self-service
 * authentication calls over it, plus several diagnostic checks. A session is built in one of two
 * ways: a stored client certificate is presented to the tenant's negotiatecertsecurity endpoint,
 * or a one-time pass is fetched from an on-premises connector's sitecheck page and exchanged at
 * the tenant's sso endpoint for cookies, in both cases optionally followed by impersonating a
 * user. ConnectTenant runs first from StartChallenge, StartAuthenticationForUnlock and
 * StartAuthenticationForPasswordReset and leaves the session in Client and the host in Tenant.
 * Those entry points then seed Post (and ChallengeId or PortalTenant), which the public
 * AdvanceAuthentication reads on every later call. Shared fields sit behind per-field
 * reader-writer locks, and connector availability is tracked in ConnectorStatus across calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Common;
using Newtonsoft.Json;

using AgentCommon = Zalmevik.DirectAuthorize.Agent.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class CloudHttpService : ICisService, IDisposable
    {
        /// <summary>
        /// Raised when the startimpersonate reply cannot be parsed or reports no success; the
        /// reply's Message is carried in ErrorMessage, which the diagnostic checks copy into their
        /// result messages.
        /// </summary>
        public class StartImpersonateFailureException : Exception
        {
            /// <summary>
            /// Set after construction with the parameterless constructor, so it is separate from,
            /// and usually different from, the base Exception.Message.
            /// </summary>
            public string ErrorMessage { get; set; }
            public StartImpersonateFailureException() : base() { }
            public StartImpersonateFailureException(string message) : base(message) { }
            public StartImpersonateFailureException(string message, Exception inner) : base(message, inner) { }
        }

        /// <summary>
        /// Carries the whole startauthentication reply so callers can inspect it; thrown when the
        /// reply holds an IdpRedirectUrl and when password reset is requested but the reply's
        /// client hints do not allow it.
        /// </summary>
        public class StartAuthenticationException : Exception
        {
            public Zalmevik.DirectAuthorize.Agent.Common.RestResponses.ChallengeResponse StartAuthenticationResponse { get; private set; }
            public StartAuthenticationException(string message, Zalmevik.DirectAuthorize.Agent.Common.RestResponses.ChallengeResponse callResponse) : base(message) 
            {
                StartAuthenticationResponse = callResponse;
            }
        }

        /// <summary>
        /// Each shared field below has its own lock, so reading Tenant never waits on a writer of
        /// ChallengeId or Client; the locks guard only the single read or write, not a sequence of
        /// calls.
        /// </summary>
        private ReaderWriterLockSlim m_tenantLock = new ReaderWriterLockSlim();
        private string m_tenant;
        public string Tenant
        {
            get
            {
                m_tenantLock.EnterReadLock();
                try
                {
                    return m_tenant;
                }
                finally
                {
                    m_tenantLock.ExitReadLock();
                }
            }
            private set
            {
                m_tenantLock.EnterWriteLock();
                try
                {
                    m_tenant = value;
                }
                finally
                {
                    m_tenantLock.ExitWriteLock();
                }
            }
        }

        private ReaderWriterLockSlim m_portalTenantLock = new ReaderWriterLockSlim();
        private string m_portalTenant;
        /// <summary>
        /// Host returned by the startauthentication step, either the current Tenant or the PodFqdn
        /// the reply pointed to; the private AdvanceAuthentication posts to this host instead of
        /// Tenant for the two self-service request types.
        /// </summary>
        public string PortalTenant
        {
            get
            {
                m_portalTenantLock.EnterReadLock();
                try
                {
                    return m_portalTenant;
                }
                finally
                {
                    m_portalTenantLock.ExitReadLock();
                }
            }
            private set
            {
                m_portalTenantLock.EnterWriteLock();
                try
                {
                    m_portalTenant = value;
                }
                finally
                {
                    m_portalTenantLock.ExitWriteLock();
                }
            }
        }

        private ReaderWriterLockSlim m_challengeIdLock = new ReaderWriterLockSlim();
        private string m_challengeId;
        /// <summary>
        /// Challenge state id from the cssintegration reply; StartChallenge resets it to empty
        /// before authenticating, and the public AdvanceAuthentication sends it back to
        /// cssintegration once a challenge completes.
        /// </summary>
        private string ChallengeId
        {
            get
            {
                m_challengeIdLock.EnterReadLock();
                try
                {
                    return m_challengeId;
                }
                finally
                {
                    m_challengeIdLock.ExitReadLock();
                }
            }
            set
            {
                m_challengeIdLock.EnterWriteLock();
                try
                {
                    m_challengeId = value;
                }
                finally
                {
                    m_challengeIdLock.ExitWriteLock();
                }
            }
        }

        private ReaderWriterLockSlim m_clientLock = new ReaderWriterLockSlim();
        private HttpClient m_client;
        /// <summary>
        /// The session client every tenant request goes through; the setter only swaps the
        /// reference, so code replacing it disposes the old instance first, as ConnectTenant does.
        /// </summary>
        private HttpClient Client 
        {
            get
            {
                m_clientLock.EnterReadLock();
                try
                {
                    return m_client;
                }
                finally
                {
                    m_clientLock.ExitReadLock();
                }
            }
            set
            {
                m_clientLock.EnterWriteLock();
                try
                {
                    m_client = value;
                }
                finally
                {
                    m_clientLock.ExitWriteLock();
                }
            }
        }

        private ReaderWriterLockSlim m_postLock = new ReaderWriterLockSlim();
        private Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication m_post;
        /// <summary>
        /// Session and tenant ids from the start step. The getter hands out a clone, so each caller
        /// owns and must dispose its copy (the public AdvanceAuthentication wraps it in using); the
        /// setter disposes the previous stored value before storing the new one.
        /// </summary>
        private Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication Post
        {
            get
            {
                m_postLock.EnterReadLock();
                try
                {
                    return (Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication)m_post.Clone();
                }
                finally
                {
                    m_postLock.ExitReadLock();
                }
            }
            set
            {
                m_postLock.EnterWriteLock();
                try
                {
                    if (m_post != null) m_post.Dispose();
                    m_post = value;
                }
                finally
                {
                    m_postLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Candidate connectors with their availability; replaced wholesale by the override
        /// settings and rebuilt by GetOtp after availability changes, so callers holding the old
        /// list see stale objects.
        /// </summary>
        public List<Zalmevik.DirectAuthorize.Agent.Common.ConnectorStatus> ConnectorStatus
        {
            get;
            private set;
        }

        public List<string> MFAMechanisms
        {
            get;
            set;
        }

        public enum Type
        {
            mfalogin,
            dzdoexecute,
            selfservicepasswordreset,
            selfserviceunlock,
            // a service for the diagnostics checks only, which send no cssintegration request
            CLOUD
        }

        /// <summary>
        /// When supplied, used for connector and session requests in place of handlers built here;
        /// connector clients are created with disposeHandler false for it so the injected handler
        /// outlives them.
        /// </summary>
        private HttpMessageHandler CustomHandler;
        private ICisSettingSource Settings;
        private Type RequestType;
        private bool m_disposed;
        /// <summary>
        /// Shared by every instance and guarded by locking on itself; NetworkChanged restarts it
        /// and HasPreferred uses the elapsed time to judge whether a preferred connector was last
        /// confirmed before the network changed.
        /// </summary>
        private static Stopwatch g_nicChangedStopWatch = new Stopwatch();
        /// <summary>
        /// One static generator for picking among equally suitable connectors, so instances created
        /// in quick succession do not share a time-based seed.
        /// </summary>
        private static readonly Random g_rand = new Random();

        public Type ServiceType
        {
            get { return RequestType; }
        }

        /// <summary>
        /// The shorter constructors chain to the full one; this one reads settings from
        /// AgentCloudSettings and uses no custom handler, and the next one passes no analytics
        /// data.
        /// </summary>
        public CloudHttpService(Type requestType, List<Zalmevik.DirectAuthorize.Agent.Common.ConnectorStatus> connectorStatus, AnalyticsData analytics = null, bool ExplicitUpnFailed = false) : this(requestType, connectorStatus, new AgentCloudSettings(), customHandler:null, analytics:analytics) { }
        public CloudHttpService(Type requestType, List<Zalmevik.DirectAuthorize.Agent.Common.ConnectorStatus> connectorStatus, ICisSettingSource settingsSource) : this(requestType, connectorStatus, settingsSource, customHandler: null, analytics:null) { }
        public CloudHttpService(Type requestType, List<Zalmevik.DirectAuthorize.Agent.Common.ConnectorStatus> connectorStatus, ICisSettingSource settingsSource, HttpMessageHandler customHandler, AnalyticsData analytics)
        {
            RequestType = requestType;
            ConnectorStatus = connectorStatus;
            Settings = settingsSource;
            CustomHandler = customHandler;
            Analytics = analytics;
            MFAMechanisms = new List<string>();
        }

        /// <summary>
        /// Runs only when Dispose was not called; Dispose(false) releases nothing and just marks
        /// the instance disposed.
        /// </summary>
        ~CloudHttpService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The order matters: Client is read and cleared through its property, which takes
        /// m_clientLock, so it is released before that lock is disposed; m_post is released
        /// directly because m_postLock is already gone and the Post getter would clone anyway. Once
        /// the locks are nulled, the lock-guarded properties can no longer be used.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed) return;

            if (disposing)
            {
                if (m_postLock != null)
                {
                    m_postLock.Dispose();
                    m_postLock = null;
                }
                if (m_challengeIdLock != null)
                {
                    m_challengeIdLock.Dispose();
                    m_challengeIdLock = null;
                }
                if (m_tenantLock != null)
                {
                    m_tenantLock.Dispose();
                    m_tenantLock = null;
                }
                if (Client != null)
                {
                    Client.Dispose();
                    Client = null;
                }
                if (m_clientLock != null)
                {
                    m_clientLock.Dispose();
                    m_clientLock = null;
                }
                if (m_post != null)
                {
                    m_post.Dispose();
                    m_post = null;
                }
            }
            m_disposed = true;
        }

        /// <summary>
        /// Proxy used by the most recent ConnectTenant; the private StartAuthentication reuses it
        /// for its separate client so both reach the tenant the same way.
        /// </summary>
        private Uri m_lastProxy = null;
        /// <summary>
        /// Tries the certificate route first unless SkipCertAuth is set: picks the tenant from the
        /// connectors, performs a silent cloud join when needed, then builds a certificate client.
        /// Any failure there except an impersonation failure is logged and falls through to the
        /// connector route, as does a null client (no stored certificate or a swallowed
        /// impersonation failure). The connector route fetches an OTP and exchanges it for a
        /// session; Client may still end up null, which callers turn into an exception.
        /// </summary>
        void ConnectTenant(ICisUser user = null, CancellationTokenSource source = null, bool updateLastAccessRegistry = true)
        {
            if (Client != null)
            {
                Client.Dispose();
                Client = null;
            }
            // Cleared so a failed attempt does not leave the previous tenant host behind for the
            // next request.
            Tenant = null;

            Log.Verbose("Initializing...");
            // Must run before GetDefaultTenants because it can replace ConnectorStatus with
            // connectors built from the override settings.
            GetConnectorStatusIfOverride();
            var skipCertAuth = Zalmevik.DirectAuthorize.Common.AgentSettings.SkipCertAuth;
            if (!skipCertAuth)
            {
                try
                {
                    // Takes the first entry; GetDefaultTenants returns URIs of one tenant only, so
                    // any entry names the same tenant.
                    var tenants = GetDefaultTenants(ConnectorStatus);
                    if (tenants != null && tenants.Any())
                    {
                        Tenant = tenants[0].DnsSafeHost;
                        if (updateLastAccessRegistry)
                        {
                            // save the last accessed tenant url to the registry
                            Zalmevik.DirectAuthorize.Common.AgentSettings.LastAccessTenantUrl = tenants.First().OriginalString;
                        }
                        // if the user is quick-join user, the tenant cert doesn't exist and then explicit authentication doesn't work.
                        // probe the tenant by sitecheck and get otp code from connector.
                        TrySilentCloudJoin(user);
                        // Only the configured proxy override is used on this route; the
                        // connector's own proxy setting is applied only on the connector route
                        // through GetWebProxy.
                        var webproxy = string.IsNullOrEmpty(Settings.WebProxyOverride) ? null : new Uri(Settings.WebProxyOverride);
                        Client = GetCloudClient(webproxy, user: user);
                        m_lastProxy = webproxy; // save for later usage
                    }
                }
                catch (StartImpersonateFailureException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Log.Verbose("Failed to talk to cloud {0}, fallback to cloud connector connection: {1}", Tenant, ex);
                    if (Client != null)
                    {
                        Client.Dispose();
                        Client = null;
                    }
                }
            }

            // The certificate route produced a session, so no OTP is needed.
            if (Client != null) return;

            Log.Verbose("Retrieving the OTP...");
            // The wrapper throws when no connector yields an OTP, so past this call both the reply
            // and connector are set; the braces below only scope the logging and assignments.
            var sitecheckResponse = GetOtp(user, out Connector connector);
            {
                Log.Verbose("sitecheck reply: {0}", sitecheckResponse);
                Log.Verbose("Retrieved the OTP");

                Log.Verbose("Select the connector: '{0}' for cloud authentication", connector);
                // The tenant now comes from the connector that answered, which may differ from the
                // host chosen on the certificate route.
                Tenant = connector.Tenant.DnsSafeHost;
                if (updateLastAccessRegistry)
                    Zalmevik.DirectAuthorize.Common.AgentSettings.LastAccessTenantUrl = connector.Tenant.OriginalString;

                Log.Verbose("Retrieving the cookie...");
                Uri webproxy = GetWebProxy(connector);

                // Null when impersonation fails and IsAlwaysShowMFAChallengesBeforeFailure is off;
                // the caller then throws because Client is not initialized.
                this.Client = this.GetSessionClient(sitecheckResponse.Otp, webproxy, user);

                Log.Verbose("Retrieved the cookie");
                Log.Verbose("Initialization has completed");
                m_lastProxy = webproxy;
            }
        }

        /// <summary>
        /// The user must be non-null even though the parameter defaults to null, because its Upn is
        /// read for startauthentication. Stores session and tenant ids in Post so later
        /// AdvanceAuthentication calls continue the same session against PortalTenant.
        /// </summary>
        public ChallengeResponse StartAuthenticationForUnlock(ICisUser user = null, CancellationTokenSource source = null)
        {
            this.ConnectTenant(user, source, updateLastAccessRegistry:true);
            if (this.Client == null) throw new Exception("Client has not been initialized");

            var startAuthenticationResult = this.StartAuthentication(user.Upn);
            Log.Verbose("StartAuthentication Reply: {0}", startAuthenticationResult);
            if (!startAuthenticationResult.Success) throw new Exception("Start Authentication return failure");

            // Seeds the shared session state; AdvanceAuthentication copies these two ids into
            // every post it sends.
            this.Post = new Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication
            { 
                SessionId = startAuthenticationResult.Result.SessionId, 
                TenantId = startAuthenticationResult.Result.TenantId
            };

            return startAuthenticationResult;
        }

        /// <summary>
        /// Same start as the unlock flow, then immediately advances with the ForgotPassword action.
        /// Post is stored before the hint check, so it is already replaced even when the method
        /// throws StartAuthenticationException because the reply lacks client hints or disallows
        /// forgotten passwords.
        /// </summary>
        public AuthenticationResponse StartAuthenticationForPasswordReset(ICisUser user = null, CancellationTokenSource source = null)
        {
            this.ConnectTenant(user, source, updateLastAccessRegistry: true);
            if (this.Client == null) throw new Exception("Client has not been initialized");

            var startAuthenticationResult = this.StartAuthentication(user.Upn);
            Log.Verbose("StartAuthentication Reply: {0}", startAuthenticationResult);
            if (!startAuthenticationResult.Success)
            {
                throw new Exception("Start Authentication return failure");
            }

            this.Post = new Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication
            {
                SessionId = startAuthenticationResult.Result.SessionId,
                TenantId = startAuthenticationResult.Result.TenantId
            };

            // Works on a private copy so the ForgotPassword action is not stored in the shared
            // Post used by later calls.
            Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication post = (Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication)this.Post.Clone();
            post.Action = "ForgotPassword";

            if (startAuthenticationResult.Result?.ClientHints == null ||
                !(startAuthenticationResult.Result.ClientHints.AllowForgotPassword))
            {
                throw new StartAuthenticationException(string.Format("Forgot Password is not allowed for {0}", user.Upn),
                    startAuthenticationResult);
            }
            else {
                // For this request type the private AdvanceAuthentication posts to PortalTenant,
                // the host startauthentication settled on.
                return this.AdvanceAuthentication(post);
            }
        }

        /// <summary>
        /// Three outcomes from the cssintegration call: success returns that reply unchanged;
        /// ChallengeRequired records the challenge id, starts the challenge and stores its session
        /// in Post, returning the challenge reply; any other error returns the failed reply. A null
        /// authenticate reply makes the method return null.
        /// </summary>
        public Zalmevik.DirectAuthorize.Agent.Common.RestResponses.Response StartChallenge(ICisUser user = null, CancellationTokenSource source = null)
        {
            ConnectTenant(user, source, updateLastAccessRegistry: true);
            if (Client == null) throw new Exception("Client has not been initialized");

            ChallengeId = string.Empty; // initialize here in case anything goes wrong during the authenticate step
            ChallengeResponse startChallengeResult = null;
            var authenticateResult = this.Authenticate();
            if (authenticateResult != null)
            {
                Log.Verbose("{0} reply: {1}", RequestType, authenticateResult);
                if (authenticateResult.Success)
                {
                    Log.Verbose("Challenge is skipped");
                    return authenticateResult;
                }
                else if (authenticateResult.ErrorId == REST_AUTHENTICATION_CHALLENGE_REQUIRED)
                {
                    // Kept for the final Authenticate(challengeId) that the public
                    // AdvanceAuthentication issues once all challenges pass.
                    this.ChallengeId = authenticateResult.Result.ChallengeId;
                    Log.Verbose("Challenge is required");

                    Log.Verbose("Querying challenge mechanisms...");
                    startChallengeResult = this.StartChallenge(authenticateResult.Result.ChallengeId);
                    Log.Verbose("startchallenge reply: {0}", startChallengeResult);
                    // Session ids come from the startchallenge reply, not the authenticate reply;
                    // later advance calls depend on them.
                    this.Post = new Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication { SessionId = startChallengeResult.Result.SessionId, TenantId = startChallengeResult.Result.TenantId };
                }
                else
                {
                    Log.Verbose("Authentication is failed: {0}", authenticateResult);

                    return authenticateResult;
                }
            }
            return startChallengeResult;
        }

        /// <summary>
        /// Groups connectors by TenantId and returns tenant URIs only when every connector belongs
        /// to one tenant, one URI per connector, so duplicates are possible. For example three
        /// connectors of one tenant give three equal URIs, while connectors spread over two tenant
        /// ids give an empty list, which callers treat as no tenant. With no connectors it falls
        /// back to the cached CurrentTenantUrl, or an empty list when that is unset.
        /// </summary>
        private static List<Uri> GetDefaultTenants(List<Zalmevik.DirectAuthorize.Agent.Common.ConnectorStatus> connectStatus)
        {
            var value = new List<Uri>();
            if (connectStatus != null && connectStatus.Any())
            {
                // All return tenant host name including '/'
                var tus = connectStatus.ToLookup(c => c.Connector.TenantId, c => c.Connector.Tenant);
                if (tus.Count == 1)
                {
                    value = tus.First().ToList();
                }
            }
            else
            {
                Log.Verbose("No connectors found, use the cached tenant url: {0}", Zalmevik.Garratia.Utilities.NoneIfNullOrEmpty(Zalmevik.DirectAuthorize.Common.AgentSettings.CurrentTenantUrl));
                // This should only happen after a recent tenant url change
                // due to connector disconnect, therefore use the current cached
                // tenant url directly.
                if (!string.IsNullOrEmpty(Zalmevik.DirectAuthorize.Common.AgentSettings.CurrentTenantUrl))
                {
                    // Note, this is done this way instead of just returning null because
                    // we want to return a non-zero count list.
                    value.Add(new Uri(Zalmevik.DirectAuthorize.Common.AgentSettings.CurrentTenantUrl));
                }
            }
            return value;
        }

        private void GetConnectorStatusIfOverride()
        {
            string connectors = Settings.ConnectorOverride;
            string tenantUrl = Settings.TenantOverride;

            if (string.IsNullOrEmpty(connectors)) return;
            if (string.IsNullOrEmpty(tenantUrl)) return;

            var urls = connectors.Split(',');
            this.ConnectorStatus = new List<ConnectorStatus>();
            foreach (var url in urls)
            {
                this.ConnectorStatus.Add(new ConnectorStatus(GetConnector(new Uri(tenantUrl), new Uri(url))));
            }
            Log.Verbose("Use connector override value: '{0}'", connectors);
        }

        /// <summary>
        /// A new random Guid per call means override connectors get a fresh identity on every run,
        /// so availability tracked by Guid does not carry over between runs.
        /// </summary>
        private static Connector GetConnector(Uri tenantUrl, Uri connectorUrl)
        {
            Connector connector = new Connector(Guid.NewGuid());
            connector.Tenant = tenantUrl;
            connector.IwaHostName = connectorUrl.DnsSafeHost;
            if (connectorUrl.Scheme == Uri.UriSchemeHttps)
            {
                // Regular https connection
                connector.IsHttpsEnabled = true;
                connector.SecurePort = (uint)connectorUrl.Port;
            }
            else
            {
                // Eg http only
                connector.IsHttpsEnabled = false;
                connector.Port = (uint)connectorUrl.Port;
            }
            return connector;
        }

        /// <summary>
        /// Picks the available connector with the most recent LastUpdate that is still within
        /// ConnectorPersistentTimeout: ts shrinks to each accepted age, so later connectors must be
        /// newer to win, and on equal ages the later one wins because of &gt;=. For example with a
        /// 10 minute timeout and connectors updated 3 and 7 minutes ago, the 3 minute one is chosen
        /// and ts becomes 3 minutes.
        /// </summary>
        private ConnectorStatus HasPreferred(IEnumerable<ConnectorStatus> connectors)
        {
            var ts = Settings.ConnectorPersistentTimeout;
            ConnectorStatus selected = null;
            var now = DateTime.UtcNow;
            var s =  connectors.Where(c => c.Available && c.LastUpdate != null);
            foreach (var c in s) {
                var diff = now.Subtract(c.LastUpdate.Value);
                if (ts >= diff)
                {
                    selected = c;
                    ts = diff;
                }
            }

            // if nic changed event happened, update following logic
            lock (g_nicChangedStopWatch)
            {
                // Elapsed below ts means the network changed after the chosen connector was last
                // confirmed, so the preference is dropped; for example a change 1 minute ago beats
                // a connector confirmed 3 minutes ago. Once elapsed reaches the full timeout the
                // stopwatch is stopped and no longer affects selection.
                if (g_nicChangedStopWatch.IsRunning)
                {
                    if (g_nicChangedStopWatch.Elapsed < ts)
                    {
                        selected = null;
                    }
                    else if (g_nicChangedStopWatch.Elapsed >= Settings.ConnectorPersistentTimeout)
                    {
                        g_nicChangedStopWatch.Stop();
                    }
                }
            }

            return selected;
        }

        /// <summary>
        /// Static, so one call affects connector preference in every instance; Reset then Start
        /// restarts timing from zero even if it was already running.
        /// </summary>
        public static void NetworkChanged()
        {
            lock (g_nicChangedStopWatch)
            {
                g_nicChangedStopWatch.Reset();
                g_nicChangedStopWatch.Start();
            }
        }

        /// <summary>
        /// Keeps connectors for which any local address of the given family shares a subnet with
        /// any of the connector's resolved addresses; a connector with no resolved addresses is
        /// treated as an empty list and never matches.
        /// </summary>
        List<ConnectorStatus> FindConnectorOnSameSubnet(IEnumerable<ConnectorStatus> connectorStatus, IReadOnlyCollection<NetworkUtil.NICInformation> ipaddr, System.Net.Sockets.AddressFamily type)
        {
            return connectorStatus.Where(conn => { return (ipaddr.Any(addr => addr.Address.AddressFamily == type && (conn.Connector.ResolvedIPAddress ?? new System.Net.IPAddress[0]).Any(dnsAddr => addr.IsSameSubnet(dnsAddr)))); }).ToList();
        }

        /// <summary>
        /// Narrows the candidates step by step and picks one: the preferred connector wins
        /// outright, then available connectors (plus unavailable ones whose mark has expired), then
        /// those in the machine's site, then those on a local IPv4 subnet, or IPv6 when enabled and
        /// IPv4 finds none. Each narrowing is applied only if it leaves at least one candidate, and
        /// the final pick is random. Returns null when nothing remains.
        /// </summary>
        private ConnectorStatus FindConnector(IEnumerable<ConnectorStatus> connectorStatus)
        {
            // check fail-over
            // if the persistent connector is configured
            var persistent = HasPreferred(connectorStatus);
            if (persistent != null)
            {
                Log.Verbose("Select persistent connector: '{0}'", persistent.Connector);
                return persistent;
            }

            // find available connector
            connectorStatus = connectorStatus.Where(c =>
            {
                // An unavailable connector comes back only once its LastUpdate is older than
                // InvalidConnectorTimeout; for example with a 5 minute timeout, one last updated 6
                // minutes ago is included again, while one without a LastUpdate stays out.
                if (!c.Available)
                    return c.LastUpdate is DateTime dt && DateTime.UtcNow.Subtract(dt) > Settings.InvalidConnectorTimeout;

                return true;
            });
            Log.Verbose("List of connectors: {0}", string.Join(", ", connectorStatus.Select(x => string.Format("{0} ({1})", x.Connector.IwaHostName, x.Connector.LastResolvedAddressListString)).ToArray()));

            // find connector in same site
            string currentSite = string.Empty;
            try
            {
                // A failure to read the site name is only logged; selection then continues without
                // the site step.
                currentSite = Zalmevik.Garratia.SystemInfo.GetSiteName();
            }
            catch (Exception ex)
            {
                Log.Verbose("Cannot get the local site name. Reason: {0}", ex);
            }
            if (!string.IsNullOrEmpty(currentSite))
            {
                var selected = connectorStatus.Where(c => c.Connector.Site == currentSite).ToList();

                if (selected.FirstOrDefault() == null) Log.Verbose("Cannot find connector from the same site: '{0}'", currentSite);
                else connectorStatus = selected;
            }
            else
            {
                Log.Verbose("Cannot retrieve the current site of the client");
            }

            // Cached NIC data is refreshed once when empty; if it is still null the subnet step is
            // skipped.
            var ipaddr = NetworkUtil.NICInformationList;
            if (ipaddr == null || ipaddr.Count == 0)
            {
                NetworkUtil.UpdateNicInformation();
                ipaddr = NetworkUtil.NICInformationList;
            }

            // find connector on same subnet
            if (ipaddr != null)
            {
                var selected = this.FindConnectorOnSameSubnet(connectorStatus, ipaddr, System.Net.Sockets.AddressFamily.InterNetwork);

                //enable IPv6 connector selection
                if (Zalmevik.DirectAuthorize.Common.AgentSettings.EnabledIPv6ConnectorSelection && selected.FirstOrDefault() == null)
                {
                    selected = this.FindConnectorOnSameSubnet(connectorStatus, ipaddr, System.Net.Sockets.AddressFamily.InterNetworkV6);
                }

                if (selected.FirstOrDefault() != null)
                {
                    connectorStatus = selected;
                }
            }

            // connectorStatus may still be a deferred query here, so Count and ElementAt each
            // enumerate it and reevaluate the availability filter.
            var count = connectorStatus.Count();
            if (count == 0)
            {
                Log.Error("No connectors have been found");
                return null;
            }

            Log.Verbose("Selecting connector from: {0}", string.Join(", ", connectorStatus.Select(x => string.Format("{0} ({1})", x.Connector.IwaHostName, x.Connector.LastResolvedAddressListString)).ToArray()));
            // Next's upper bound is exclusive, so with three candidates the index is 0, 1 or 2; a
            // single candidate skips the generator.
            return connectorStatus.ElementAt(count == 1 ? 0 : g_rand.Next(0, count));
        }

        /// <summary>
        /// Returns exactly one URL: HTTPS on SecurePort when the connector enables it, otherwise
        /// HTTP on Port; the port is set explicitly, so a default port still appears in the built
        /// URI.
        /// </summary>
        private static List<Uri> GetConnectorUrls(Connector connector)
        {
            var uris = new List<Uri>();

            UriBuilder ub = new UriBuilder();
            ub.Host = connector.IwaHostName;
            if (connector.IsHttpsEnabled)
            {
                ub.Scheme = Uri.UriSchemeHttps; 
                ub.Port = (int)connector.SecurePort; 
                uris.Add(ub.Uri);
            }
            else
            {
                ub.Scheme = Uri.UriSchemeHttp;
                ub.Port = (int)connector.Port;
                uris.Add(ub.Uri);
            }

            return uris;
        }

        /// <summary>
        /// Adapts the core lookup for the login path: no connectors becomes a generic exception, a
        /// network problem also writes a Windows event log entry under the user's SID (or the
        /// LocalSystem SID without a user), and a null reply throws. Other exception types
        /// propagate unchanged, and only untrusted-TLS connector errors are surfaced.
        /// </summary>
        private SiteCheckResponse GetOtp(ICisUser user, out Connector connector)
        {
            SiteCheckResponse sitecheckResponse = null;
            try
            {
                sitecheckResponse = GetOtp(out connector, true, Settings.IgnoreIwaCertError);
            }
            catch (NotFoundException ex)
            {
                Log.Error(ex.Message);
                throw new Exception("Failed to get OTP from connector", ex);
            }
            catch (WebProblemException ex)
            {
                string eventLog = string.Format("Cannot connect to Zalmevik connector for MFA. Reason: {0}", ex.Message);
                LogWindowsEvent.LogEvent("DirectAuthorize Agent", user != null ? user.Sid.ToString() : new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).ToString(), (ushort)EventLogEntryType.Error, 0, eventLog);
                throw new Exception("Failed to get OTP from connector", ex);
            }
            if (sitecheckResponse == null) throw new Exception("Failed to get OTP from connector : Null Response");

            return sitecheckResponse;
        }

        /// <summary>
        /// Tries connectors one at a time, chosen by FindConnector, until one returns an OTP; each
        /// connector that fails or returns no OTP is marked unavailable before the next pick.
        /// Diagnostic callers relax the flags so they can tell TLS trust problems, network errors
        /// and OTP-less replies apart.
        /// </summary>
        private AgentCommon.RestResponses.SiteCheckResponse GetOtp(out Connector connector, bool onlyThrowUntrustedTls = true, bool ignoreIwaCertError = false, bool otpMissAsFail = true, bool getHttpsErrorFirst = false, TimeSpan? httpTimeout = null)
        {
            if (this.ConnectorStatus == null || this.ConnectorStatus.Count == 0)
            {
                throw new NotFoundException("No connectors have been found");
            }

            // When every connector is marked down, all are reset to available so a completely
            // failed set is retried instead of yielding nothing.
            if (this.ConnectorStatus.All(c => !c.Available))
            {
                Log.Verbose("All connectors are marked as not available");
                this.ConnectorStatus.ForEach(c => c.SetAvailablility(true));
            }

            // Keyed by connector Guid; a duplicate Guid makes ToDictionary throw. The values are
            // the same status objects as in the list, so availability set through the dictionary
            // changes them in place.
            Dictionary<Guid, ConnectorStatus> sortedConnectorStatus = ConnectorStatus.ToDictionary(c => c.Connector.Guid, c => c);
            HttpMessageHandler h = GetIwaHttpMessageHandler(ignoreIwaCertError);
            Exception anyNetEx = null;
            Exception trustException = null;
            Connector lastException = null;
            SiteCheckResponse lastResults = null;

            Log.Verbose("Start getting OTP...");
            // disposeHandler is false only for the injected custom handler, so this client
            // disposes handlers built for it but leaves the injected one usable.
            using (var client = new HttpClient(h, h != this.CustomHandler) { Timeout = httpTimeout ?? AgentSettings.HttpTimeout })
            {
                var connectorstatus = FindConnector(sortedConnectorStatus.Values);
                while (connectorstatus != null)
                {
                    try
                    {
                        var siteCheckResults = GetOtpFromConnector(client, connectorstatus.Connector, onlyThrowUntrustedTls);

                        // Success: remember the connector, mark it available and publish the
                        // updated statuses before returning.
                        if (siteCheckResults != null && !string.IsNullOrEmpty(siteCheckResults.Otp))
                        {
                            connector = connectorstatus.Connector;

                            if (sortedConnectorStatus.ContainsKey(connectorstatus.Connector.Guid))
                            {
                                sortedConnectorStatus[connectorstatus.Connector.Guid].SetAvailablility(true);
                                this.ConnectorStatus = sortedConnectorStatus.Values.ToList();
                            }
                            return siteCheckResults;
                        }
                        else if (siteCheckResults != null && !otpMissAsFail)
                        {
                            lastException = connectorstatus.Connector;
                            lastResults = siteCheckResults;
                        }
                        else if (siteCheckResults != null) 
                        {
                            Log.Error("Get Otp with none code: ", siteCheckResults);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the first failure is kept; a TLS trust failure is also kept
                        // separately when getHttpsErrorFirst is set so it can outrank other
                        // errors.
                        anyNetEx = anyNetEx ?? ex;

                        if (getHttpsErrorFirst && trustException == null && WebProblemException.IsTrustFailure(ex))
                        {
                            trustException = ex;
                        }
                    }

                    // A null reply without an exception also reaches this point, so that connector
                    // is marked unavailable as well.
                    if (sortedConnectorStatus.ContainsKey(connectorstatus.Connector.Guid))
                    {
                        sortedConnectorStatus[connectorstatus.Connector.Guid].SetAvailablility(false);
                    }

                    connectorstatus = this.FindConnector(sortedConnectorStatus.Values);
                }
                this.ConnectorStatus = sortedConnectorStatus.Values.ToList();

            }

            // Precedence after all candidates are exhausted: a trust failure, then the first
            // network failure, then the last OTP-less reply with its connector, or null with a
            // null connector when nothing was recorded.
            if (trustException != null)
            {
                throw trustException;
            }

            if (anyNetEx != null)
            {
                throw anyNetEx;
            }

            connector = lastException;
            return lastResults;
        }

        /// <summary>
        /// An ignoreIwaCertError request always gets a new WebRequestHandler, taking precedence
        /// over any custom handler; otherwise the custom handler is used, or a new
        /// HttpClientHandler when there is none. Both built handlers send the process's default
        /// Windows credentials and bypass any proxy, so connectors are reached directly.
        /// </summary>
        private HttpMessageHandler GetIwaHttpMessageHandler(bool ignoreIwaCertError)
        {
            HttpMessageHandler httpMessageHandler = this.CustomHandler;

            if (ignoreIwaCertError)
            {
                WebRequestHandler webRequestHandler = new WebRequestHandler();
                webRequestHandler.UseDefaultCredentials = true;
                webRequestHandler.UseProxy = false;
                webRequestHandler.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) =>
                {
                    return true;
                };
                httpMessageHandler = webRequestHandler;
            }
            else if (httpMessageHandler == null)
            {
                HttpClientHandler httpClientHandler = new HttpClientHandler();
                httpClientHandler.UseDefaultCredentials = true;
                httpClientHandler.UseProxy = false;
                httpMessageHandler = httpClientHandler;
            }

            return httpMessageHandler;
        }

        /// <summary>
        /// Fetches the connector's sitecheck page and parses its wrapped JSON; the first URL that
        /// answers returns immediately. Failures are logged, and only the first is kept after
        /// conversion by GenerateExceptionForNetwork; with onlyThrowUntrustedTls only TLS trust
        /// failures are kept, so other failures make the method return null instead of throwing.
        /// </summary>
        private static Zalmevik.DirectAuthorize.Agent.Common.RestResponses.SiteCheckResponse GetOtpFromConnector(HttpClient client, Zalmevik.DirectAuthorize.Agent.Common.Connector connector, bool onlyThrowUntrustedTls = true)
        {
            Exception anyException = null;
            foreach (var u in GetConnectorUrls(connector))
            {
                try
                {
                    Log.Verbose("Getting OTP with connector: {0}", u);
                    using (var response = client.GetAsync(string.Format("{0}{1}{2}:{3}/iwa/sitecheck", u.Scheme, Uri.SchemeDelimiter, u.Host, u.Port)).GetAwaiter().GetResult())
                    {
                        WebProblemException.CheckResponseMessage(response);
                        Log.Verbose("Getting OTP done.");
                        var json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        // The body is wrapped in a call such as f({...}); the text between the
                        // first '(' and the last ')' is the JSON. Without parentheses both indexes
                        // are -1, the computed length is -1, and Substring throws, which the catch
                        // treats as a failed URL.
                        var s = json.IndexOf('(');
                        return JsonConvert.DeserializeObject<SiteCheckResponse>(json.Substring(s + 1, json.LastIndexOf(')') - s - 1));
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose("Failed to get OTP from connector URL - '{0}'. Reason: {1}", u, ex);
                    if (anyException == null)
                    {
                        var temp = WebProblemException.GenerateExceptionForNetwork(connector.IwaHostName, string.Empty, ex);
                        if (onlyThrowUntrustedTls)
                        {
                            temp = WebProblemException.IsTrustFailure(temp) ? temp : null;
                        }
                        anyException = temp;
                    }
                }
            }
            if (anyException != null) throw anyException;

            return null;
        }

        /// <summary>
        /// Builds the cloud-facing handler around the given cookie container. An explicit proxy is
        /// used without local bypass, with stored credentials for that proxy URL or the default
        /// network credentials; the stored credential object is disposed once its user name and
        /// password are copied. With no proxy given, the handler's system default applies, and
        /// DisableCloudProxy turns proxy use off entirely.
        /// </summary>
        private static WebRequestHandler GetHttpHandler(CookieContainer cookieContainer, Uri webproxy, ICisSettingSource settings)
        {
            WebProxy proxy = null;
            if (webproxy != null)
            {
                proxy = new WebProxy(webproxy, false);
                using (var crd = settings.GetProxyCredential(webproxy.OriginalString))
                {
                    proxy.Credentials = crd == null ? CredentialCache.DefaultNetworkCredentials : new NetworkCredential(crd.UserName, crd.Password);
                }
            }

            return new WebRequestHandler
            {
                CookieContainer = cookieContainer,
                Proxy = proxy,
                UseProxy = !settings.DisableCloudProxy
            };
        }

        /// <summary>
        /// Returns null instead of throwing when impersonation fails and
        /// IsAlwaysShowMFAChallengesBeforeFailure is off, so the flow can continue as an MFA
        /// session.
        /// </summary>
        private HttpClient GetSessionClient(string otp, Uri webproxy, ICisUser user = null)
        {
            try
            {
                return GetSessionClient(this.Tenant, otp, webproxy, this.Settings, user, this.CustomHandler);
            }
            catch (StartImpersonateFailureException)
            {
                if (AgentSettings.IsAlwaysShowMFAChallengesBeforeFailure)
                {
                    throw;
                }
                else
                {
                    Log.Error("Failed get the impersonate cookies");
                    // ignore the exception and continue as MFA
                }
            }
            return null;
        }

        /// <summary>
        /// Cookies carried by the user skip the OTP exchange and only default headers are added.
        /// Otherwise the OTP is sent to the sso endpoint to obtain session cookies; without a user
        /// that client is returned. With a user, startimpersonate is called and a new client is
        /// built holding only the cookies that apply to the startimpersonate URL. Any failure
        /// disposes the client and is rethrown through GenerateExceptionForNetwork with the tenant
        /// and proxy.
        /// </summary>
        private static HttpClient GetSessionClient(string tenant, string otp, Uri webproxy, ICisSettingSource settings, ICisUser user = null, HttpMessageHandler customHandler = null)
        {
            HttpMessageHandler storeHandler = customHandler;
            CookieContainer cookieContainer = CreateCookieContainer(user) ?? new CookieContainer();
            if (storeHandler == null)
            {
                cookieContainer = cookieContainer ?? new CookieContainer();
                storeHandler = GetHttpHandler(cookieContainer, webproxy, settings);
            }

            HttpClient client = new HttpClient(storeHandler, true) { Timeout = AgentSettings.HttpTimeout };
            try
            {
                // An empty container means no cookies came with the user, so the session must be
                // created from the OTP.
                if (cookieContainer.Count == 0)
                {
                    Log.Verbose("Sending OTP request to: {0}", tenant);
                    using (var response = client.GetAsync(string.Format("https://{0}/security/sso?OneTimePass={1}", tenant, otp)).GetAwaiter().GetResult())
                    {
                        WebProblemException.CheckResponseMessage(response);
                        var otpResults = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        Log.Verbose("OTP reply: {0}", JsonConvert.DeserializeObject<OtpResponse>(otpResults));
                    }

                    AddHttpClientDefaultHeader(client);

                    if (user == null)
                    {
                        return client;
                    }

                    // The first client is disposed whatever the result; the cookie container it
                    // filled stays readable for the copy below.
                    var startimpersonateResults = StartImpersonate(tenant, client, user);
                    client.Dispose();

                    client = null;
                    if (startimpersonateResults == null || !startimpersonateResults.Success)
                    {
                        var impEx = new StartImpersonateFailureException();
                        impEx.ErrorMessage = startimpersonateResults?.Message;
                        throw impEx;
                    }

                    // GetCookies returns the cookies that would be sent to this URL, so only those
                    // cross into the new container and client.
                    var urlImpersonate = new Uri(string.Format("https://{0}/security/startimpersonate", tenant));
                    var cookies = cookieContainer.GetCookies(urlImpersonate);

                    cookieContainer = new CookieContainer();
                    cookieContainer.Add(cookies);
                    storeHandler = GetHttpHandler(cookieContainer, webproxy, settings);
                    client = new HttpClient(storeHandler, true) { Timeout = AgentSettings.HttpTimeout };
                    AddHttpClientDefaultHeader(client);
                }
                else
                {
                    AddHttpClientDefaultHeader(client);
                }
            }
            catch (Exception ex)
            {
                if (client != null)
                {
                    client.Dispose(); client = null;
                }
                throw WebProblemException.GenerateExceptionForNetwork(tenant, webproxy != null ? webproxy.OriginalString : string.Empty, ex);
            }

            return client;
        }

        /// <summary>
        /// Exchanges the OTP for a session like GetSessionClient but never impersonates and always
        /// sends the OTP, even when the user supplied cookies. A SecureHttpClient bound to the
        /// tenant is used only when requested and the handler is a WebRequestHandler.
        /// </summary>
        private HttpClient GetClientWithOtp(string otp, Uri webproxy, string tenant, ICisUser user = null, bool usingSecureHttpClient = false)
        {
            HttpMessageHandler storeHandler = this.CustomHandler;
            CookieContainer cookieContainer = CreateCookieContainer(user);
            if (storeHandler == null)
            {
                cookieContainer = cookieContainer ?? new CookieContainer();
                storeHandler = GetHttpHandler(cookieContainer, webproxy, Settings);
            }

            var client = (usingSecureHttpClient && storeHandler is WebRequestHandler) ? new SecureHttpClient(storeHandler as WebRequestHandler, true, tenant) : new HttpClient(storeHandler, true);
            try
            {
                client.Timeout = AgentSettings.HttpTimeout;

                Log.Verbose("Sending OTP request to: {0}", tenant);
                using (var response = client.GetAsync(string.Format("https://{0}/security/sso?OneTimePass={1}", tenant, otp)).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var otpResults = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    Log.Verbose("OTP reply: {0}", JsonConvert.DeserializeObject<OtpResponse>(otpResults));
                }

                AddHttpClientDefaultHeader(client);
            }
            catch (Exception ex)
            {
                client.Dispose();
                throw WebProblemException.GenerateExceptionForNetwork(tenant, webproxy != null ? webproxy.OriginalString : string.Empty, ex);
            }

            return client;
        }

        /// <summary>
        /// Runs only when the tenant still needs a cloud join: gets an OTP from a connector and
        /// uses it to obtain and store a user certificate for the connector's tenant. Both steps
        /// log and rethrow, so ConnectTenant's catch falls back to the connector route.
        /// </summary>
        private void TrySilentCloudJoin(ICisUser user = null)
        {
            if (!CloudConfig.CloudJoinNeeded(Tenant))
            {
                return;
            }

            Log.Verbose("Try silent cloud join to '{0}'...", this.Tenant);
            SiteCheckResponse sitecheckResponse = null;
            Connector connector;
            try
            {
                Log.Verbose("Retrieving the OTP...");
                sitecheckResponse = GetOtp(user, out connector);
            }
            catch (Exception ex)
            {
                Log.Error("Silent cloud join (getotp) failed: {0}", ex);
                throw;
            }

            if (sitecheckResponse != null)
            {
                Log.Verbose("sitecheck reply: {0}", sitecheckResponse);
                Log.Verbose("Retrieved the OTP done");
                try
                {
                    IssueUserCert(sitecheckResponse.Otp, connector, user);
                    Tenant = connector.Tenant.DnsSafeHost; // must be set after silent cloud join.
                    Log.Verbose("Silent cloud join to '{0}' done.", this.Tenant);
                }
                catch (Exception ex)
                {
                    Log.Error("Silent cloud join (issueusercert) failed: {0}", ex);
                    throw;
                }
            }
            else
            {
                Log.Verbose("Retrieved the OTP is null and skip issueusercert process.");
                Log.Verbose("Silent cloud join to '{0}' done.", this.Tenant);
            }
        }

        /// <summary>
        /// Opens an OTP session to the connector's tenant, asks for a user certificate and saves
        /// the returned string unless notSaveCert is set; CheckIdentityCertificate sets it to test
        /// enrollment without replacing a stored certificate. The response status is not checked,
        /// so an unexpected body surfaces as a parse or null failure inside the catch and is
        /// rethrown as a network exception for the tenant.
        /// </summary>
        private void IssueUserCert(string otp, Connector connector, ICisUser user = null, bool notSaveCert = false)
        {
            Log.Verbose("Select the connector: '{0}' for cloud join (issueusercert)", connector);
            Uri webproxy = GetWebProxy(connector);
            var tenant = connector.Tenant.DnsSafeHost;

            try
            {
                using (HttpClient client = GetClientWithOtp(otp, webproxy, tenant, user, false))
                {
                    Log.Verbose("Sending issueusercert request to: {0}", tenant);
                    // Task.Result wraps failures in AggregateException, which the catch passes on
                    // to GenerateExceptionForNetwork like any other error.
                    using (HttpResponseMessage response = client.GetAsync(string.Format("https://{0}/core/issueusercert", tenant)).Result)
                    {
                        string responseString = response.Content.ReadAsStringAsync().Result;
                        IssueCertResponse issueCertResponse = JsonConvert.DeserializeObject<IssueCertResponse>(responseString);
                        string certString = issueCertResponse.Result;

                        if (notSaveCert is false)
                        {
                            CloudConfig.SaveCert(tenant, certString);
                        }
                        Log.Verbose("Get issueusercert done.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Get issueusercert failed: {0}", ex);
                throw WebProblemException.GenerateExceptionForNetwork(tenant, string.Empty, ex);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when impersonation fails and
        /// IsAlwaysShowMFAChallengesBeforeFailure is off; ConnectTenant then falls back to the
        /// connector route.
        /// </summary>
        private HttpClient GetCloudClient(Uri httpsProxy, ICisUser user = null)
        {
            try
            {
                return GetCloudClient(this.Tenant, httpsProxy, this.Settings, user);
            }
            catch (StartImpersonateFailureException)
            {
                if (AgentSettings.IsAlwaysShowMFAChallengesBeforeFailure)
                {
                    throw;
                }
                else
                {
                    // ignore the exception and continue as MFA
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no certificate is stored for the tenant, signalling callers to use a
        /// connector instead. Otherwise presents the stored certificate to negotiatecertsecurity to
        /// create a session, then impersonates the user if one is given. Any failure, including an
        /// impersonation failure raised inside the try, disposes the client and is rethrown through
        /// GenerateExceptionForNetwork.
        /// </summary>
        private static HttpClient GetCloudClient(string tenant, Uri httpsProxy, ICisSettingSource settings, ICisUser user = null)
        {
            var cert = CloudConfig.LoadCert(tenant);
            if (string.IsNullOrEmpty(cert)) return null;

            WebRequestHandler httpHandler = GetHttpHandler(new CookieContainer(), httpsProxy, settings);
            // read cert
            X509Certificate2 x509 = new X509Certificate2(Convert.FromBase64String(cert));
            httpHandler.ClientCertificates.Add(x509);

            var client = new HttpClient(httpHandler, true) { Timeout = AgentSettings.HttpTimeout };

            try
            {
                AddHttpClientDefaultHeader(client);

                Log.Verbose("Start NegoCert...");
                using (HttpResponseMessage response = client.GetAsync(string.Format("https://{0}/negotiatecertsecurity/sso", tenant)).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);

                    var otpResults = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    Log.Verbose("NegoCert reply: {0}", JsonConvert.DeserializeObject<OtpResponse>(otpResults));

                    // start impersonate if user exists
                    if (user == null)
                    {
                        return client;
                    }

                    var startimpersonateResults = StartImpersonate(tenant, client, user);
                    if (startimpersonateResults == null || !startimpersonateResults.Success)
                    {
                        var impEx = new StartImpersonateFailureException();
                        impEx.ErrorMessage = startimpersonateResults?.Message;
                        throw impEx;
                    }

                    Log.Verbose("Connected to cloud with cert '{0}'", tenant);
                    return client;
                }
            }
            catch (Exception ex)
            {
                Log.Verbose("Cloud cert auth (negotiatecertsecurity) failed: {0}", ex);
                client.Dispose();
                throw WebProblemException.GenerateExceptionForNetwork(tenant, httpsProxy != null ? httpsProxy.OriginalString : string.Empty, ex);
            }
        }

        /// <summary>
        /// Uses Client and Tenant, so ConnectTenant must have run. A non-success status raises
        /// HttpRequestException from EnsureSuccessStatusCode instead of the WebProblemException
        /// other calls produce.
        /// </summary>
        private ChallengeResponse StartChallenge(string challengeId)
        {
            Zalmevik.DirectAuthorize.Agent.Common.RestPost.StartChallenge startChallenge = new Zalmevik.DirectAuthorize.Agent.Common.RestPost.StartChallenge
            {
                ChallengeStateId = challengeId,
                Version = "1.0"
            };
            Log.Verbose("startchallenge post: {0}", startChallenge);
            using (var response = Client.PostAsync(string.Format("https://{0}/security/startchallenge", Tenant), new StringContent(JsonConvert.SerializeObject(startChallenge), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                var startchallengeResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<ChallengeResponse>(startchallengeResult);
            }
        }

        private AuthenticationResponse StartImpersonate(HttpClient client, ICisUser user)
        {
            return StartImpersonate(this.Tenant, client, user);
        }

        /// <summary>
        /// Identifies the user by UPN and Uuid; a reply that does not parse as JSON yields null,
        /// which callers handle the same as an unsuccessful reply.
        /// </summary>
        private static AuthenticationResponse StartImpersonate(string tenant, HttpClient client, ICisUser user)
        {
            Zalmevik.DirectAuthorize.Agent.Common.RestPost.StartImpersonate startImpersonate = new Zalmevik.DirectAuthorize.Agent.Common.RestPost.StartImpersonate
            {
                UserName = user.Upn,
                Uuid = user.Uuid
            };
            Log.Verbose("startImpersonate post: {0}", startImpersonate);
            string postContent = JsonConvert.SerializeObject(startImpersonate);
            using (var response = client.PostAsync(string.Format("https://{0}/security/startimpersonate", tenant), new StringContent(postContent, Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
            {
                WebProblemException.CheckResponseMessage(response);
                var startimpersonateResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Log.Trace("startImpersonate reply json: {0}", startimpersonateResult);

                try
                {
                    var result = JsonConvert.DeserializeObject<AuthenticationResponse>(startimpersonateResult);
                    Log.Verbose("StartImpersonate reply: {0}", result);
                    return result;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Copies the stored session and tenant ids into the caller's post, changing that object,
        /// then advances. For login types, a successful reply whose summary is not NewPackage,
        /// StartNextChallenge or OobPending means the challenges are done, so cssintegration is
        /// called with ChallengeId and its reply is returned instead; the other summaries are
        /// returned as-is so the caller keeps going.
        /// </summary>
        public Zalmevik.DirectAuthorize.Agent.Common.RestResponses.Response AdvanceAuthentication(string mechanismName, Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication post, CancellationTokenSource source = null)
        {
            // The getter returns a clone, so disposing here releases only the copy and leaves the
            // stored Post intact.
            using (Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication p = this.Post)
            {
                post.TenantId = p.TenantId;
                post.SessionId = p.SessionId;
            }

            var result = this.AdvanceAuthentication(post);
            Log.Verbose("advanceauthentication reply: {0}", result);

            if (result.Success 
                && RequestType != Type.selfserviceunlock
                && RequestType != Type.selfservicepasswordreset
                && (result.Result.Summary != "NewPackage" && result.Result.Summary != "StartNextChallenge" && result.Result.Summary != "OobPending"))
            {
                var authenticateResult = this.Authenticate(this.ChallengeId);
                Log.Verbose("{0} reply: {1}", RequestType, authenticateResult);
                return authenticateResult;
            }

            return result;
        }

        /// <summary>
        /// Self-service types go to PortalTenant, the host startauthentication settled on, and
        /// login types go to Tenant. A non-success status raises HttpRequestException.
        /// </summary>
        private AuthenticationResponse AdvanceAuthentication(Zalmevik.DirectAuthorize.Agent.Common.RestPost.AdvanceAuthentication post)
        {
            Log.Verbose("advanceauthentication post: {0}", post);

            var tenant = this.RequestType == Type.selfservicepasswordreset || this.RequestType == Type.selfserviceunlock ? this.PortalTenant : this.Tenant;
            using (var response = Client.PostAsync(string.Format("https://{0}/security/advanceauthentication", tenant), new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                var advanceAuthenticationResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return JsonConvert.DeserializeObject<AuthenticationResponse>(advanceAuthenticationResult);
            }
        }

        private Zalmevik.DirectAuthorize.Agent.Common.RestResponses.CallResponse Authenticate()
        {
            if (AgentSettings.TestAnalytics && this.Analytics != null)
            {
                Log.Verbose(this.Analytics.ToString());
                using (var response = Client.PostAsync(string.Format("https://{0}/cssintegration/{1}", Tenant, RequestType), new StringContent(JsonConvert.SerializeObject(this.Analytics), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var authenticateResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    AgentSettings.AnalyticsAvailability = true;
                    return JsonConvert.DeserializeObject<CallResponse>(authenticateResult);
                }
            }
            else
            {
                using (var response = Client.GetAsync(string.Format("https://{0}/cssintegration/{1}", Tenant, RequestType)).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var authenticateResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return JsonConvert.DeserializeObject<CallResponse>(authenticateResult);
                }
            }
        }

        /// <summary>
        /// Same as the call without an id, with the challenge id added as a query parameter, so the
        /// service can tie the result to the completed challenge.
        /// </summary>
        private Zalmevik.DirectAuthorize.Agent.Common.RestResponses.CallResponse Authenticate(string challengeId)
        {
            if (AgentSettings.TestAnalytics && this.Analytics != null)
            {
                Log.Verbose(this.Analytics.ToString());
                using (var response = Client.PostAsync(string.Format("https://{0}/cssintegration/{1}?challengeId={2}", Tenant, RequestType, challengeId), new StringContent(JsonConvert.SerializeObject(this.Analytics), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var authenticateResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    AgentSettings.AnalyticsAvailability = true;
                    return JsonConvert.DeserializeObject<CallResponse>(authenticateResult);
                }
            }
            else
            {
                using (var response = Client.GetAsync(string.Format("https://{0}/cssintegration/{1}?challengeId={2}", Tenant, RequestType, challengeId)).GetAwaiter().GetResult())
                {
                    WebProblemException.CheckResponseMessage(response);
                    var authenticateResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return JsonConvert.DeserializeObject<CallResponse>(authenticateResult);
                }
            }
        }
        /// <summary>
        /// Posts startauthentication to the given host; when the reply names a PodFqdn, the same
        /// post is repeated against that host, and tenant is updated through ref so the caller
        /// learns the final host. For example a post to host A whose reply names host B is sent
        /// again to B, and tenant becomes B.
        /// </summary>
        public ChallengeResponse StartAuthentication(HttpClient client, Zalmevik.DirectAuthorize.Agent.Common.RestPost.StartAuthentication post, ref string tenant)
        {
            using (var response = client.PostAsync(string.Format("https://{0}/security/startauthentication", tenant), new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                var startauthenticationResult = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var crResult = JsonConvert.DeserializeObject<ChallengeResponse>(startauthenticationResult);
                Log.Verbose("StartAuthentication reply using tenant {0}: {1}", tenant, crResult);
                if (!string.IsNullOrEmpty(crResult.Result.PodFqdn))
                {
                    tenant = crResult.Result.PodFqdn;
                    Log.Verbose("Custom tenant Url user detected, trying to connect to tenant {0} for start authentication.", tenant);
                    using (var response2 = client.PostAsync(string.Format("https://{0}/security/startauthentication", tenant), new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json")).GetAwaiter().GetResult())
                    {
                        response2.EnsureSuccessStatusCode();
                        var startauthenticationResult2 = response2.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        crResult = JsonConvert.DeserializeObject<ChallengeResponse>(startauthenticationResult2);
                        Log.Verbose("StartAuthentication reply using tenant {0}: {1}", tenant, crResult);
                    }
                }
                return crResult;
            }
        }

        /// <summary>
        /// Uses its own cookie-less client through the last proxy, with none of the default headers
        /// and the HttpClient default timeout. A reply with an IdpRedirectUrl is rejected as a B2B
        /// user; otherwise the host the reply settled on becomes PortalTenant.
        /// </summary>
        private ChallengeResponse StartAuthentication(string user)
        {
            CookieContainer cookieContainer = new CookieContainer();
            WebRequestHandler storeHandler = GetHttpHandler(cookieContainer, this.m_lastProxy, this.Settings);

            var post = new Zalmevik.DirectAuthorize.Agent.Common.RestPost.StartAuthentication() { Version = "1.0", User = user };
            using (var client = new HttpClient(storeHandler, true))
            {
                string tenant = this.Tenant;
                var startAuthenticationResult = this.StartAuthentication(client, post, ref tenant);

                if (startAuthenticationResult.Result != null && !string.IsNullOrEmpty(startAuthenticationResult.Result.IdpRedirectUrl))
                {
                    throw new StartAuthenticationException("B2B User is not allowed", startAuthenticationResult);
                }
                else
                {
                    this.PortalTenant = tenant;
                    return startAuthenticationResult;
                }
            }
        }

        /// <summary>
        /// Adds the headers every tenant session carries. ClearCachedData makes DateTimeOffset.Now
        /// reflect a time zone change made while the process runs. The offset is sent negated in
        /// minutes, so UTC+05:30 sends "-330" and UTC-08:00 sends "480".
        /// </summary>
        private static void AddHttpClientDefaultHeader(HttpClient client)
        {
            client.DefaultRequestHeaders.Add("X-ZALMEVIK-NATIVE-CLIENT", "1");
            client.DefaultRequestHeaders.Add("X-CFY-SRC", "CSS");
            TimeZoneInfo.ClearCachedData();
            client.DefaultRequestHeaders.Add("X-TZOFF", (DateTimeOffset.Now.Offset.TotalMinutes * -1).ToString());
        }

        /// <summary>
        /// Returns null when the user has no cookies; callers substitute an empty container when
        /// they need one.
        /// </summary>
        private static CookieContainer CreateCookieContainer(ICisUser user = null)
        {
            CookieContainer cookieContainer = null;
            if (user != null && user.Cookies != null)
            {
                cookieContainer = new CookieContainer();
                cookieContainer.Add(user.Cookies);
            }
            return cookieContainer;
        }

        private Uri GetWebProxy(Connector connector)
        {
            return GetWebProxy(connector, this.Settings);
        }

        public static Uri GetWebProxy(Connector connector, ICisSettingSource settings)
        {
            var proxyOveride = settings.WebProxyOverride;
            return !string.IsNullOrEmpty(proxyOveride) ? new Uri(proxyOveride) : connector.IsProxyEnable ? new Uri(string.Format("http://{0}", connector.WebProxy)) : null;
        }

        /// <summary>
        /// Checks the identity certificate in two phases and reports the first problem found. The
        /// connector phase runs when SkipCertAuth is set, a cloud join is needed, or
        /// forceCheckConnector asks for it: it fetches an OTP and, unless SkipCertAuth is set,
        /// issues a certificate, saving it only when a join was needed. Exceptions there map to
        /// result codes. The cloud phase then tries a certificate session, setting Validation and
        /// downgrading a Healthy result on trust or unauthorized errors.
        /// </summary>
        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckIdentityCertificate(bool forceCheckConnector, bool ignoreIwaCertError, bool ignoreCloudCertError, ICisUser user)
        {
            var response = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate();
            GetConnectorStatusIfOverride();
            var tenants = GetDefaultTenants(ConnectorStatus);
            if (tenants == null || !tenants.Any())
            {
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.TenantNofFound;
                return response;
            }

            response.Tenant = tenants[0].OriginalString;
            response.TenantOverride = AgentSettings.TenantUrlOveride;
            response.ConnectorOverride = AgentSettings.ConnectorUrlOveride;
            response.ProxyServer = Settings.WebProxyOverride;
            response.Validation = false;

            bool quickjoin;
            try
            {
                // connector only checks
                quickjoin = CloudConfig.ManualCloudJoinNeeded(tenants[0].DnsSafeHost) || CloudConfig.CloudJoinNeeded(tenants[0].DnsSafeHost); // if true, we don't know the cloud cert
                if ((AgentSettings.SkipCertAuth || quickjoin) || forceCheckConnector)
                {
                    if (this.ConnectorStatus == null)
                    {
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.ConnectorNotConfigured;
                        return response;
                    }

                    // Diagnostics allow twice the normal timeout, so a 30 second HttpTimeout
                    // becomes 60 seconds here.
                    var timeout = TimeSpan.FromTicks(AgentSettings.HttpTimeout.Ticks * 2);
                    // Every connector error is kept, an OTP-less reply is returned instead of
                    // counting as failure, and a TLS trust failure outranks other errors, so each
                    // outcome gets its own result code.
                    var sitecheckResponse = GetOtp(out Connector connector, onlyThrowUntrustedTls:false, ignoreIwaCertError:Settings.IgnoreIwaCertError || ignoreIwaCertError, otpMissAsFail: false, getHttpsErrorFirst:true, httpTimeout:timeout);
                    if (sitecheckResponse == null)
                    {
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.NoConnectorFound;
                        return response;
                    }

                    if (string.IsNullOrEmpty(sitecheckResponse.Otp))
                    {
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.OtpMissed;
                        response.Message = new List<string>(){ connector.IwaHostName };
                        return response;
                    }

                    // With SkipCertAuth no certificate is requested; reaching an OTP is enough for
                    // Healthy.
                    if (!AgentSettings.SkipCertAuth)
                    {
                        IssueUserCert(sitecheckResponse.Otp, connector, null, !quickjoin);
                    }
                }
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.Healthy;
            }
            catch (NotFoundException)
            {
                // Raised by GetOtp when the connector list is empty.
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.ConnectorCannotEnroll;
            }
            catch (WebProblemException ex)
            {
                switch (ex.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.NameResolutionError;
                        response.Message = new List<string>() { ex.Message, ex.HostName };
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.ConnectionForbidden;
                        response.Message = new List<string>() { ex.HostName };
                        break;
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.CommunicationFailure;
                        response.Message = new List<string>() { ex.HostName };
                        break;
                    default:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.ConnectorCannotConnectMessage;
                        response.Message = new List<string>() { ex.Message, ex.HostName };
                        response.ResponseHeader = ex.ResponseHeader;
                        break;
                }
            }
            catch (Exception ex)
            {
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.UnknownError;
                response.Message = new List<string>() { ex.Message };
                Log.Error("Exception={0}", ex);
                return response;
            }

            // Without certificate authentication there is no cloud phase, so Validation just
            // reflects whether the connector phase was healthy.
            if (AgentSettings.SkipCertAuth)
            {
                response.Validation = response.ResultValue == Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.Healthy;
                return response;
            }

            // cloud cert check
            quickjoin = CloudConfig.ManualCloudJoinNeeded(tenants[0].DnsSafeHost) || CloudConfig.CloudJoinNeeded(tenants[0].DnsSafeHost); // if true, we don't do cloud cert check
            if (!quickjoin)
            {
                try
                {
                    Tenant = tenants[0].DnsSafeHost;
                    Uri webproxy = string.IsNullOrEmpty(Settings.WebProxyOverride) ? null : new Uri(Settings.WebProxyOverride);
                    // When no certificate is stored, GetCloudClient returns null without error and
                    // Validation is still set to true; exception types other than the two caught
                    // below propagate to the caller.
                    using (var client = GetCloudClient(Tenant, webproxy, Settings, user: null))
                    {
                        response.Validation = true;
                    }
                }
                catch (StartImpersonateFailureException ex)
                {
                    response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.UnknownError;
                    response.Message = new List<string>() { ex.Message };
                    Log.Error("Exception={0}", ex);
                }
                catch (WebProblemException ex)
                {
                    switch (ex.Status)
                    {
                        case WebExceptionStatus.TrustFailure:
                        case WebExceptionStatus.SecureChannelFailure:
                            // A trust failure overrides only a Healthy result, so an earlier
                            // connector-phase code is kept while the message switches to the cloud
                            // host.
                            if (response.ResultValue == Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.Healthy)
                                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.ConnectorCannotConnectDuration;
                            response.Message = new List<string>() { ex.HostName };
                            response.Validation = false;
                            break;
                        default:
                            // Only an unauthorized reply counts as a certificate problem; any
                            // other network error still leaves Validation true.
                            if (ex.ResponseHeader != null && ex.ResponseHeader.Code == System.Net.HttpStatusCode.Unauthorized)
                            {
                                // Cert error
                                if (response.ResultValue == Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.Healthy)
                                    response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityCertificate.Result.ConnectorCannotConnectDuration;
                                response.Message = new List<string>() { ex.HostName };
                                response.ResponseHeader = ex.ResponseHeader;
                                response.Validation = false;
                            }
                            else
                            {
                                response.Validation = true;
                            }
                            break;
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Reports whether the tenant can be reached. The certificate route is tried first and
        /// returns Healthy at once; if it throws, the error is kept and the connector route is
        /// tried. When the connector route also fails, the certificate route's error is reported in
        /// preference to the connector's. The surviving exception is then mapped to a result code,
        /// taking any proxy in use into account.
        /// </summary>
        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckIdentityConnection(bool ignoreIwaCertError, ICisUser user)
        {
            var response = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection();
            try
            {
                if (user == null) throw new ArgumentNullException("user");

                GetConnectorStatusIfOverride();
                var tenants = GetDefaultTenants(ConnectorStatus);
                if (tenants == null || !tenants.Any())
                {
                    throw new Zalmevik.Garratia.ZalmevikException("No tenant exists.");
                }
                Tenant = tenants[0].DnsSafeHost;

                Exception cloudScanFail = null;
                if (!AgentSettings.SkipCertAuth && !CloudConfig.ManualCloudJoinNeeded(Tenant) && !CloudConfig.CloudJoinNeeded(Tenant))
                {
                    try
                    {
                        var webproxy = string.IsNullOrEmpty(Settings.WebProxyOverride) ? null : new Uri(Settings.WebProxyOverride);
                        using (var client = GetCloudClient(Tenant, webproxy, Settings, user: null))
                        {
                            response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.Healthy;
                            return response;
                        }
                    }
                    catch (Exception ex) {
                        cloudScanFail = ex;
                    }
                }

                // No connectors configured: report the certificate route's failure if there was
                // one, otherwise ConnectorNotConfigured.
                if (this.ConnectorStatus == null)
                {
                    if (cloudScanFail != null) throw cloudScanFail;
                    response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.ConnectorNotConfigured;
                    return response;
                }

                try
                {
                    var sitecheckResponse = GetOtp(out Connector connector, onlyThrowUntrustedTls: false, ignoreIwaCertError: Settings.IgnoreIwaCertError || ignoreIwaCertError, otpMissAsFail: false);
                    if (sitecheckResponse == null || string.IsNullOrEmpty(sitecheckResponse.Otp))
                    {
                        if (cloudScanFail != null) throw cloudScanFail;
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.ConnectorEnrollError;
                        return response;
                    }

                    // Only building the session matters; the client is disposed at once.
                    using (var client = GetSessionClient(this.Tenant, sitecheckResponse.Otp, this.GetWebProxy(connector), this.Settings, user, customHandler:null)) // cookie is not set
                    {
                    }
                }
                catch(StartImpersonateFailureException) 
                {
                }
                catch(Exception ex) {
                    throw (cloudScanFail ?? ex);
                }
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.Healthy;
            }
            catch(NotFoundException) {
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.NoConnectorFound;
            }
            catch (WebProblemException ex)
            {
                switch (ex.Status)
                {
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.TLSError;
                        response.Message = new List<string>() { ex.HostName };
                        break;
                    case WebExceptionStatus.NameResolutionFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.NameResolutionError;
                        response.Message = new List<string>() { ex.Message, ex.HostName };
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.ConnectionForbidden;
                        response.Message = new List<string>() { string.IsNullOrEmpty(ex.ProxyServer) ? ex.HostName : ex.ProxyServer };// Explicit proxy setting
                        break;
                    case WebExceptionStatus.SendFailure:
                    case WebExceptionStatus.ConnectionClosed:
                        // Without a proxy in play the host itself is unreachable; with one, the
                        // failure is reported against the connector path and the proxy is named in
                        // the message.
                        if (string.IsNullOrEmpty(ex.ProxyServer))
                        {
                            response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.Unreachable;
                            response.Message = new List<string>() { ex.Message, ex.HostName };
                        }
                        else
                        {
                            response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.ConnectorCannotConnect;
                            response.Message = new List<string>() { ex.Message, ex.HostName, ex.ProxyServer };
                        }
                        break;
                    default:
                        if (string.IsNullOrEmpty(ex.ProxyServer))
                        { 
                            // We don't know proxy setting, and so go-ahead attempt to connect without any proxy.
                            response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.Unreachable;
                            response.Message = new List<string>() { ex.Message, ex.HostName };
                            response.ResponseHeader = ex.ResponseHeader;
                        }
                        else if (ex.ResponseHeader != null && ex.ResponseHeader.Code == System.Net.HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.ProxyAuthError;
                            response.Message = new List<string>() { ex.ProxyServer };
                            response.ResponseHeader = ex.ResponseHeader;
                        }
                        else
                        {
                            response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.ConnectorCannotConnect;
                            response.Message = new List<string>() { ex.Message, ex.HostName, ex.ProxyServer };
                            response.ResponseHeader = ex.ResponseHeader;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.IdentityConnection.Result.UnknownError;
                response.Message = new List<string>() { ex.Message };
                Log.Error("Exception={0}", ex);
            }
            return response;
        }

        /// <summary>
        /// Determines the user's role permission from the cssintegration reply on an impersonating
        /// session. Unless SkipCertAuth is set, the certificate route is tried first, cloud-joining
        /// through a connector if needed; an impersonation failure is returned straight away, and
        /// any other failure sets cloudNOTAlowed and moves on to the connector route. The connector
        /// route builds an OTP session and applies the same mapping; its failures become
        /// Unavailable or ImpersonateFailed.
        /// </summary>
        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckRolePermission(ICisUser user)
        {
            try
            {
                if (user == null) throw new ArgumentNullException("user");

                GetConnectorStatusIfOverride();
                var tenants = GetDefaultTenants(ConnectorStatus);
                if (tenants == null || !tenants.Any())
                {
                    throw new Zalmevik.Garratia.ZalmevikException("No tenant exists.");
                }

                Tenant = tenants[0].DnsSafeHost;

                // eservice agent returns 'unsupport feature' result;
                var cloudNOTAlowed = false; // *detailed cloud authentication* not avaiable
                if (!AgentSettings.SkipCertAuth)
                {
                    try
                    {
                        // Verify we have the identity certificate and we can actually connect to tenant.
                        if (CloudConfig.ManualCloudJoinNeeded(tenants[0].DnsSafeHost) || CloudConfig.CloudJoinNeeded(tenants[0].DnsSafeHost))
                        {
                            var sitecheckResponse = GetOtp(out Connector connector, onlyThrowUntrustedTls : false, ignoreIwaCertError : Settings.IgnoreIwaCertError, otpMissAsFail : false);
                            if (sitecheckResponse == null || string.IsNullOrEmpty(sitecheckResponse.Otp))
                            {
                                // The bare exception only jumps to the catch below, marking the
                                // certificate route as unavailable.
                                throw new Exception();
                            }
                            IssueUserCert(sitecheckResponse.Otp, connector);
                        }

                        var webproxy = string.IsNullOrEmpty(Settings.WebProxyOverride) ? null : new Uri(Settings.WebProxyOverride);
                        using (var client = GetCloudClient(Tenant, webproxy, Settings, user: user))
                        {
                            // use eservice agent's logic
                            return GetRolePermission(client);
                        }
                    }
                    catch (StartImpersonateFailureException ex)
                    {
                        var rolePermission = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission();
                        rolePermission.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.ImpersonateFailed;
                        rolePermission.Message = new List<string>() { ex.ErrorMessage ?? string.Empty };
                        return rolePermission;
                    }
                    catch (Exception)
                    {
                        cloudNOTAlowed = true;
                    }
                }

                try
                {
                    // cloudNOTAlowed matters only here: with no connectors, a failed certificate
                    // route reports Unavailable rather than NoConnectorFound.
                    if (this.ConnectorStatus == null)
                    {
                        return new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission() { ResultValue = cloudNOTAlowed ? Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.Unavaiable : Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.NoConnectorFound }; // original result
                    }

                    var sitecheckResponse = GetOtp(out Connector connector, onlyThrowUntrustedTls : false, ignoreIwaCertError : Settings.IgnoreIwaCertError, otpMissAsFail : false);
                    if (sitecheckResponse == null || string.IsNullOrEmpty(sitecheckResponse.Otp))
                    {
                        return new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission() { ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.Unavaiable };
                    }

                    using (var client = GetSessionClient(this.Tenant, sitecheckResponse.Otp, this.GetWebProxy(connector), this.Settings, user, customHandler:null))
                    {
                        // use eservice agent's logic
                        return GetRolePermission(client);
                    }
                }
                catch (StartImpersonateFailureException ex)
                {
                    var rolePermission = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission();
                    rolePermission.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.ImpersonateFailed;
                    rolePermission.Message = new List<string>() { ex.ErrorMessage ?? string.Empty };
                    return rolePermission;
                }
                catch (Exception)
                {
                    return new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission() { ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.Unavaiable };
                }
            }
            catch (WebProblemException)
            {
                return new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission() { ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.Unavaiable };
            }
            catch (Exception ex)
            {
                Log.Error("Exception={0}", ex);
                var rolePermission = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission();
                rolePermission.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.UnknownError;
                rolePermission.Message = new List<string>() { ex.Message };
                return rolePermission;
            }
        }

        /// <summary>
        /// Tests one named connector directly, bypassing selection and availability: the name is
        /// matched exactly and case-sensitively, its configuration is copied into the result, its
        /// sitecheck is fetched with every error surfaced, and the OTP is exchanged for a session.
        /// A null ConnectorStatus throws inside the try and is reported as UnknownError.
        /// </summary>
        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckConnector(string iwaHostName, ICisUser user)
        {
            var response = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector();
            try
            {
                ConnectorStatus connectorStatus = ConnectorStatus.Find(x => x.Connector.IwaHostName.Equals(iwaHostName));
                if (connectorStatus == null)
                {
                    throw new Zalmevik.DirectAuthorize.Common.NotFoundException(Zalmevik.Garratia.SafeFormat.Format("Connector '{0}' not found.", iwaHostName));
                }

                response.Available = connectorStatus.Available;
                response.LastUpdate = connectorStatus.LastUpdate;
                response.Tenant = connectorStatus.Connector.Tenant;
                response.IwaHostName = connectorStatus.Connector.IwaHostName;
                response.Port = connectorStatus.Connector.Port;
                response.SecurePort = connectorStatus.Connector.SecurePort;
                response.WebProxy = connectorStatus.Connector.WebProxy;
                response.IsIwaEnabled = connectorStatus.Connector.IsIwaEnabled;
                response.IsHttpsEnabled = connectorStatus.Connector.IsHttpsEnabled;
                response.IsProxyEnable = connectorStatus.Connector.IsProxyEnable;
                response.Site = connectorStatus.Connector.Site;

                if (connectorStatus.Connector.Tenant == null) throw new NotFoundException("No tenant is found");

                Tenant = connectorStatus.Connector.Tenant.DnsSafeHost;
                HttpMessageHandler h = GetIwaHttpMessageHandler(Settings.IgnoreIwaCertError);
                AgentCommon.RestResponses.SiteCheckResponse sitecheckResponse = null;
                using (var client = new HttpClient(h, h != this.CustomHandler) { Timeout = AgentSettings.HttpTimeout })
                {
                    // Not passing through GetOtp means this connector's availability mark is left
                    // unchanged.
                    sitecheckResponse = GetOtpFromConnector(client, connectorStatus.Connector, false);
                }
                if (sitecheckResponse == null)
                {
                    throw new NotFoundException("No available connector");
                }

                if (string.IsNullOrEmpty(sitecheckResponse.Otp))
                {
                    response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.OtpMissed;
                    response.Message = new List<string>() { connectorStatus.Connector.IwaHostName };
                    return response;
                }

                var webproxy = this.GetWebProxy(connectorStatus.Connector);
                try
                {
                    using (var client = GetSessionClient(Tenant, sitecheckResponse.Otp, webproxy, Settings, user, customHandler: null)) // cookie is not set
                    {
                    }
                }
                catch (StartImpersonateFailureException ex)
                {
                    // Reaching the tenant but failing impersonation is reported as NotEnrolled
                    // with the service's message.
                    response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.NotEnrolled;
                    response.Message = new List<string>() { ex.ErrorMessage ?? string.Empty };
                    return response;
                }
                catch (Exception ex)
                {
                    // Other session failures are reported against the connector's host and proxy,
                    // not the tenant's.
                    throw WebProblemException.GenerateExceptionForNetwork(connectorStatus.Connector.IwaHostName, webproxy != null ? webproxy.OriginalString : string.Empty, ex);
                }

                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.Healthy;
            }
            catch (WebProblemException ex)
            {
                switch (ex.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.NameResolutionFailure;
                        response.Message = new List<string>() { ex.Message, ex.HostName };
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.Unreachable;
                        response.Message = new List<string>() { ex.HostName };
                        break;
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.ConnectionError;
                        response.Message = new List<string>() { ex.HostName };
                        break;
                    default:
                        response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.ProtocolError;
                        response.Message = new List<string>() { ex.Message, ex.HostName };
                        response.ResponseHeader = ex.ResponseHeader;
                        break;
                }
            }
            catch (Exception ex)
            {
                response.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Connector.Result.UnknownError;
                response.Message = new List<string>() { ex.Message };
                Log.Error("Exception={0}", ex);
            }
            return response;
        }

        /// <summary>
        /// Authenticate reads Client and Tenant, so the given client is assigned to Client before
        /// the call. A successful reply maps to Unsupported, error code 101 to NotAssigned with the
        /// service's message, a ChallengeRequired error id to Allowed, and anything else or a null
        /// reply to Failed.
        /// </summary>
        private Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission GetRolePermission(HttpClient client)
        {
            if (client == null) throw new Zalmevik.Garratia.ZalmevikException("No client created.");

            Client = client;
            var result = Authenticate();
            if (result != null)
            {
                if (result.Success)
                {
                    return new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission() { ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.Unsupported };
                }
                else if (result.ErrorCode == REST_AUTHENTICATION_PROFILE_NOT_FOUND)
                {
                    var rolePermission = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission();
                    rolePermission.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.NotAssigned;
                    rolePermission.Message = new List<string>() { result.Message ?? string.Empty };
                    return rolePermission;
                }
                else if (result.ErrorId == REST_AUTHENTICATION_CHALLENGE_REQUIRED)
                {
                    return new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission() { ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.Allowed };
                }
            }

            var rolePermission2 = new Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission();
            rolePermission2.ResultValue = Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.RolePermission.Result.Failed;
            rolePermission2.Message = new List<string>() { result != null ? result.Message : string.Empty };
            return rolePermission2;
        }

        private const string REST_AUTHENTICATION_PROFILE_NOT_FOUND = "101"; // A MFA profile was not found for the authenticating user
        /// <summary>
        /// Compared with the reply's ErrorId, while the profile constant above is compared with its
        /// ErrorCode.
        /// </summary>
        private const string REST_AUTHENTICATION_CHALLENGE_REQUIRED = "ChallengeRequired";

        /// <summary>
        /// Sent as the body of the cssintegration call only when TestAnalytics is enabled; set by
        /// the constructors and may be null.
        /// </summary>
        public AnalyticsData Analytics;
    }
}
