/*
 * Builds an HttpClient signed in to a cloud tenant by trying enabled methods in a fixed order: a
 * stored client certificate, then a one-time passcode fetched from an on-premises connector with
 * Windows credentials and presented to the tenant, then an interactive offsite challenge. Callers
 * construct the factory, which loads local settings and insists a tenant can be determined, then
 * switch methods on with the chaining calls and call Create, which records the outcome in Result.
 * A per-call RunningContext carries the tenant, connector cache, chosen connector, proxy and
 * cookie container between phases, so a proxy resolved once is reused and the connector picked for
 * the passcode also drives proxy fallback. Connector selection prefers a recently updated
 * connector, then same-site and same-subnet ones, then a random pick, using a random generator and
 * a network-change stopwatch shared by all instances. Tenant lookup and proxy resolution are also
 * exposed as static helpers.
 */
using Cfw = Zalmevik.Garratia;
namespace Zalmevik.DirectAuthorize.Mdm
{
    using Agent.Common;
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using Zalmevik.DirectAuthorize.Mfa;

    /// <summary>
    /// A factory class for <see cref="System.Net.Http.HttpClient"/> handling differnt types of authentications to cloud.
    /// </summary>
    public class HttpClientFactory
    {
        /// <summary>
        /// Gets current connected tenant
        /// </summary>
        /// <param name="connectorCache">connector cache</param>
        /// <param name="settings">configured settings</param>
        /// <returns>tenant uri</returns>
        public static Uri GetCurrentTenant(IEnumerable<ConnectorStatus> connectorCache = null, ConfiguredSettings settings = null)
        {
            // Resolves the tenant in priority order: the override pair, then the connector cache,
            // then the configured URL, and returns null when none applies.
            Uri tenantUri = null;
            if (settings == null)
            {
                settings = new ConfiguredSettings();
                settings.LoadLocalSettings();
            }

            // The tenant override only counts when a connector override is also set; a tenant
            // override alone is ignored and falls through to the other branches, matching how
            // InitContextConnectorCache treats the same pair.
            if (!string.IsNullOrEmpty(settings.TenantUrlOveride) && !string.IsNullOrEmpty(settings.ConnectorUrlOveride))
            {
                tenantUri = new Uri(settings.TenantUrlOveride);
            }
            else if (connectorCache != null && connectorCache.Any())
            {
                // Every cached connector must point at one tenant: two connectors on the same
                // tenant give one distinct entry and that tenant is returned, while connectors on
                // two tenants leave the result null, and a non-empty cache never falls back to
                // ConfiguredTenantUrl.
                var tenants = connectorCache.Select(c => c.Connector.Tenant).Distinct().ToList();
                if (tenants.Count == 1)
                {
                    tenantUri = tenants.First();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(settings.ConfiguredTenantUrl))
                {
                    tenantUri = new Uri(settings.ConfiguredTenantUrl);
                }
            }

            return tenantUri;
        }

        /// <summary>
        /// Returns web proxy and its url based on the configurred parameters and prodived connector and tenant url.
        /// </summary>
        /// <param name="proxyUrl">returns proxy url</param>
        /// <param name="connector">Selected connector</param>
        /// <param name="tenantUrl">Tenant url</param>
        /// <param name="settings">configured settings</param>
        /// <returns>Returns web proxy for the http request.</returns>
        public static IWebProxy GetCurrentWebProxy(out string proxyUrl, Connector connector = null, Uri tenantUrl = null, ConfiguredSettings settings = null)
        {
            // The proxy URL depends on the account: LocalSystem reads the configured proxy URL and
            // then its override, other accounts ask the system proxy settings for the tenant, and
            // a connector's own proxy is used only when neither yields a URL.
            IWebProxy webProxy = null;
            proxyUrl = null;
            bool isConnectorProxy = false;

            bool localSystem = Validation.IsLocalSystem();
            if (localSystem)
            {
                if (settings == null)
                {
                    settings = new ConfiguredSettings();
                    settings.LoadLocalSettings();
                }

                if (!string.IsNullOrEmpty(settings.WebProxyUrl))
                {
                    proxyUrl = settings.WebProxyUrl;
                }
                else if (!string.IsNullOrEmpty(settings.WebProxyUrlOveride))
                {
                    proxyUrl = settings.WebProxyUrlOveride;
                }
            }
            else
            {
                // Without a tenant URL a non-LocalSystem caller gets no system proxy and can only
                // fall back to the connector proxy.
                if (tenantUrl != null)
                {
                    // As HttpClient cannot consult user's registry for per-user proxy configuration we need to use
                    // our own resolution.
                    var tenantProxy = WebRequest.GetSystemWebProxy().GetProxy(tenantUrl);
                    // GetProxy hands back the destination itself when the tenant bypasses the
                    // proxy, so a matching host means no proxy and proxyUrl stays null.
                    if (tenantProxy.DnsSafeHost != tenantUrl.DnsSafeHost)
                    {
                        proxyUrl = tenantProxy.OriginalString;
                    }
                }
            }

            if (string.IsNullOrEmpty(proxyUrl) && connector != null && connector.IsProxyEnable)
            {
                proxyUrl = string.Format("http://{0}", connector.WebProxy);
                isConnectorProxy = true;
            }

            if (!string.IsNullOrEmpty(proxyUrl))
            {
                // A URL that System.Uri cannot parse throws here, outside the try below, and
                // reaches the caller.
                var proxyUri = new Uri(proxyUrl);
                // The false argument means requests to local addresses still go through this
                // proxy.
                webProxy = new WebProxy(proxyUri, false);
                try
                {
                    // Credentials follow where the URL came from: a connector proxy uses the
                    // process's default network credentials, a LocalSystem proxy looks up a stored
                    // credential under the full proxy URL, and any other account looks one up
                    // under the proxy host name only.
                    if (isConnectorProxy)
                    {
                        webProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                    else if (localSystem)
                    {
                        // The stored credential is disposed once its user name and password have
                        // been copied into a new NetworkCredential.
                        using (var credential = CredentialManager.ReadCredential(proxyUri.OriginalString))
                        {
                            // When null, it indicates fall back to default network credential.
                            webProxy.Credentials = credential == null
                                ? CredentialCache.DefaultNetworkCredentials
                                : new NetworkCredential(credential.UserName, credential.Password);
                        }
                    }
                    else
                    {
                        using (var credential = CredentialManager.ReadCredential(proxyUri.DnsSafeHost))
                        {
                            // When null, it indicates fall back to default network credential.
                            webProxy.Credentials = credential == null
                                ? CredentialCache.DefaultNetworkCredentials
                                : new NetworkCredential(credential.UserName, credential.Password);
                        }
                    }
                }
                catch (Exception e)
                {
                    // The error is only logged, so the proxy is still returned with whatever
                    // Credentials it held when the lookup failed.
                    Cfw.Log.Error("Failed to get proxy credentials '{0}'", e.Message);
                }
            }

            return webProxy;
        }

        /// <summary>
        /// The constructor without specify any of the tenant. default tenant or current tenant
        /// will be used to connect to cloud host.
        /// </summary>
        public HttpClientFactory()
        {
            // Settings are loaded before AssertTenantExists, which throws DirectAuthorizeException
            // when no tenant can be found, so the error surfaces at construction rather than in
            // Create.
            this.Initialize();
            this.AssertTenantExists();
        }

        /// <summary>
        /// Specify a tenant to be connected to.
        /// </summary>
        /// <param name="tenantUri">The uri of zalmevik cloud tenant.</param>
        public HttpClientFactory(Uri tenantUri)
        {
            this.Initialize();
            // An explicit tenant bypasses all tenant lookup, both in AssertTenantExists and later
            // in InitContextTenant.
            this.Inputs.CustomTenantUri = tenantUri;
            AssertTenantExists();
        }

        public HttpClientFactory(Uri tenantUri, ConnectorType connectorType)
        {
            this.Initialize();
            this.Inputs.CustomTenantUri = tenantUri;
            // The connector type given here replaces the MfaHelper lookup in DiscoverConnectors.
            this.Inputs.ConnectorType = connectorType;
            AssertTenantExists();
        }

        /// <summary>
        /// Specify a tenant to be connected to using the preferred connector.
        /// </summary>
        /// <param name="statuses">connector status</param>
        public HttpClientFactory(IEnumerable<ConnectorStatus> statuses)
        {
            this.Initialize();
            // The statuses are copied into a new list, so adding to or removing from the caller's
            // collection afterwards does not change the factory's list; the cache can also fix the
            // tenant through GetCurrentTenant when all its connectors share one tenant.
            this.Inputs.ConnectorCache = new List<ConnectorStatus>(statuses);
            AssertTenantExists();
        }

        // No explicitly tenant or current tenant will be found from registry. 
        private void AssertTenantExists()
        {
            // GetCurrentTenant gets no settings here, so it loads a fresh copy of the local
            // settings instead of reading this.Settings.
            if (this.Inputs.CustomTenantUri == null && GetCurrentTenant(Inputs.ConnectorCache) == null)
            {
                throw new DirectAuthorizeException("Cannot figure out the target Identity Platform for this action.");
            }
        }

        private void Initialize()
        {
            // Inputs is recreated before defaults are applied, so every constructor starts from a
            // clean option set before writing its own arguments.
            this.Inputs = new InputParameters();
            this.InitializeDefaults();
            this.Settings = new ConfiguredSettings();
            this.Settings.LoadLocalSettings();
        }

        private void InitializeDefaults()
        {
            // Every option starts off: no tenant, cache, connector type or proxy, and every
            // authentication method disabled, so Create throws DirectAuthorizeException unless at
            // least one Authenticate call was made.
            this.Inputs.CustomTenantUri = null;
            this.Inputs.ConnectorCache = null;
            this.Inputs.ConnectorType = null;
            this.Inputs.AuthenticateClientCert = false;
            this.Inputs.AuthenticateIwa = false;
            this.Inputs.ConnectorSearchServer = null;
            this.Inputs.IgnoreConnectorCertError = null;
            this.Inputs.AuthenticateOffsite = false;
            this.Inputs.ChallengeProviderFactory = null;
            this.Inputs.CheckCertPinning = false;
            this.Inputs.CustomProxy = null;
            this.Inputs.UseConfiguredProxy = false;
            this.Inputs.CollectDiagnosticsData = false;
            this.Inputs.CancellationToken = null;
        }

        /// <summary>
        /// Option bag filled by the constructors and chaining methods and read during Create; it
        /// lives as long as the factory, so the changes DetectGetOtpHttpsError makes to it carry
        /// into later Create calls.
        /// </summary>
        private InputParameters Inputs { get; set; }

        /// <summary>
        /// The settings loaded from the local configuration.
        /// </summary>
        public ConfiguredSettings Settings { get; private set; }

        /// <summary>
        /// The result of the last Create() call.
        /// </summary>
        public RunResult Result { get; private set; }

        /// <summary>
        /// Enables IWA authentication through a connector.
        /// </summary>
        /// <param name="connectorSearchServer">The server used to discover connectors.</param>
        /// <param name="ignoreConnectorCertError">Whether to ignore the connector HTTPS certificate error.</param>
        /// <returns>This factory.</returns>
        public HttpClientFactory AuthenticateIwa(string connectorSearchServer = null, bool? ignoreConnectorCertError = null)
        {
            // A null ignoreConnectorCertError defers to the IgnoreIwaCertError setting in GetOtp,
            // and a null search server makes DiscoverConnectors use the machine's domain name.
            this.Inputs.AuthenticateIwa = true;
            this.Inputs.ConnectorSearchServer = connectorSearchServer;
            this.Inputs.IgnoreConnectorCertError = ignoreConnectorCertError;
            return this;
        }

        /// <summary>
        /// Enables client certificate authentication.
        /// </summary>
        /// <returns>This factory.</returns>
        public HttpClientFactory AuthenticateClientCert()
        {
            // The client certificate phase runs first in Create and never throws on failure; it
            // returns false and control moves on to the next enabled phase.
            this.Inputs.AuthenticateClientCert = true;
            return this;
        }

        /// <summary>
        /// Enables offsite authentication.
        /// </summary>
        /// <param name="challengeProviderFactory">The factory of the challenge provider.</param>
        /// <returns>This factory.</returns>
        public HttpClientFactory AuthenticateOffsite(IChallengeProviderFactory challengeProviderFactory)
        {
            // GetHttpClientByOffsite uses this factory to create a challenge provider for each
            // attempt and to destroy it afterwards.
            this.Inputs.AuthenticateOffsite = true;
            this.Inputs.ChallengeProviderFactory = challengeProviderFactory;
            return this;
        }

        /// <summary>
        /// Enables certificate pinning check.
        /// </summary>
        /// <returns>This factory.</returns>
        public HttpClientFactory CheckCertPinning()
        {
            // With pinning on, CreateHttpClient builds a SecureHttpClient bound to the tenant
            // host, and a trust failure during SSO in diagnostics mode surfaces as
            // CertPinningTrustException.
            this.Inputs.CheckCertPinning = true;
            return this;
        }

        /// <summary>
        /// Uses the given proxy.
        /// </summary>
        /// <param name="proxy">The proxy.</param>
        /// <returns>This factory.</returns>
        public HttpClientFactory UseProxy(IWebProxy proxy)
        {
            // UseProxy and UseConfiguredProxy overwrite each other's fields, so the last call
            // wins; a null proxy here leaves the handler's Proxy null, with UseProxy still
            // governed by DisableCloudProxy.
            this.Inputs.CustomProxy = proxy;
            this.Inputs.UseConfiguredProxy = false;
            return this;
        }

        /// <summary>
        /// Uses the configured proxy.
        /// </summary>
        /// <returns>This factory.</returns>
        public HttpClientFactory UseConfiguredProxy()
        {
            this.Inputs.CustomProxy = null;
            // Configured mode resolves the proxy through GetCurrentWebProxy once per Create and
            // lets offsite redirects rebuild the client when the new tenant needs a different
            // proxy.
            this.Inputs.UseConfiguredProxy = true;
            return this;
        }

        /// <summary>
        /// Enables collecting diagnostics data.
        /// </summary>
        /// <returns>This factory.</returns>
        public HttpClientFactory CollectDiagnosticsData()
        {
            // Diagnostics mode changes failure reporting: connector and SSO errors are converted
            // through GenerateExceptionForNetwork, and a failed domain discovery throws
            // RetrieveConnectorException instead of continuing with an empty cache.
            this.Inputs.CollectDiagnosticsData = true;
            return this;
        }

        /// <summary>
        /// Uses the given cancellation token.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>This factory.</returns>
        public HttpClientFactory UseCancellationToken(ICancellationToken token)
        {
            // The token is checked between steps through ThrowIfCancel; leaving it null disables
            // those checks.
            this.Inputs.CancellationToken = token;
            return this;
        }

        /// <summary>
        /// WebLoginClientProvider receives this same instance, so redirects during offsite login
        /// see the proxy options chosen here.
        /// </summary>
        private class InputParameters
        {
            public Uri CustomTenantUri { get; set; }
            public List<ConnectorStatus> ConnectorCache { get; set; }
            public ConnectorType? ConnectorType { get; set; }
            public bool AuthenticateIwa { get; set; }
            public string ConnectorSearchServer { get; set; }
            public bool? IgnoreConnectorCertError { get; set; }
            public bool AuthenticateClientCert { get; set; }
            public bool AuthenticateOffsite { get; set; }
            public IChallengeProviderFactory ChallengeProviderFactory { get; set; }
            public bool CheckCertPinning { get; set; }
            public IWebProxy CustomProxy { get; set; }
            public bool UseConfiguredProxy { get; set; }
            public bool CollectDiagnosticsData { get; set; }
            public ICancellationToken CancellationToken { get; set; }
        }

        /// <summary>
        /// The settings from configruation module and ini file.
        /// </summary>
        public class ConfiguredSettings
        {
            public string ConfiguredTenantUrl { get; set; }
            public string TenantUrlOveride { get; set; }
            public string ConnectorUrlOveride { get; set; }

            /// <summary>
            /// SkipCertAuth makes the client certificate phase return false at once;
            /// IgnoreIwaCertError is the connector certificate policy used when the caller passes
            /// none.
            /// </summary>
            public bool SkipCertAuth { get; set; }
            public bool IgnoreIwaCertError { get; set; }
            /// <summary>
            /// ConnectorPersistentTimeout bounds how old a connector's last update may be for
            /// HasPreferred to reuse it; InvalidConnectorTimeout is how long an unavailable
            /// connector stays out of FindConnector's candidates.
            /// </summary>
            public TimeSpan ConnectorPersistentTimeout { get; set; }
            public TimeSpan InvalidConnectorTimeout { get; set; }
            
            /// <summary>
            /// DisableCloudProxy switches proxy use off on every tenant handler built by
            /// GetWebRequestHandler, whatever proxy was resolved.
            /// </summary>
            public bool DisableCloudProxy { get; set; }
            public string WebProxyUrl { get; set; }
            public string WebProxyUrlOveride { get; set; }
            public TimeSpan HttpTimeout { get; set; }
            public TimeSpan ConnectorHttpTimeout { get; set; }

            /// <summary>
            /// Copies a snapshot of the static AgentSettings values; later changes to AgentSettings
            /// are not seen until this runs again.
            /// </summary>
            public void LoadLocalSettings()
            {
                this.ConfiguredTenantUrl = AgentSettings.ConfiguredTenantUrl;
                this.TenantUrlOveride = AgentSettings.TenantUrlOveride;
                this.ConnectorUrlOveride = AgentSettings.ConnectorUrlOveride;
                this.SkipCertAuth = AgentSettings.SkipCertAuth;
                this.IgnoreIwaCertError = AgentSettings.IgnoreIwaCertError;
                this.ConnectorPersistentTimeout = AgentSettings.ConnectorPersistentTimout;
                this.InvalidConnectorTimeout = AgentSettings.InvalidConnectorTimout;
                this.DisableCloudProxy = AgentSettings.DisableCloudProxy;
                this.WebProxyUrl = AgentSettings.WebProxyUrl;
                this.WebProxyUrlOveride = AgentSettings.WebProxyUrlOveride;
                this.HttpTimeout = AgentSettings.HttpTimeout;
                this.ConnectorHttpTimeout = AgentSettings.HttpTimeout;
            }
        }

        /// <summary>
        /// The authentication type used to build the http client.
        /// </summary>
        public enum AuthenticationType
        {
            /// <summary>
            /// None is also the value Result keeps when Create does not succeed.
            /// </summary>
            None,
            ClientCert,
            Iwa,
            Offsite,
        }

        /// <summary>
        /// Per-call state built by PrepareRunningContext and passed through every phase of Create;
        /// the proxy fields act as a cache for GetWebProxy, and CookieContainer points at the
        /// container of the most recently built tenant handler.
        /// </summary>
        private class RunningContext
        {
            public Uri TenantUri { get; set; }
            /// <summary>
            /// Set only by a successful offsite login, and it may name a different tenant than
            /// TenantUri.
            /// </summary>
            public Uri RedirectedTenantUri { get; set; }
            public List<ConnectorStatus> ConnectorCache { get; set; }
            public IWebProxy Proxy { get; set; }
            public string ProxyUrl { get; set; }
            public Connector Connector { get; set; }
            public CookieContainer CookieContainer { get; set; }
            public HttpClient HttpClient { get; set; }
        }

        /// <summary>
        /// The result returned by previous Create() method.
        /// </summary>
        public class RunResult
        {
            /// <summary>
            /// The internal setters are written only by the factory, and Create replaces the whole
            /// object at the start of each call.
            /// </summary>
            public bool IsSucceeded { get; internal set; }
            public AuthenticationType SuccessfulAuthenticationType { get; internal set; }
            public Uri ConnectedTenantUri { get; internal set; }
            public Uri TenantUri { get; internal set; }
            public string ProxyName { get; internal set; }
            public Connector Connector { get; internal set; }

            /// <summary>
            /// The connector cache that is generated for this session or the cached copy passed in as parameter. null if the IWA
            /// authentication is not used or IWA authentiction fails.
            /// </summary>
            public List<ConnectorStatus> ConnectorCache { get; set; }

            internal RunResult()
            {
                this.IsSucceeded = false;
                this.SuccessfulAuthenticationType = AuthenticationType.None;
            }
        }

        /// <summary>
        /// Fail to get OTP.
        /// </summary>
        public class GetOtpException : DirectAuthorizeException
        {
            /// <summary>
            /// Base of the three connector failures below, so catching it also covers
            /// ConnectorNotFoundException, RetrieveConnectorException and EmptyOtpException.
            /// </summary>
            public GetOtpException()
            {
            }

            public GetOtpException(string message)
                : base(message)
            {
            }

            public GetOtpException(string message, Exception inner)
                : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Fail to discover connector.
        /// </summary>
        public class ConnectorNotFoundException : GetOtpException
        {
            /// <summary>
            /// Thrown by GetOtp when the connector cache is null or empty after discovery.
            /// </summary>
            public ConnectorNotFoundException()
            {
            }

            public ConnectorNotFoundException(string message)
                : base(message)
            {
            }

            public ConnectorNotFoundException(string message, Exception inner)
                : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Fail to retrieve connector cache.
        /// </summary>
        public class RetrieveConnectorException : GetOtpException
        {
            /// <summary>
            /// Thrown by DiscoverConnectors only in diagnostics mode; otherwise a discovery failure
            /// leaves an empty cache.
            /// </summary>
            public RetrieveConnectorException()
            {
            }

            public RetrieveConnectorException(string message)
                : base(message)
            {
            }

            public RetrieveConnectorException(string message, Exception inner)
                : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Connector returns empty OTP.
        /// </summary>
        public class EmptyOtpException : GetOtpException
        {
            public Agent.Common.RestResponses.SiteCheckResponse Response { get; private set; }
            public Connector Connector { get; private set; }

            /// <summary>
            /// Carries the connector and its response so the caller can inspect what came back
            /// without a passcode; GetOtp throws it only when no connector raised an exception.
            /// </summary>
            public EmptyOtpException(Connector connector, Agent.Common.RestResponses.SiteCheckResponse response)
            {
                this.Connector = connector;
                this.Response = response;
            }

            public EmptyOtpException(Connector connector, Agent.Common.RestResponses.SiteCheckResponse response, string message)
                : base(message)
            {
                this.Connector = connector;
                this.Response = response;
            }

            public EmptyOtpException(Connector connector, Agent.Common.RestResponses.SiteCheckResponse response, string message, Exception inner)
                : base(message, inner)
            {
                this.Connector = connector;
                this.Response = response;
            }
        }

        /// <summary>
        /// Failed to go SSO though OTP.
        /// </summary>
        public class SsoWithOtpException : DirectAuthorizeException
        {
            /// <summary>
            /// Wraps an SSO failure when diagnostics mode is off, keeping the original exception as
            /// inner and appending its message.
            /// </summary>
            public SsoWithOtpException()
            {
            }

            public SsoWithOtpException(string message)
                : base(message)
            {
            }

            public SsoWithOtpException(string message, Exception inner)
                : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Private to the factory: only GetOtp's detection mode creates it, and
        /// DetectGetOtpHttpsError catches it.
        /// </summary>
        private class HttpsCertException : DirectAuthorizeException
        {
            public HttpsCertException()
            {
            }

            public HttpsCertException(string message)
                : base(message)
            {
            }

            public HttpsCertException(string message, string server)
                : base(message)
            {
                this.Server = server;
            }

            public HttpsCertException(string message, Exception inner)
                : base(message, inner)
            {
            }

            public HttpsCertException(string message, string server, Exception inner)
                : base(message, inner)
            {
                this.Server = server;
            }

            protected HttpsCertException(string server, System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
                this.Server = server;
            }

            /// <summary>
            /// Host name of the connector whose HTTPS handshake failed.
            /// </summary>
            public string Server { get; private set; }
        }

        /// <summary>
        /// Offsite authentication fails.
        /// </summary>
        public class OffsiteAuthenticateFailException : DirectAuthorizeException
        {
            /// <summary>
            /// Thrown when the offsite authenticator reports failure; exceptions from the
            /// authenticator itself pass through unchanged.
            /// </summary>
            public OffsiteAuthenticateFailException()
            {
            }

            public OffsiteAuthenticateFailException(string message)
                : base(message)
            {
            }

            public OffsiteAuthenticateFailException(string message, Exception inner)
                : base(message, inner)
            {
            }
        }

        /// <summary>
        /// The provider factory class handles the follow-up challenge on offsite authentication.
        /// </summary>
        private class WebLoginClientProvider : CloudWebLoginService.IHttpClientProvider
        {
            /// <summary>
            /// CloudWebLoginService works through Client and Tenant; Redirect may replace both
            /// while the challenge runs, and GetHttpClientByOffsite reads them back after success.
            /// </summary>
            public HttpClient Client { get; set; }
            public string Tenant { get; set; }
            public RunningContext Context { get; set; }
            public ConfiguredSettings Settings { get; set; }
            public InputParameters Inputs { get; set; }

            public void Redirect(string newTenant)
            {
                // Outside configured proxy mode the proxy does not depend on the tenant, so the
                // existing client is kept and only the tenant name changes.
                if (!this.Inputs.UseConfiguredProxy)
                {
                    this.Tenant = newTenant;
                }
                else
                {
                    string proxyUrl;
                    // Resolves the proxy the new tenant would need, passing the connector chosen
                    // earlier, which is null unless GetOtp picked one, for the connector proxy
                    // fallback.
                    var proxy = GetCurrentWebProxy(out proxyUrl, this.Context.Connector, new Uri(Cfw.SafeFormat.Format("https://{0}/", newTenant)), Settings);
                    if ((proxyUrl == null && this.Context.ProxyUrl == null) ||
                        (proxy != null && this.Context.Proxy != null && string.Equals(this.Context.ProxyUrl, proxyUrl, StringComparison.OrdinalIgnoreCase)))
                    {
                        // If proxy is same, keep it as it is.
                        this.Tenant = newTenant;
                    }
                    else
                    {
                        // If proxy changed, we need to carry the cookies.
                        var cookies = new CookieContainer();
                        // Cookies are read for the old tenant before Tenant is reassigned below;
                        // reading them afterwards would return the new host's cookies instead.
                        var cookiesFromOriginalTenant = this.Context.CookieContainer.GetCookies(new Uri(string.Format("https://{0}/", this.Tenant)));
                        cookies.Add(cookiesFromOriginalTenant);

                        // Create a new handler with the new proxy.
                        this.Client.Dispose();
                        this.Client = null;
                        this.Tenant = newTenant;
                        this.Context.ProxyUrl = proxyUrl;
                        this.Context.Proxy = proxy;

                        // GetWebRequestHandler also points Context.CookieContainer at the new
                        // container, so a later redirect copies from it.
                        var handler = GetWebRequestHandler(proxy, this.Context, Settings, cookies);
                        this.Client = CreateHttpClient(this.Context, handler, this.Settings, this.Inputs);
                    }
                }
            }
        }

        /// <summary>
        /// Certificate pinning detection error.
        /// </summary>
        public class CertPinningTrustException : DirectAuthorizeException
        {
            public string HostName { get; set; }

            public CertPinningTrustException()
            {
            }

            public CertPinningTrustException(string message)
                : base(message)
            {
            }

            public CertPinningTrustException(string message, Exception inner)
                : base(message, inner)
            {
            }
        }

        /// <summary>
        /// Shared by all instances for the random connector pick in FindConnector.
        /// </summary>
        private static readonly Random g_rand = new Random();

        /// <summary>
        /// Started by NetworkChanged and read by HasPreferred, and also the lock object for both;
        /// while running it suppresses a persistent connector last updated before the network
        /// change.
        /// </summary>
        private static Stopwatch g_nicChangedStopWatch = new Stopwatch();

        /// <summary>
        /// Create a HttpClient object using the difference combinations of the authentication.
        /// When more than one authentication flag is specified, client certificate is tried first,
        /// if failed then IWA, if failed again then offsite.
        /// </summary>
        /// <returns>The HttpClient object that supports subsequent REST calls to cloud.</returns>
        public HttpClient Create()
        {
            // A fresh RunResult is stored first, so a failed call leaves Result with IsSucceeded
            // false and SuccessfulAuthenticationType None.
            this.Result = new RunResult();

            // Prepare the shared context
            bool success;
            // Tenant and connector cache are settled once here and shared by all three phases; a
            // proxy resolved by an earlier phase is reused by later ones through the context.
            var context = this.PrepareRunningContext();

            this.ThrowIfCancel();

            // Phase 1: Client certificate.
            if (this.Inputs.AuthenticateClientCert)
            {
                // False covers every client certificate failure, including a missing certificate,
                // so control falls through to IWA or offsite.
                success = this.GetHttpClientByClientCert(context);
                if (success)
                {
                    this.Result.IsSucceeded = true;
                    this.Result.SuccessfulAuthenticationType = AuthenticationType.ClientCert;
                    this.Result.TenantUri = this.Result.ConnectedTenantUri = context.TenantUri;
                    this.Result.ProxyName = context.ProxyUrl;
                    return context.HttpClient;
                }
            }

            this.ThrowIfCancel();

            // Phase 2: IWA
            if (this.Inputs.AuthenticateIwa)
            {
                try
                {
                    // Unlike the certificate phase, this throws on failure rather than returning
                    // false.
                    this.GetHttpClientByIwa(context);

                    this.Result.IsSucceeded = true;
                    this.Result.SuccessfulAuthenticationType = AuthenticationType.Iwa;
                    this.Result.TenantUri = this.Result.ConnectedTenantUri = context.TenantUri;
                    this.Result.ProxyName = context.ProxyUrl;
                    this.Result.Connector = context.Connector;
                    if (context.ConnectorCache != null)
                    {
                        this.Result.ConnectorCache = context.ConnectorCache;
                    }

                    return context.HttpClient;
                }
                catch (Exception e)
                {
                    // IWA errors propagate unless offsite is also enabled; then they are only
                    // logged and offsite runs with the same context, including any connector cache
                    // and proxy the IWA attempt left there.
                    if (!this.Inputs.AuthenticateOffsite)
                    {
                        throw;
                    }

                    Cfw.Log.Information("Failed to authenticate to cloud using IWA. Reason: {0}", e);
                }
            }

            this.ThrowIfCancel();

            // Phase 3: Offsite authentication
            if (this.Inputs.AuthenticateOffsite)
            {
                // Offsite failures are not caught here, so an exception from this phase reaches
                // the caller.
                this.GetHttpClientByOffsite(context);
                this.Result.IsSucceeded = true;
                this.Result.SuccessfulAuthenticationType = AuthenticationType.Offsite;
                // The connected tenant is the one the offsite login ended on, which can differ
                // from the requested TenantUri after a redirect.
                this.Result.ConnectedTenantUri = context.RedirectedTenantUri;
                this.Result.TenantUri = context.TenantUri;
                this.Result.ProxyName = context.ProxyUrl;
                return context.HttpClient;
            }

            // Reached when no enabled phase succeeded without throwing, which includes no
            // Authenticate call at all or a failed client certificate with nothing else enabled.
            throw new DirectAuthorizeException(string.Format("Failed to authenticate to Identity Platform {0}.", context.TenantUri.DnsSafeHost));
        }

        /// <summary>
        /// Make sure there is no HTTPS cert error by hitting connectors with HTTPS. If there are no connectors
        /// discovered, return true because no HTTPS errors found.
        /// </summary>
        /// <param name="connectorSearchServer">The server used to discover connectors.</param>
        /// <returns>True iff "no https error found".</returns>
        public bool DetectGetOtpHttpsError(string connectorSearchServer)
        {
            this.ThrowIfCancel();

            // The result becomes true only when GetOtp throws HttpsCertException, meaning a
            // connector's HTTPS handshake failed with a trust or secure channel error; success or
            // any other failure returns false.
            var result = false;

            // Prepare the shared context
            this.Result = new RunResult();
            var context = this.PrepareRunningContext();

            // Certificate errors must not be ignored here, or the handshake could not fail; both
            // assignments stay in Inputs and so also apply to later Create calls.
            this.Inputs.IgnoreConnectorCertError = false;
            this.Inputs.ConnectorSearchServer = connectorSearchServer;

            try
            {
                // In detection mode GetOtp keeps only the first HTTPS certificate error; other
                // connector errors store nothing, so the call ends in EmptyOtpException or
                // GetOtpException and lands in the second catch.
                this.GetOtp(context, true);
            }
            catch (HttpsCertException e)
            {
                Cfw.Log.Verbose("Get OTP HTTPS error detected: {0}", e);
                result = true;
            }
            catch (Exception e)
            {
                Cfw.Log.Verbose("Fail to get OTP but not related to HTTPS cert error. Detection pass. {0}", e);
            }

            // Filled even when detection finds nothing, so the caller sees the tenant and the
            // connector that answered, if any.
            this.Result.ConnectedTenantUri = context.TenantUri;
            this.Result.Connector = context.Connector;
            return result;
        }

        private void ThrowIfCancel()
        {
            // What is thrown on cancellation is decided by the token's own
            // ThrowIfCancellationRequested.
            if (this.Inputs.CancellationToken != null)
            {
                this.Inputs.CancellationToken.ThrowIfCancellationRequested();
            }
        }

        private static WebRequestHandler GetWebRequestHandler(IWebProxy proxy, RunningContext context, ConfiguredSettings settings, CookieContainer container = null)
        {
            // Each tenant handler gets a fresh cookie container unless one is passed in, as
            // Redirect does to carry cookies; UseProxy follows DisableCloudProxy, so with that set
            // the resolved proxy is ignored.
            var handler = new WebRequestHandler
            {
                CookieContainer = container != null ? container : new CookieContainer(),
                Proxy = proxy,
                UseProxy = !settings.DisableCloudProxy
            };

            // The context records the container so Redirect can later read the cookies set during
            // login.
            context.CookieContainer = handler.CookieContainer;
            return handler;
        }

        private static HttpClient CreateHttpClient(RunningContext context, WebRequestHandler clientHandler, ConfiguredSettings settings, InputParameters inputs)
        {
            // The client owns its handler, so disposing the client releases the handler too;
            // pinning binds the check to the tenant host.
            var client = inputs.CheckCertPinning
                ? new SecureHttpClient(clientHandler, true, context.TenantUri.DnsSafeHost)
                : new HttpClient(clientHandler, true);

            client.Timeout = settings.HttpTimeout;
            client.DefaultRequestHeaders.Add("X-ZALMEVIK-NATIVE-CLIENT", "1");
            client.DefaultRequestHeaders.Add("X-CFY-SRC", "CSS");
            // Cached time zone data is cleared so the offset below reflects the system's current
            // zone rather than one cached earlier.
            TimeZoneInfo.ClearCachedData();
            // The header is the minutes to add to local time to reach UTC: UTC+02:00 has an offset
            // of 120 and sends -120, while UTC-05:00 sends 300.
            client.DefaultRequestHeaders.Add("X-TZOFF", (-DateTimeOffset.Now.Offset.TotalMinutes).ToString());
            return client;
        }

        private RunningContext PrepareRunningContext()
        {
            var context = new RunningContext();
            this.InitContextTenant(context);
            // The cache may stay null here, and GetOtp then runs connector discovery on demand.
            this.InitContextConnectorCache(context);
            return context;
        }

        private void InitContextTenant(RunningContext context)
        {
            // Unlike AssertTenantExists, this lookup uses this.Settings as loaded in the
            // constructor.
            if (this.Inputs.CustomTenantUri != null)
            {
                context.TenantUri = this.Inputs.CustomTenantUri;
            }
            else
            {
                context.TenantUri = GetCurrentTenant(this.Inputs.ConnectorCache, this.Settings);
            }
        }

        private void InitContextConnectorCache(RunningContext context)
        {
            // The override pair applies only without an explicit tenant; it replaces discovery
            // with one synthetic connector per comma-separated URL, each tied to the override
            // tenant.
            if (this.Inputs.CustomTenantUri == null && !string.IsNullOrEmpty(this.Settings.TenantUrlOveride) && !string.IsNullOrEmpty(this.Settings.ConnectorUrlOveride))
            {
                context.ConnectorCache = new List<ConnectorStatus>();
                var tenantUri = new Uri(this.Settings.TenantUrlOveride);
                var connectorUrls = this.Settings.ConnectorUrlOveride.Split(',');
                foreach (var connectorUriString in connectorUrls)
                {
                    var connectorUri = new Uri(connectorUriString);
                    // A fresh Guid per connector keeps GetOtp's dictionary keys distinct even when
                    // the same URL is listed twice.
                    var connector = new Connector(Guid.NewGuid());
                    connector.Tenant = tenantUri;
                    connector.IwaHostName = connectorUri.DnsSafeHost;

                    if (connectorUri.Scheme == Uri.UriSchemeHttps)
                    {
                        connector.IsHttpsEnabled = true;
                        connector.SecurePort = (uint)connectorUri.Port;
                    }
                    else
                    {
                        connector.IsHttpsEnabled = false;
                        connector.Port = (uint)connectorUri.Port;
                    }

                    // Resolution starts for every connector before one shared wait bounded by the
                    // DNS resolve timeout setting, so lookups overlap; the resolved addresses feed
                    // the subnet check in FindConnector.
                    connector.BeginResolve();
                    context.ConnectorCache.Add(new ConnectorStatus(connector));
                }

                ConnectorHelper.DnsResolveWaitAll(context.ConnectorCache.Select(x => x.Connector), AgentSettings.DNSResovleTimeout);
            }
            else
            {
                if (this.Inputs.ConnectorCache != null)
                {
                    // The caller's cache is copied into a new list owned by this call; without it
                    // the context cache stays null and discovery runs later.
                    context.ConnectorCache = new List<ConnectorStatus>();
                    context.ConnectorCache.AddRange(this.Inputs.ConnectorCache);
                }
            }
        }

        private IWebProxy GetWebProxy(RunningContext context)
        {
            // A proxy already resolved for this context is reused, so all phases of one Create
            // share it; a null custom proxy is not cached and simply yields null again.
            if (context.Proxy != null)
            {
                return context.Proxy;
            }

            if (!this.Inputs.UseConfiguredProxy)
            {
                context.Proxy = this.Inputs.CustomProxy;
                return this.Inputs.CustomProxy;
            }
            else
            {
                string proxyUrl;

                // context.Connector lets a connector picked by GetOtp supply the fallback proxy;
                // during the client certificate phase it is still null.
                var proxy = HttpClientFactory.GetCurrentWebProxy(out proxyUrl, context.Connector, context.TenantUri, Settings);
                if (proxy != null)
                {
                    // ProxyUrl is recorded only with a proxy and becomes Result.ProxyName; in
                    // custom proxy mode it stays null.
                    context.ProxyUrl = proxyUrl;
                    context.Proxy = proxy;
                }

                return proxy;
            }
        }

        private void DiscoverConnectors(RunningContext context)
        {
            try
            {
                // To discover the connectors, we must be domain joined, either via Local System or locally
                // joined account. Authenticated Users policy is necessary to let the Identity Platform Agent for Windows
                // and Mobile Auth retrieve the computer object properties.
                var preferedServer = string.IsNullOrEmpty(this.Inputs.ConnectorSearchServer)
                    ? Cfw.SystemInfo.GetDomainName()
                    : this.Inputs.ConnectorSearchServer;

                // Discovering the type of connector assigned to the computer
                var type = this.Inputs.ConnectorType != null ? this.Inputs.ConnectorType.Value : MfaHelper.GetConnectorType();

                context.ConnectorCache = MfaHelper.LoadConnectorStatus(new Tenant(context.TenantUri), type, preferedServer, this.Inputs.CollectDiagnosticsData);
            }
            catch (Exception e)
            {
                Cfw.Log.Verbose("Failed to get computer domain and discover connectors: {0}", e);

                // Only diagnostics mode turns a discovery failure into an error, without attaching
                // the original exception; otherwise the empty cache makes GetOtp throw
                // ConnectorNotFoundException, which Create tolerates only when offsite is enabled.
                if (this.Inputs.CollectDiagnosticsData)
                {
                    throw new RetrieveConnectorException("Cannot get connectors information from domain");
                }

                // Otherwise, initialize an empty cache so that we can use it for offsite authentication.
                context.ConnectorCache = new List<ConnectorStatus>();
            }
        }

        private bool GetHttpClientByClientCert(RunningContext context)
        {
            if (this.Settings.SkipCertAuth)
            {
                Cfw.Log.Verbose("Skip client certificate authentication flag is true.");
                return false;
            }

            this.ThrowIfCancel();

            HttpClient httpClient = null;

            try
            {
                // Load the certificate.
                var certBase64String = CloudConfig.LoadCert(context.TenantUri.DnsSafeHost);
                // The certificate is stored per tenant host as Base64; a missing one gives a plain
                // false, not an error.
                if (string.IsNullOrEmpty(certBase64String))
                {
                    Cfw.Log.Verbose("Cannot load client certificate for authentication.");
                    return false;
                }

                // A cancellation raised here falls into the catch below and is logged as a
                // certificate failure; Create's next ThrowIfCancel checks the same token.
                this.ThrowIfCancel();

                // Resolving the proxy here caches it in the context for the later phases.
                var proxy = this.GetWebProxy(context);
                var clientHandler = GetWebRequestHandler(proxy, context, Settings);

                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(certBase64String));

                clientHandler.ClientCertificates.Add(cert);
                httpClient = CreateHttpClient(context, clientHandler, Settings, this.Inputs);

                Cfw.Log.Verbose("Start authentication with client certificate...");
                // The client reaches the context only after NegotiateClientCert against the tenant
                // host returns without throwing.
                httpClient.NegotiateClientCert(context.TenantUri.DnsSafeHost);
                context.HttpClient = httpClient;

                return true;
            }
            catch (Exception e)
            {
                Cfw.Log.Error("Failed to authenticate to cloud using client certificate, Tenant: {0}, Error: {1}", context.TenantUri.DnsSafeHost, e);
                // The failed client is disposed together with its handler, and context.HttpClient
                // stays unset.
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }

            return false;
        }

        private void GetHttpClientByIwa(RunningContext context)
        {
            this.ThrowIfCancel();

            // GetOtp must run first: it stores the chosen connector in context.Connector, which
            // GetWebProxy inside SsoWithOtp uses for the connector proxy fallback.
            var response = this.GetOtp(context);

            Cfw.Log.Verbose("Retrieved the OTP using connector '{0}' for cloud authentication", context.Connector);
            Cfw.Log.Verbose("Authenticate to cloud using OTP...");

            this.ThrowIfCancel();

            this.SsoWithOtp(context, response);
        }

        private HttpClientHandler GetConnectorHttpClientHandler(bool ignoreIwaCertError)
        {
            HttpClientHandler httpClientHandler;
            // Both variants send the process's Windows credentials and skip any proxy, so
            // connectors are reached directly; the ignoring variant needs WebRequestHandler for
            // its certificate callback.
            if (ignoreIwaCertError)
            {
                var handler = new WebRequestHandler
                {
                    UseDefaultCredentials = true,
                    UseProxy = false
                };

                // The callback returns true for every certificate, so any chain or name error from
                // a connector is accepted.
                handler.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => true;
                httpClientHandler = handler;
            }
            else
            {
                httpClientHandler = new HttpClientHandler
                {
                    UseDefaultCredentials = true,
                    UseProxy = false
                };
            }

            return httpClientHandler;
        }

        public static void NetworkChanged()
        {
            // Restarting under the shared lock marks the time of the latest network change for
            // HasPreferred; each call moves that time forward.
            lock (g_nicChangedStopWatch)
            {
                g_nicChangedStopWatch.Reset();
                g_nicChangedStopWatch.Start();
            }
        }

        private ConnectorStatus HasPreferred(IEnumerable<ConnectorStatus> connectors)
        {
            // timeout starts at ConnectorPersistentTimeout and shrinks to the best age found, so
            // the loop keeps the most recently updated available connector in that window: with 10
            // minutes and connectors updated 7 and 3 minutes ago, the 3-minute one wins, and on
            // equal ages the later one in the sequence wins.
            var timeout = this.Settings.ConnectorPersistentTimeout;
            ConnectorStatus result = null;
            var now = DateTime.UtcNow;

            foreach (var c in connectors.Where(c => c.Available && c.LastUpdate.HasValue))
            {
                var delta = now - c.LastUpdate.Value;
                if (timeout >= delta)
                {
                    result = c;
                    timeout = delta;
                }
            }

            // A network change newer than the chosen connector's last update drops it: updated 3
            // minutes ago with a change 1 minute ago gives 1 under 3 and a null result, while a
            // change 5 minutes ago keeps it.
            lock (g_nicChangedStopWatch)
            {
                if (g_nicChangedStopWatch.IsRunning)
                {
                    if (g_nicChangedStopWatch.Elapsed < timeout)
                    {
                        result = null;
                    }
                    else if (g_nicChangedStopWatch.Elapsed >= this.Settings.ConnectorPersistentTimeout)
                    {
                        // Once the full persistence window has passed since the change, the
                        // stopwatch stops and no longer affects selection.
                        g_nicChangedStopWatch.Stop();
                    }
                }
            }

            return result;
        }

        private List<ConnectorStatus> FindConnectorOnSameSubnet(IEnumerable<ConnectorStatus> connectorStatus, IReadOnlyCollection<NetworkUtil.NICInformation> ipaddr, System.Net.Sockets.AddressFamily type)
        {
            // Keeps connectors with at least one resolved address in the same subnet as a local
            // interface of the given family; a connector with no resolved addresses counts as
            // having none.
            return connectorStatus
                    .Where(conn => ipaddr.Any(addr => addr.Address.AddressFamily == type
                                                       && (conn.Connector.ResolvedIPAddress ?? new IPAddress[0]).Any(dnsAddr => addr.IsSameSubnet(dnsAddr))))
                    .ToList();
        }

        private ConnectorStatus FindConnector(IEnumerable<ConnectorStatus> connectorStatus)
        {
            IEnumerable<ConnectorStatus> availableConnectors = null;

            var connectors = connectorStatus;

            // Selection order:
            // 1) Check against persistence first
            // 2) Check against cache
            // 3) Ping
            // 4) Localhost

            // 1) Persistension check
            ConnectorStatus sticky = this.HasPreferred(connectors);
            if (sticky != null)
            {
                Cfw.Log.Verbose("Select persistent connector: '{0}'", sticky.Connector);
                return sticky;
            }

            // Unavailable connectors return once their last update is older than
            // InvalidConnectorTimeout, while an unavailable one with no LastUpdate stays out; the
            // query is deferred, so it is evaluated again each time connectors is enumerated below
            // unless a later step replaced it with a list.
            connectors = connectors.Where(c => c.Available || (c.LastUpdate.HasValue && DateTime.UtcNow.Subtract(c.LastUpdate.Value) > this.Settings.InvalidConnectorTimeout));

            Cfw.Log.Verbose("List of available connectors: {0}", string.Join(", ", connectors.Select(x => string.Format("{0} ({1})", x.Connector.IwaHostName, x.Connector.LastResolvedAddressListString)).ToArray()));

            // 2) Check against current site name.
            var currentSite = string.Empty;
            try
            {
                currentSite = Cfw.SystemInfo.GetSiteName();
            }
            catch (Exception e)
            {
                Cfw.Log.Verbose("Cannot get the local site name. Reason: {0}", e);
            }

            // Each narrowing step applies only when it leaves at least one connector, so an empty
            // site or subnet match keeps the wider set.
            if (!string.IsNullOrEmpty(currentSite))
            {
                availableConnectors = connectors.Where(c => c.Connector.Site == currentSite).ToList();
                if (availableConnectors.FirstOrDefault() == null)
                {
                    Cfw.Log.Verbose("Cannot find connector from the same site: '{0}'", currentSite);
                }
                else
                {
                    connectors = availableConnectors;
                }
            }
            else
            {
                Cfw.Log.Verbose("Cannot retrieve the current site of the client");
            }

            // 3) NIC checking
            var ipaddr = NetworkUtil.NICInformationList;
            // An empty interface list is refreshed once before subnet matching is attempted.
            if (ipaddr == null || ipaddr.Count == 0)
            {
                NetworkUtil.UpdateNicInformation();
                ipaddr = NetworkUtil.NICInformationList;
            }

            if (ipaddr != null)
            {
                var nextCandidate = FindConnectorOnSameSubnet(connectors, ipaddr, System.Net.Sockets.AddressFamily.InterNetwork);
                // IPv6 matching runs only when enabled and only when no IPv4 match exists.
                if (AgentSettings.EnabledIPv6ConnectorSelection && nextCandidate.FirstOrDefault() == null)
                {
                    nextCandidate = FindConnectorOnSameSubnet(connectors, ipaddr, System.Net.Sockets.AddressFamily.InterNetworkV6);
                }

                if (nextCandidate.FirstOrDefault() != null)
                {
                    connectors = nextCandidate;
                }
            }

            Cfw.Log.Verbose("Selecting connector from: {0}", string.Join(", ", connectors.Select(x => string.Format("{0} ({1})", x.Connector.IwaHostName, x.Connector.LastResolvedAddressListString)).ToArray()));

            var count = connectors.Count();
            switch (count)
            {
                case 0:
                    Cfw.Log.Error("No connectors have been found");
                    return null;
                default:
                    // One candidate is returned directly; otherwise the shared generator picks
                    // uniformly, so with three candidates the index is 0, 1 or 2.
                    return connectors.ElementAt(count == 1 ? 0 : g_rand.Next(0, count));
            }
        }

        private static Uri GetConnectorUrl(Connector connector)
        {
            Uri connectorUri = null;
            var uriBuilder = new UriBuilder();
            if (connector.IsHttpsEnabled)
            {
                uriBuilder.Host = connector.IwaHostName;
                uriBuilder.Scheme = Uri.UriSchemeHttps;
                uriBuilder.Port = (int)connector.SecurePort;
                connectorUri = uriBuilder.Uri;
            }
            else
            {
                uriBuilder.Host = connector.IwaHostName;
                uriBuilder.Scheme = Uri.UriSchemeHttp;
                uriBuilder.Port = (int)connector.Port;
                connectorUri = uriBuilder.Uri;
            }

            return connectorUri;
        }

        private HttpsCertException GetHttpsCertException(Exception ex, Connector connector)
        {
            HttpsCertException httpsCertException = null;
            var connectorUri = GetConnectorUrl(connector);
            // Only HTTPS connectors can produce this error; for HTTP or any other failure the
            // result is null, which GetOtp treats as nothing recorded.
            if (string.Equals(connectorUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                // The WebException is looked for one level down, as the inner exception of what
                // the connector call threw.
                var webException = ex.InnerException as WebException;
                if (webException != null)
                {
                    if (webException.Status == WebExceptionStatus.TrustFailure || webException.Status == WebExceptionStatus.SecureChannelFailure)
                    {
                        httpsCertException = new HttpsCertException(webException.Message, connector.IwaHostName, ex);
                    }
                }
            }

            return httpsCertException;
        }

        private Agent.Common.RestResponses.SiteCheckResponse GetOtp(RunningContext context, bool throwHttpsErrorOnly = false)
        {
            this.ThrowIfCancel();

            // To cache the connector exception from past tries for future use.
            Exception connectorException = null;

            // If not we need to ask connector for its IWA credential exchanged OTP.
            if (context.ConnectorCache == null)
            {
                // Wait for getting the connector cache before moving on.
                this.DiscoverConnectors(context);
                this.ThrowIfCancel();
            }

            Agent.Common.RestResponses.SiteCheckResponse lastResponse = null;
            Connector lastConnectorThatRespondedEmptyOtp = null;

            // Discovery can leave an empty list, which is reported the same as no cache.
            if (context.ConnectorCache == null || context.ConnectorCache.Count == 0)
            {
                throw new ConnectorNotFoundException("No connectors have been found");
            }

            // When earlier calls marked every connector unavailable, all are reset to available so
            // this call still has candidates.
            if (context.ConnectorCache.All(c => !c.Available))
            {
                Cfw.Log.Verbose("All connectors are marked as not available");
                context.ConnectorCache.ForEach(c => c.SetAvailablility(true));
            }

            // An explicit caller choice overrides the IgnoreIwaCertError setting.
            var ignoreIwaCertError = this.Inputs.IgnoreConnectorCertError.HasValue
                ? this.Inputs.IgnoreConnectorCertError.Value
                : this.Settings.IgnoreIwaCertError;

            var handler = this.GetConnectorHttpClientHandler(ignoreIwaCertError);

            // Keyed by Guid so availability updates reach the same entries FindConnector reads;
            // duplicate Guids make ToDictionary throw.
            var connectorDictionary = context.ConnectorCache.ToDictionary(c => c.Connector.Guid, c => c);

            Cfw.Log.Verbose("Start getting OTP...");

            // One connector client serves every attempt and is disposed with its handler when the
            // loop ends or returns.
            using (var client = new HttpClient(handler, true))
            {
                client.Timeout = this.Settings.ConnectorHttpTimeout;

                var connector = this.FindConnector(connectorDictionary.Values);

                // Each failed or empty attempt marks the connector unavailable and asks
                // FindConnector again, so the loop runs until a passcode arrives or no candidate
                // is left.
                while (connector != null)
                {
                    this.ThrowIfCancel();

                    var connectorUri = GetConnectorUrl(connector.Connector);

                    try
                    {
                        var response = client.IwaSiteCheck(connectorUri, this.Inputs.CollectDiagnosticsData);
                        if (response != null)
                        {
                            // Only a non-empty passcode counts; the connector is stored in the
                            // context for proxy fallback and Result, and the updated availability
                            // is written back to the cache.
                            if (!string.IsNullOrEmpty(response.Otp))
                            {
                                context.Connector = connector.Connector;

                                // mark this connector as available
                                if (connectorDictionary.ContainsKey(connector.Connector.Guid))
                                {
                                    connectorDictionary[connector.Connector.Guid].SetAvailablility(true);
                                    context.ConnectorCache = connectorDictionary.Values.ToList();
                                }

                                return response;
                            }

                            Cfw.Log.Error("Get Otp with none code: ", response);

                            // The latest empty answer overwrites earlier ones and is used for
                            // EmptyOtpException when no exception occurred.
                            lastConnectorThatRespondedEmptyOtp = connector.Connector;
                            lastResponse = response;
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the first exception is kept; diagnostics mode converts it with the
                        // connector host, and detection mode stores only an HTTPS certificate
                        // error.
                        if (connectorException == null)
                        {
                            connectorException = throwHttpsErrorOnly
                                ? this.GetHttpsCertException(e, connector.Connector) :
                                this.Inputs.CollectDiagnosticsData
                                    ? WebProblemException.GenerateExceptionForNetwork(connector.Connector.IwaHostName, string.Empty, e)
                                    : e;
                        }

                        Cfw.Log.Verbose("Failed to get OTP from connector URL - '{0}'. Reason: {1}", connectorUri, e);
                    }

                    // mark this connector as unavailable
                    if (connectorDictionary.ContainsKey(connector.Connector.Guid))
                    {
                        connectorDictionary[connector.Connector.Guid].SetAvailablility(false);
                    }

                    connector = this.FindConnector(connectorDictionary.Values);
                }

                // Done with all available connectors, but we still didn't find one to give us back the OTP.
                context.ConnectorCache = connectorDictionary.Values.ToList();
            }

            // A stored exception takes priority over an empty passcode, even one that came later;
            // with neither, the loop never ran or every response was null, and a plain
            // GetOtpException follows.
            var cachedConnectorException = connectorException;
            if (cachedConnectorException != null)
            {
                throw cachedConnectorException;
            }

            if (lastConnectorThatRespondedEmptyOtp != null)
            {
                var error = string.Format(
                    "Failed to receive a one-time passcode from the Identity Platform via connector: '{0}'.",
                    lastConnectorThatRespondedEmptyOtp.IwaHostName);

                throw new EmptyOtpException(
                    lastConnectorThatRespondedEmptyOtp,
                    lastResponse,
                    error);
            }

            Cfw.Log.Error("Cannot get the otp from connector");
            throw new GetOtpException("Cannot get OTP from connector");
        }

        private void SsoWithOtp(RunningContext context, Agent.Common.RestResponses.SiteCheckResponse response)
        {
            HttpClient httpClient = null;
            try
            {
                // The proxy comes from the context cache or is resolved now, with the connector
                // from GetOtp available for fallback.
                var proxy = this.GetWebProxy(context);

                var clientHandler = GetWebRequestHandler(proxy, context, Settings);

                httpClient = CreateHttpClient(context, clientHandler, Settings, this.Inputs);

                // The client reaches the context only after SsoWithOtp returns without throwing.
                httpClient.SsoWithOtp(context.TenantUri.DnsSafeHost, response.Otp, this.Inputs.CollectDiagnosticsData);
                context.HttpClient = httpClient;
            }
            catch (Exception e)
            {
                if (httpClient != null)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }

                // Without diagnostics every failure becomes SsoWithOtpException naming the tenant
                // host and the inner error message.
                if (!this.Inputs.CollectDiagnosticsData)
                {
                    throw new SsoWithOtpException(
                        string.Format("Failed to authenticate to the Zalmevik Identity Platform instance '{0}'. Reason: {1}", context.TenantUri.DnsSafeHost, e.Message), e);
                }

                // Diagnostics mode classifies the error with the tenant host and proxy URL,
                // passing an empty string when no proxy URL was recorded.
                var finalException = WebProblemException.GenerateExceptionForNetwork(context.TenantUri.DnsSafeHost, context.ProxyUrl ?? string.Empty, e);
                var webProblemException = finalException as WebProblemException;

                // it's pretty important to distinguish a certificate pinning problem from other problems SSO'ing
                // so that the clients can do something useful about it.
                if (this.Inputs.CheckCertPinning && webProblemException != null && webProblemException.Status == WebExceptionStatus.TrustFailure)
                {
                    // Only a TrustFailure with pinning enabled is promoted; the classified
                    // exception is kept as inner and its host name copied.
                    throw new CertPinningTrustException(webProblemException.Message, webProblemException)
                    {
                        HostName = webProblemException.HostName
                    };
                }

                throw finalException;
            }
        }

        private void GetHttpClientByOffsite(RunningContext context)
        {
            this.ThrowIfCancel();

            // A proxy cached in the context by an earlier phase is reused for the initial offsite
            // client.
            var proxy = this.GetWebProxy(context);

            var clientHandler = GetWebRequestHandler(proxy, context, Settings);

            // The provider is used to update the tenant chosen by user via offsite challenge.
            var provider = new WebLoginClientProvider
            {
                Client = CreateHttpClient(context, clientHandler, Settings, this.Inputs),
                Tenant = context.TenantUri.DnsSafeHost,
                Context = context,
                Settings = this.Settings,
                Inputs = this.Inputs
            };

            // The current user's UPN is given to the login service together with the provider.
            var upn = Validation.GetCurrentUserUpn();

            bool success;
            using (var service = new CloudWebLoginService(provider, upn))
            {
                IChallengeProvider challengeProvider = null;
                try
                {
                    // A challenge provider is created per attempt from the caller's factory and
                    // destroyed in the finally block whether or not authentication succeeds.
                    challengeProvider = this.Inputs.ChallengeProviderFactory.Create(service);
                    using (var authenticator = new CloudAuthenticator(challengeProvider))
                    {
                        success = authenticator.Authenticate(true);
                        if (success)
                        {
                            // Tenant and Client are read back from the provider rather than from
                            // the values set above, since Redirect can change both during
                            // Authenticate.
                            context.RedirectedTenantUri = new Uri(string.Format("https://{0}/", provider.Tenant));
                            context.HttpClient = provider.Client;
                        }
                        else
                        {
                            // A false result becomes OffsiteAuthenticateFailException, and the
                            // provider's client is not stored in the context.
                            throw new OffsiteAuthenticateFailException("Direct authentication to cloud fails.");
                        }
                    }
                }
                finally
                {
                    if (challengeProvider != null)
                    {
                        this.Inputs.ChallengeProviderFactory.Destroy(challengeProvider);
                    }
                }
            }
        }
    }
}
