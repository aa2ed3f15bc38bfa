using System;
using System.Collections.Concurrent;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Threading;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// Client wrapper around one WCF RPC channel, plus static helpers that build, cache and pool
    /// channel factories for SSPI TCP, certificate TCP, insecure TCP, HTTP and mutual HTTPS.
    /// </summary>
    public class WcfClient : IRpcEndpoint
    {
        private static readonly TimeSpan s_defaultHttpSendTimeout = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan s_defaultHttpReceiveTimeout = TimeSpan.FromMinutes(2);
        private static readonly ILog s_logger = LogManager.GetLogger("WcfClient");
        /// <summary>
        /// SSPI factories are keyed case-insensitively on uri, SPN and impersonated user, so
        /// differing only in letter case reuses the same factory.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>> s_sspiTcpFactories = new ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Certificate TCP factories are keyed with the default ordinal, case-sensitive comparer,
        /// unlike the SSPI and HTTPS caches.
        /// </summary>
        private static ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>> s_tcpChannelFactories = new ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>>();
        /// <summary>
        /// One pool per factory instance; the factory caches above keep a factory reference stable,
        /// so repeated calls with the same key land in the same pool.
        /// </summary>
        private static ConcurrentDictionary<ChannelFactory<IWcfRpcChannel>, PoolHall> s_clientPoolHalls = new ConcurrentDictionary<ChannelFactory<IWcfRpcChannel>, PoolHall>();
        private static readonly ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>> s_httpsFactories = new ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>> s_insecureTcpFactories = new ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>>();
        private static readonly ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>> s_httpFactories = new ConcurrentDictionary<string, ChannelFactory<IWcfRpcChannel>>();
        private readonly IWcfRpcChannel m_channel;

        /// <summary>
        /// These three statics are shared by every instance and thread, so they describe whichever
        /// call finished last anywhere in the process.
        /// </summary>
        public static long LastConnectionTimestamp { get; private set; }
        public static bool LastConnectionSuccessful { get; private set; }
        public static Exception LastConnectionException { get; private set; }

        public IWcfRpcChannel Channel
        {
            get { return m_channel; }
        }

        private WcfClient()
        {
        }

        public WcfClient(IWcfRpcChannel channel)
        {
            m_channel = channel;
        }

        /// <summary>
        /// Does nothing when either the config or the channel is null; otherwise it changes the
        /// timeout on this channel only.
        /// </summary>
        public void SetCallConfig(DataEntity configEntity)
        {
            if (configEntity == null || m_channel == null)
            {
                return;
            }

            // A missing setting leaves the channel's current timeout untouched; zero is applied as
            // a zero timeout.
            var timeoutSecs = configEntity.Get<int?>(RpcEndpointSettings.OperationTimeoutSeconds);
            if (timeoutSecs.HasValue)
            {
                m_channel.OperationTimeout = TimeSpan.FromSeconds(timeoutSecs.Value);
            }
        }

        /// <summary>
        /// Records the outcome of every call, success or failure, in the static status properties,
        /// then returns the result or rethrows the original exception.
        /// </summary>
        public string ExecuteJsonMethod(string methodName, string callInfo, string args)
        {
            try
            {
                var result = m_channel.ExecuteJsonMethod(methodName, callInfo, args);
                // Timestamp is in UTC ticks, so for example 1 second equals 10,000,000 ticks.
                WcfClient.LastConnectionTimestamp = DateTime.UtcNow.Ticks;
                WcfClient.LastConnectionSuccessful = true;
                WcfClient.LastConnectionException = null;
                return result;
            }
            catch (Exception ex)
            {
                s_logger.DebugFormat("ExecuteJsonMethod: EXCEP: {0}", ex);
                WcfClient.LastConnectionTimestamp = DateTime.UtcNow.Ticks;
                WcfClient.LastConnectionSuccessful = false;
                WcfClient.LastConnectionException = ex;
                throw;
            }
        }

        /// <summary>
        /// Returns a cached factory keyed on "uri|spn|user", substituting fixed placeholders for
        /// blank SPN or user. The user is part of the key only; it is never passed into the
        /// factory.
        /// </summary>
        public static ChannelFactory<IWcfRpcChannel> GetSSPITcpClientChannelFactory(string impersonatedUser, string uri, string servicePrincipalName)
        {
            var key = $"{uri}|{(string.IsNullOrWhiteSpace(servicePrincipalName) ? "<al_$_no_spn_#____+>" : servicePrincipalName)}|{(string.IsNullOrWhiteSpace(impersonatedUser) ? "<al_$_no_impersonation_#____+>" : impersonatedUser)}";
            // GetOrAdd may run the builder more than once under contention, but only one factory
            // is stored and returned.
            return s_sspiTcpFactories.GetOrAdd(key, s => GetSspiTcpClientChannelFactoryPrivate(uri, servicePrincipalName));
        }

        private static ChannelFactory<IWcfRpcChannel> GetSspiTcpClientChannelFactoryPrivate(string uri, string servicePrincipalName)
        {
            var binding = new NetTcpBinding();

            // Security mode
            // ------
            // NetTcpSecurityMode.Message: This is the wrong answer. Server gets the credential but there is no anonymous or ssl required
            // NetTcpSecurityMode.Transport: Server can access the credential. Client can have different credentials (For a 'runas')
            // NetTcpSecurityMode.TransportWithMessageCredential: I don't understand this. 
            // NetTcpSecurityMode.None: This is supposed to allow anonymous connections but it doesn't
            binding.Security.Mode = SecurityMode.Transport;
            // Transport mode with Windows credentials authenticates the caller through SSPI at the
            // TCP stream level.
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;

            // TCP large message mods
            binding.MaxReceivedMessageSize = int.MaxValue;
            // All size and reader quotas are set to int.MaxValue so large payloads are not
            // rejected; the same block repeats in every binding below.
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            EndpointAddress address;
            // An empty SPN leaves the address without an explicit identity; a whitespace-only SPN
            // still goes to the SPN branch here, although the cache key treats it as none.
            if (String.IsNullOrEmpty(servicePrincipalName))
            {
                address = new EndpointAddress(uri);
            }
            else
            {
                address = new EndpointAddress(new Uri(uri), EndpointIdentity.CreateSpnIdentity(servicePrincipalName));
            }
            return new ChannelFactory<IWcfRpcChannel>(binding, address);
        }
		
		/// <summary>
		/// Builds a new factory on every call; InsecureTcpRpc caches the result per uri so its
		/// pool entry in s_clientPoolHalls is reused.
		/// </summary>
		private static ChannelFactory<IWcfRpcChannel> GetInsecureTcpClientChannelFactory(string uri)
        {
            var binding = new NetTcpBinding();

            // Security mode
            // ------
            // NetTcpSecurityMode.Message: This is the wrong answer. Server gets the credential but there is no anonymous or ssl required
            // NetTcpSecurityMode.Transport: Server can access the credential. Client can have different credentials (For a 'runas')
            // NetTcpSecurityMode.TransportWithMessageCredential: I don't understand this. 
            // NetTcpSecurityMode.None: This is supposed to allow anonymous connections but it doesn't
            binding.Security.Mode = SecurityMode.None;

            // TCP large message mods
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            var address = new EndpointAddress(uri);
            return new ChannelFactory<IWcfRpcChannel>(binding, address);
        }

        /// <summary>
        /// Caches on uri, both thumbprints and the security mode; clientCert must not be null
        /// because its thumbprint is read for the key.
        /// </summary>
        public static ChannelFactory<IWcfRpcChannel> CreateCertificateTcpClientChannelFactory(SecurityMode tcpSecurityMode, string uri, X509Certificate2 clientCert, X509Certificate2 serverCert = null)
        {
            var key = $"{uri}|{clientCert.Thumbprint}|{ (serverCert == null ? "NoServerCert" : serverCert.Thumbprint) }|{tcpSecurityMode.ToString()}";
            return s_tcpChannelFactories.GetOrAdd(key, s => GetCertificateTcpClientChannelFactory(tcpSecurityMode, uri, clientCert, serverCert));
        }

        /// <summary>
        /// Public and uncached; each call builds a new factory, which also gets its own connection
        /// pool.
        /// </summary>
        public static ChannelFactory<IWcfRpcChannel> GetCertificateTcpClientChannelFactory(SecurityMode tcpSecurityMode, string uri, X509Certificate2 clientCert, X509Certificate2 serverCert = null)
        {
            var binding = new NetTcpBinding();

            // Security mode

            // ------
            // SecurityMode.Message:            Client & Server at app layer - Message Level Security. Also called TransportWithMessageCredential WSE Compliant 
            //                                  Uses Message Credentials. Can use XML Digital Signatures & XML Encryption
            // SecurityMode.Transport:          Client at SSL/TLS. No concept of Client Cert. App Level Auth only possible. TCP stream encrypted through SSL/TLS.
            //                                  Client cert store - CurrentUser\MY
            //                                  Server cert store - 
            // SecurityMode.TransportWithMessageCredential:    WS - Transport Security "Combined" Message Security with Transport Security. Client uses SSL/TLS for X509 while creating a webproxy.
            //                                  Client cert store - CurrentUser\MY -> This is to get the Client cert during the initial SSL Handshake.
            //                                  Server cert store - CurrentUser\MY -> This is to authenticate the user
            // SecurityMode.None:               No encryption, No credentials. Message logging shows this is all within a message envelope.

            // SecurityMode.Transport when the client sends a cert there's an exception on the server becase WCF uses the CurrentUser\My store but I already exported the cert & key into the Local Machine\My store

            binding.Security.Mode = tcpSecurityMode;

            // TransportWithMessageCredential matches both checks, so it sets a certificate
            // credential on both transport and message.
            if (tcpSecurityMode == SecurityMode.Transport || tcpSecurityMode == SecurityMode.TransportWithMessageCredential)
            {
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
            }
            if (tcpSecurityMode == SecurityMode.Message || tcpSecurityMode == SecurityMode.TransportWithMessageCredential)
            {
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            }

            // TCP large message mods
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            var address = new EndpointAddress(uri);
            if (serverCert != null)
            {
                // Derives the expected DNS identity from the subject's common name, so a
                // subject "CN=host1" becomes "host1".
                var identity = new DnsEndpointIdentity(serverCert.GetNameInfo(X509NameType.SimpleName, false));
                address = new EndpointAddress(new Uri(uri), identity);
            }
            var channelFactory = new ChannelFactory<IWcfRpcChannel>(binding, address);
            channelFactory.Credentials.ServiceCertificate.DefaultCertificate = serverCert;
            // With no expected server cert, the chain is trusted normally; otherwise only a
            // certificate with the same thumbprint passes.
            if(serverCert == null)
            {
                channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
                channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = null;
            }
            else
            {
                channelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                channelFactory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new SimpleMatchValidator(serverCert);
            }
            // Revocation is never checked in either mode.
            channelFactory.Credentials.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
            channelFactory.Credentials.ClientCertificate.Certificate = clientCert;

            return channelFactory;
        }

        /// <summary>
        /// Overload that keeps the channel open on exceptions other than communication or timeout
        /// failures raised while opening.
        /// </summary>
        public static void RentOrCreateConnection(ChannelFactory<IWcfRpcChannel> factory, Action<WcfClient> useme)
        {
            RentOrCreateConnection(factory, useme, false);
        }

        /// <summary>
        /// Reuses a pooled open channel for the factory if one is free; otherwise it opens a new
        /// one. The action runs synchronously on this thread.
        /// </summary>
        public static void RentOrCreateConnection(ChannelFactory<IWcfRpcChannel> factory, Action<WcfClient> useme, bool destroyChannelOnAnyException)
        {
            var poolHall = s_clientPoolHalls.GetOrAdd(factory, f => new PoolHall());

            s_logger.VerboseDebug($"RentOrCreateConnection: PoolHall available clients before checking availability # - {poolHall.AvailableClients.Count()}.");
            string connId = null;

            // A popped id whose cache entry has expired, or whose channel is no longer open, is
            // dropped, and the code falls through to open a new channel.
            if (poolHall.AvailableClients.TryPop(out connId))
            {
                WcfKeyedObjectCacheEntry<IWcfRpcChannel> rpcClientReference = null;
                
                if (poolHall.WcfClients.TryGetValue(connId, out rpcClientReference))
                {
                    var lClient = NullifyChannelIfNotHealthy(rpcClientReference.Value);

                    if (lClient != null)
                    {
                        s_logger.VerboseDebug($"RentOrCreateConnection: Using rented connection for remote address {lClient.RemoteAddress} and uri {lClient.Via} is in state {lClient.State} for client - {rpcClientReference.Value}");
                        UseRentedConnection(poolHall, connId, rpcClientReference.Value, useme);
                        return;
                    }
                }
            }

            // Opening a new channel may throw; communication and timeout failures always abort it,
            // while other errors abort it only when destroyChannelOnAnyException is set.
            var client = factory.CreateChannel();
            try
            {
                s_logger.VerboseDebug($"RentOrCreateConnection: Available Clients - {poolHall.AvailableClients.Count()}. Opening new connection for the action - {useme.Method} for channel {client.RemoteAddress} and uri {client.Via} is in state {client.State}.");
                client.Open();
            }
            catch (CommunicationException commEx)
            {
                if (client != null)
                {
                    client.Abort();
                    s_logger.Warn($"RentOrCreateConnection: Aborting channel remote address {client.RemoteAddress}. Communication Ex - {commEx}");
                }
                throw;
            }
            catch (TimeoutException timeEx)
            {
                if (client != null)
                {
                    client.Abort();
                    s_logger.Warn($"RentOrCreateConnection: Aborting channel remote address {client.RemoteAddress}. Timeout Ex - {timeEx}");
                }
                throw;
            }
            catch (Exception ex)
            {
                if (destroyChannelOnAnyException && client != null)
                {
                    client.Abort();
                    s_logger.Warn($"RentOrCreateConnection: Exception occured establishing channel for remote address {client.RemoteAddress}. Ex - {ex}");
                }

                throw;
            }

            // A null connId marks the channel as new, so it is registered in the pool only after
            // the action succeeds.
            UseRentedConnection(poolHall, null, client, useme);
        }

        /// <summary>
        /// Returns the channel only when it is Opened; any other state is closed (or aborted if
        /// closing throws), and null is returned.
        /// </summary>
        private static IWcfRpcChannel NullifyChannelIfNotHealthy(IWcfRpcChannel channel)
        {
            if (channel == null)
            {
                return null;
            }

            try
            {
                if (channel.State == CommunicationState.Opened)
                {
                    return channel;
                }
                else
                {
                    s_logger.VerboseDebug("NullifyChannelIfNotHealthy: closing channel");
                    channel.Close();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    s_logger.Warn($"NullifyChannelIfNotHealthy: exception occured, aborting channel. Exception - {ex}");
                    channel.Abort();
                }
                catch (Exception exp)
                {
                    s_logger.Warn($"NullifyChannelIfNotHealthy: abort channel failed. Exception - {exp}");
                }
            }

            return null;
        }

        /// <summary>
        /// On success the channel goes back onto the available stack; on any exception from the
        /// action it is removed, closed or aborted, and the exception is rethrown.
        /// </summary>
        private static void UseRentedConnection(PoolHall hall, string connId, IWcfRpcChannel client, Action<WcfClient> useme)
        {
            try
            {
                useme(new WcfClient(client));

                if (connId == null)
                {
                    connId = Guid.NewGuid().ToString("N");

                    // New entries get a five-minute time to live in the pool cache.
                    hall.WcfClients.Add(connId, new WcfKeyedObjectCacheEntry<IWcfRpcChannel>(client, TimeSpan.FromMinutes(5)));
                }

                s_logger.VerboseDebug($"UseRentedConnection: Pushing the client with connID {connId} to available clients for action - {useme.Target} and method - {useme.Method}");
                // The stack is LIFO, so the most recently used channel is rented first.
                hall.AvailableClients.Push(connId);
            }
            catch
            {
                // A pooled channel is removed from the cache before closing, so its id cannot be
                // rented again.
                if (connId != null)
                {
                    try
                    {
                        s_logger.Warn($"UseRentedConnection: Cleaning up the WcfClients - remove from WcfClients list - {useme} and method - {useme.Method}");
                        hall.WcfClients.Remove(connId);
                    }
                    catch
                    {
                    }

                    try
                    {
                        s_logger.Warn($"UseRentedConnection: Closing the WcfClient - {useme.Target} and method - {useme.Method}");
                        client.Close();
                    }
                    catch
                    {
                        try
                        {
                            s_logger.Warn($"UseRentedConnection: Aborting the WcfClient - {useme.Target}and method - {useme.Method}");
                            client.Abort();
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    try
                    {
                        s_logger.Warn($"UseRentedConnection: Aborting the newly opened WcfClient - {useme.Target} and method - {useme.Method}");
                        client.Abort();
                    }
                    catch (Exception)
                    {
                        s_logger.Warn($"UseRentedConnection: Failed to abort the newly opened WcfClient - {useme.Target}and method - {useme.Method}");
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// disposeFactory is not read; the factory is kept and its pool is reused.
        /// </summary>
        private static void ExecuteRpcAction<InterfaceType>(ChannelFactory<IWcfRpcChannel> factory, Action<InterfaceType> action, bool disposeFactory = true) where InterfaceType : class
        {
            RentOrCreateConnection(
                factory,
                client => action(InterfaceRpcClient<InterfaceType>.GetClient(client))
            );
        }

        /// <summary>
        /// Execute action against a TCP service with Sspi authentication.
        /// </summary>
        public static void SecureTcpRpc<InterfaceType>(string impersonatedUser, string uri, Action<InterfaceType> action) where InterfaceType : class
        {
            // Passes a null SPN, so the address carries no explicit identity.
            SecureTcpRpcWithServicePrincipalName(impersonatedUser, uri, null, action);
        }

        /// <summary>
        /// Execute action against a TCP service with Sspi authentication and using given service principal name.
        /// </summary>
        public static void SecureTcpRpcWithServicePrincipalName<InterfaceType>(string uri, string spn, Action<InterfaceType> action) where InterfaceType : class
        {
            SecureTcpRpcWithServicePrincipalName(null, uri, spn, action);
        }

        /// <summary>
        /// Execute action against a TCP service with Sspi authentication.
        /// </summary>
        public static void SecureTcpRpcWithServicePrincipalName<InterfaceType>(string impersonatedUser, string uri,
            string spn, Action<InterfaceType> action) where InterfaceType : class
        {
            ExecuteRpcAction(GetSSPITcpClientChannelFactory(impersonatedUser, uri, spn), action);
        }

        public static void SecureMessageRpc<InterfaceType>(string uri, X509Certificate2 clientCert, Action<InterfaceType> action, X509Certificate2 serverCert = null) where InterfaceType : class
        {
            ExecuteRpcAction(CreateCertificateTcpClientChannelFactory(SecurityMode.Message, uri, clientCert, serverCert), action);
        }

        public static void InsecureTcpRpc<InterfaceType>(string uri, Action<InterfaceType> action) where InterfaceType : class
        {
            // Factories are cached per uri, so pooled connections from earlier calls are
            // reused here.
            ExecuteRpcAction(s_insecureTcpFactories.GetOrAdd(uri, s => GetInsecureTcpClientChannelFactory(uri)), action);
        }

        /// <summary>
        /// Builds a new factory, which HttpRpc caches per url; "https" at the start of the url
        /// (case-sensitive) selects transport security, anything else is plain HTTP.
        /// </summary>
        private static ChannelFactory<IWcfRpcChannel> GetHttpClientChannelFactory(string url)
        {
            var binding = new BasicHttpBinding();

            // HTTPS
            // ------
            // This binding has SecurityMode.Transport
            // The server should use Certificate Authentication when it issues the SSL Record Layer ServerHello packet
            // If the client doesn't request a Client Certificate, it sends EMPTY/NO certificate. 
            // If there's any Client Certificate, it is sent via the SSL Record Layer. SSL/TLS says nothing about application level username/password validation - thus, this is not secure. 
            // In WCF SSL, the client either acknowledges the authentication of the server or closes the socket. 
            // If it closes, the server has no knowledge of this until the next attempt to write - results in Access Denied
            // In WCF SSL, the client request for client certificate is performed at the http.sys level. HttpsCertificateMapping

            // HTTP
            // ------
            // This binding has SecurityMode.No

            // TCP large message mods
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.SendTimeout = s_defaultHttpSendTimeout;
            binding.ReceiveTimeout = s_defaultHttpReceiveTimeout;
            EndpointAddress endpointAddress = null;

            if (url.StartsWith("https"))
            {
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None; // Celebrated... Prevents: Warning CustomHttpFactory - Transport Level Security requested but no certificate was provided by the client. Communication error: 'The request was aborted: Could not create SSL/TLS secure channel.'. To work around this, specify a clientCertificateName in the PersistedHttpListenerConnection constructor. Actual error: There was an SSL error while authenticating the client.. 

                var uri = new Uri(url);
                endpointAddress = new EndpointAddress(uri, new DnsEndpointIdentity(uri.DnsSafeHost));
            }
            else
            {
                binding.Security.Mode = BasicHttpSecurityMode.None;

                endpointAddress = new EndpointAddress(new Uri(url));
            }

            return new ChannelFactory<IWcfRpcChannel>(binding, endpointAddress);
        }

        /// <summary>
        /// Execute action against an HTTP or HTTPS service without client authentication.
        /// </summary>
        public static void HttpRpc<InterfaceType>(string url, Action<InterfaceType> action) where InterfaceType : class
        {
            // Factories are cached per url, so pooled channels are reused across HttpRpc
            // calls.
            ExecuteRpcAction(s_httpFactories.GetOrAdd(url, s => GetHttpClientChannelFactory(url)), action, true);
        }

        public static void MutualHttpsRpc<InterfaceType>(string url, X509Certificate2 clientCert, Action<InterfaceType> action, X509Certificate2 serverCert = null, string dnsName = null) where InterfaceType : class
        {
            ExecuteRpcAction(CreateCertificateHttpsClient(url, clientCert, serverCert, dnsName), action, false);
        }

        private static ChannelFactory<IWcfRpcChannel> CreateCertificateHttpsClient(string url, X509Certificate2 clientCert, X509Certificate2 serverCert = null, string dnsName = null)
        {
            // dnsName is not part of the key, so a later call with a different dnsName but the
            // same url and certs gets the factory built with the first dnsName.
            var key = $"{url}|{clientCert.Thumbprint}|{(serverCert == null ? "NoServerCert" : serverCert.Thumbprint)}";
            return s_httpsFactories.GetOrAdd(key, s => CreateCertificateHttpsClientPrivate(url, clientCert, serverCert, dnsName));
        }

        private static ChannelFactory<IWcfRpcChannel> CreateCertificateHttpsClientPrivate(string url, X509Certificate2 clientCert, X509Certificate2 serverCert = null, string dnsName = null)
        {
            var binding = new BasicHttpBinding();

            // HTTPS
            // ------
            // This binding has SecurityMode.Transport
            // The server should use Certificate Authentication when it issues the SSL Record Layer ServerHello packet
            // If the client doesn't request a Client Certificate, it sends EMPTY/NO certificate. 
            // If there's any Client Certificate, it is sent via the SSL Record Layer. SSL/TLS says nothing about application level username/password validation - thus, this is not secure. 
            // In WCF SSL, the client either acknowledges the authentication of the server or closes the socket. 
            // If it closes, the server has no knowledge of this until the next attempt to write - results in Access Denied
            // In WCF SSL, the client request for client certificate is performed at the http.sys level. HttpsCertificateMapping

            // HTTP
            // ------
            // This binding has SecurityMode.No

            // TCP large message mods
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.SendTimeout = s_defaultHttpSendTimeout;
            binding.ReceiveTimeout = s_defaultHttpReceiveTimeout;

            var serviceUri = new Uri(url);

            DnsEndpointIdentity identity = null;

            // Any dnsName given replaces the typical url in order to work aorund the use of "localhost".
            // The certificate defines dnsName to "localhost" as an alternate name but the 'Subject Name' is the the full qualified host name of 'someHost'
            if (dnsName != null)
            {
                identity = new DnsEndpointIdentity(dnsName);
            }
            else
            {
                identity = new DnsEndpointIdentity(serviceUri.DnsSafeHost);
            }

            var endpointAddress = new EndpointAddress(serviceUri, identity);

            // "https" selects transport with message credential; other urls use message security
            // with a client certificate.
            if (url.StartsWith("https"))
            {
                // Use BasicHttpSecurityMode.TransportWithMessageCredential for HTTPS

                // Since setting this by itself did not send a certificate in the HTTPS connection I set TCP keepAlive to false 
                //   so the client sends the transport certificate with the intial request. 
                // See https://social.msdn.microsoft.com/Forums/en-US/adef83cd-65a3-42d9-a94a-cebbd4ed3d72/certificate-authentication-in-wcf-custom-binding-is-not-working-with-keepalive-enabled
                binding.Security.Mode =  BasicHttpSecurityMode.TransportWithMessageCredential;
            }
            else
            {
                // Use BasicHttpSecurityMode.Message for HTTP
                binding.Security.Mode = BasicHttpSecurityMode.Message;
            }

            // For SSL/TLS - Client sends Certificate to Server in 'plaintext'. SSL/TLS Record Layer SSL ServerHello asks client for a cert (BasicHttpMessageCredentialType Indicates the client certificate type required for an end user to be able to verify an identity for Transport mode: Username or Certificate)
            // client.Credentials.ClientCertificate.Certificate is used during step 2 & 3 of 7 Steps
            binding.Security.Message.ClientCredentialType = BasicHttpMessageCredentialType.Certificate;

            // Wrapped in a CustomBinding only so keep-alive can be switched off on the HTTP
            // transport element.
            var connectionBinding = new CustomBinding(binding);
            connectionBinding.Elements.Find<HttpTransportBindingElement>().KeepAliveEnabled = false;

            var httpsClient = new ChannelFactory<IWcfRpcChannel>(connectionBinding, endpointAddress);
            httpsClient.Credentials.ClientCertificate.Certificate = clientCert;

            // Without serverCert, validation stays at the WCF default for the service certificate.
            if (serverCert != null)
            {
                httpsClient.Credentials.ServiceCertificate.DefaultCertificate = serverCert; // Required for both secure HTTPS and HTTP (can be without SSL/TLS and port 443)
                httpsClient.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                httpsClient.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new SimpleMatchValidator(serverCert);
            }

            return httpsClient;
        }

        /// <summary>
        /// Accepts a certificate only when its thumbprint equals the expected one; chain and expiry
        /// are not checked here.
        /// </summary>
        private class SimpleMatchValidator : X509CertificateValidator
        {
            private X509Certificate2 m_expectedCert;

            public SimpleMatchValidator(X509Certificate2 cert)
            {
                m_expectedCert = cert;
            }

            public override void Validate(X509Certificate2 certificate)
            {
                if (certificate.Thumbprint == m_expectedCert.Thumbprint)
                {
                    return;
                }
                else
                {
                    // The thrown message includes both thumbprints and the presented subject to
                    // help diagnose mismatches.
                    throw new SecurityTokenValidationException($"Thumbprint given: {certificate.Thumbprint} does not match expected: {m_expectedCert.Thumbprint} from cert with cn: {certificate.Subject}");
                }
            }
        }

        private class SimpleIgnoreValidator : X509CertificateValidator
        {
            public override void Validate(X509Certificate2 certificate)
            {
                // Do nothing
                return;
            }
        }

        /// <summary>
        /// Per-factory pool: the cache owns the channels by id, and the stack lists the ids that
        /// are free to rent.
        /// </summary>
        private class PoolHall
        {
            /// <summary>
            /// Cache arguments are passed as 20 seconds, no practical size limit and true, as the
            /// KeyedObjectCache constructor defines them.
            /// </summary>
            public KeyedObjectCache<string, WcfKeyedObjectCacheEntry<IWcfRpcChannel>> WcfClients = new KeyedObjectCache<string, WcfKeyedObjectCacheEntry<IWcfRpcChannel>>(TimeSpan.FromSeconds(20), int.MaxValue, true);
            public ConcurrentStack<string> AvailableClients = new ConcurrentStack<string>();
        }
    }
}
