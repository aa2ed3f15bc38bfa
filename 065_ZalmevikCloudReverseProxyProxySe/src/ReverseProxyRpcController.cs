/*
 * Runs the server side of a TCP tunnel driven by RPC calls. Create opens a TCP connection to a
 * requested host and port, optionally terminating TLS here after checking the destination
 * certificate, and stores it in a static cache under the caller's connection id. Read, Write,
 * Flush and Close look that id up in the same cache and act on the stored connection; an entry
 * idle past its lifetime is dropped. Payloads can be gzip-compressed in either direction, and
 * Write can create the connection first and read a reply after flushing. Each operation records
 * timings and counters in a DataEntity returned with its result, and runs through a retry policy
 * that treats every exception as transient.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Zalmevik.Dravonex.Core;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.ReverseProxy.Interfaces;
using Zalmevik.Dravonex.Core.Interfaces;
using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Dravonex.Data;
using Navel = Zalmevik.Dravonex.Core.Diagnostics.Navel;

namespace Zalmevik.Cloud.ReverseProxy.ProxyService
{
    /// <summary>
    /// RPC endpoint whose tunnel state lives entirely in static fields, so all instances and
    /// threads share one connection cache. A connection id must be created before it can be read,
    /// written or flushed, and it stays usable until it is closed or swept from the cache.
    /// </summary>
    public class ReverseProxyRpcController : CloudOnlyRpcController, IReverseProxyRpc
    {
        /// <summary>
        /// 10 * 1024 * 1024 bytes, applied to each new TcpClient's ReceiveBufferSize in Create.
        /// </summary>
        private const int DefaultReceiveBufferSize = 10485760;        // client buffer size: 10MB
        /// <summary>
        /// Applied to every new TcpClient's SendTimeout in Create.
        /// </summary>
        private const int TCP_CLIENT_SEND_TIMEOUT_IN_MS = 120000;     //set the send buffer timeout to 2 mins
        /// <summary>
        /// Applied to each new TcpClient's ReceiveTimeout, and also used as a read's timeout when a
        /// read request passes TimeoutMs of 0.
        /// </summary>
        private const int TCP_CLIENT_RECEIVE_TIMEOUT_IN_MS = 120000;  //set the read buffer timeout to 2 mins

        /// <summary>
        /// Interval passed to the connection cache as its sweep period.
        /// </summary>
        private static readonly TimeSpan SweepTimeSpan = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Lifetime given to each cached connection entry; GetConnection refreshes the entry's
        /// timestamp on every lookup, so only idle connections age toward it.
        /// </summary>
        private static readonly TimeSpan CacheEntryTtl = TimeSpan.FromMinutes(5);

        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("ReverseProxyRpcController");
        /// <summary>
        /// Process-wide map from the caller's connection id to its open TransportConnection. Create
        /// adds to it, CloseAndRemoveTransportConnection removes from it, and every other operation
        /// reads it, so a connection created by one call can be used by any later call on any
        /// thread.
        /// </summary>
        private static readonly KeyedObjectCache<string, GenericKeyedObjectCacheEntry<TransportConnection>> s_cachedConnections
            = new KeyedObjectCache<string, GenericKeyedObjectCacheEntry<TransportConnection>>(SweepTimeSpan) { UpdateCacheItemTimestampOnRead = true };

        #region RetryPolicy

        private const int RETRY_COUNT = 0;        // Even one retry is failing in some cases. Keeping it 0 for now.
        /// <summary>
        /// Shared policy for Close, Read, Write and Flush. The Lazy wrapper with
        /// ExecutionAndPublication builds it once, on first use, even under concurrent calls, so
        /// the handler is attached only once.
        /// </summary>
        private static readonly System.Lazy<RetryPolicy<TransportConnectionTransientErrorDetectionStrategy>> s_retryPolicy =
            new System.Lazy<RetryPolicy<TransportConnectionTransientErrorDetectionStrategy>>(() =>
            {
                RetryPolicy<TransportConnectionTransientErrorDetectionStrategy> policy = new RetryPolicy<TransportConnectionTransientErrorDetectionStrategy>(RETRY_COUNT);
                // Every retry is counted in metrics and logged through OnRetryOccured.
                policy.RetryOccurred += OnRetryOccured;
                return policy;
            },
            LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Create gets its own policy so that connection setup can be attempted again without
        /// retrying the data operations.
        /// </summary>
        private const int CREATE_RETRY_COUNT = 3;
        /// <summary>
        /// Each retry re-runs the whole Create attempt: any cached connection with the same id is
        /// closed again, a new TcpClient is opened and, for SSL, a new handshake is done.
        /// </summary>
        private static readonly Lazy<RetryPolicy<TransportConnectionTransientErrorDetectionStrategy>> s_createRetryPolicy = new Lazy<RetryPolicy<TransportConnectionTransientErrorDetectionStrategy>>(
            () =>
            {
                RetryPolicy<TransportConnectionTransientErrorDetectionStrategy> policy = new RetryPolicy<TransportConnectionTransientErrorDetectionStrategy>(CREATE_RETRY_COUNT);
                policy.RetryOccurred += OnRetryOccured;
                return policy;
            },
            LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Retry handler for both policies: bumps a per-attempt-number counter under "TcpGateway"
        /// ("Retry/1", "Retry/2", ...) and logs one warning line with the retry number, delay and
        /// exception type.
        /// </summary>
        private static void OnRetryOccured(int retryCount, Exception lastException, TimeSpan delay)
        {
            Navel.LintBall.Build("TcpGateway")
                        .Get("Retry/" + retryCount, Lint.Style.TotalDelta)
                        .Deposit();

            // Keeps only the first line of the exception message so the warning stays on one line.
            // For "Timed out\r\nDetails" the text before the newline is logged; if there is no
            // newline, or it is the first character, the whole message is kept.
            int firstNewLine = lastException.Message.IndexOf('\n');
            string lastExceptionFirstLine = firstNewLine > 0 ? lastException.Message.Substring(0, firstNewLine) : lastException.Message;
            s_logger.Warn("Retry " + retryCount + " (delay " + delay + ") occuring for request due to " + lastException.GetType() + ": " + lastExceptionFirstLine);
        }

        /// <summary>
        /// RetryPolicy strategy
        /// </summary>
        private sealed class TransportConnectionTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
        {
            /// <summary>
            /// Returning true for every exception means any failure inside an ExecuteAction lambda,
            /// including InvalidOperationException from an unsupported compression type, is handed
            /// to the policy as retryable.
            /// </summary>
            public bool IsTransient(Exception ex)
            {
                return true; // retry on *all* exceptions
            }
        }


        #endregion

        /// <summary>
        /// Registers a counter whose callback copies the current number of cached connections into
        /// the item each time it runs, so the cache size is reported without any code updating it
        /// on add or remove.
        /// </summary>
        static ReverseProxyRpcController()
        {
            Navel.LintBall.Build("Gateway")
                .Get("TransportConnectionCache/Size", Lint.Style.TotalDelta, (LintCounterItem item) =>
                {
                    item.C = s_cachedConnections.Count;
                });
        }

        /// <summary>
        /// Creates a local TCP client connection
        /// </summary>
        /// <param name="create">Meta-data about the connection</param>
        /// <returns>Result information about the connection</returns>
        [SilentRpc]
        public TunnelCreateResult Create(TunnelCreateOperation create)
        {
            // Created outside the retry lambda, so every Create attempt writes into this same
            // entity and the final result carries the counters of all attempts.
            DataEntity proxyStats = new DataEntity()
                .Set(ProxyStatsFields.OperationType, "Create");
            // Started before the retries begin, so the recorded create time covers every attempt
            // and the waits between them.
            Stopwatch createStopwatch = new Stopwatch();
            createStopwatch.Start();

            // The metric key includes the destination host and port, giving per-destination
            // statistics for tunnel creation.
            return Navel.LintBall.Build("TcpGateway")
                    .Get($"{create.DestHost}/{create.DestPort}/Tunnel/Create", Lint.Style.All)
                    .Drop(() =>
                    {
                        // Any exception thrown from this lambda goes back to the create policy;
                        // the socket errors caught around the TcpClient constructor are returned
                        // as data instead and are therefore not retried.
                        return s_createRetryPolicy.Value.ExecuteAction(() =>
                        {
                            TunnelCreateResult createResult = new TunnelCreateResult();
                            createResult.ProxyStats = proxyStats;
                            Exception createFailure = null;
                            TransportConnection connection = null;
                            TcpClient tcpClient = null;
                            Stream outerStream = null;
                            NetworkStream innerStream = null;
                            bool faulted = false;

                            // The requested compression is a flag set; gzip is chosen only when
                            // the Gzip flag is present, and otherwise the tunnel answers with None
                            // whatever else was requested.
                            if (create.Compression.HasFlag(DataCompression.Gzip))
                            {
                                createResult.Compression = DataCompression.Gzip;
                            }
                            else
                            {
                                createResult.Compression = DataCompression.None;
                            }
                            // Exactly one of the two compression counters is 1, recording which
                            // mode this tunnel settled on.
                            proxyStats.Set(ProxyStatsFields.Compression_None, createResult.Compression == DataCompression.None ? 1 : 0);
                            proxyStats.Set(ProxyStatsFields.Compression_Gzip, createResult.Compression == DataCompression.Gzip ? 1 : 0);

                            try
                            {
                                // Set the TransportConnectionId from the client
                                string connectionId = create.ConnectionId;

                                // clean connection cache from stale connections
                                connection = GetConnection(connectionId);
                                // A reused connection id replaces its old tunnel: the earlier
                                // connection, if cached, is closed and removed before the new one
                                // is opened. A null connection is accepted and only logged.
                                CloseAndRemoveTransportConnection(connection);

                                try
                                {
                                    // This TcpClient constructor resolves the host and connects at
                                    // once, so connection refusals and DNS failures surface here.
                                    tcpClient = new TcpClient(create.DestHost, create.DestPort);
                                }
                                catch (SocketException sockex)
                                {
                                    // Socket failures are reported to the caller in the result
                                    // rather than thrown, so they skip both the retry policy and
                                    // the failure cleanup in the finally block; no client exists
                                    // yet to close.
                                    createResult.Exception = new TunnelSocketExceptionData(sockex);
                                    proxyStats.Set(ProxyStatsFields.TunnelCreateException, sockex.ToString());
                                    createStopwatch.Stop();
                                    proxyStats.Set(ProxyStatsFields.TunnelCreateTime, (int)createStopwatch.ElapsedMilliseconds);
                                    return createResult;
                                }
                                catch(Exception ex)
                                {
                                    // Any other constructor failure, for example an invalid port,
                                    // is also returned as data with the elapsed create time.
                                    createResult.Exception = new TunnelExceptionData(ex);
                                    proxyStats.Set(ProxyStatsFields.TunnelCreateException, ex.ToString());
                                    createStopwatch.Stop();
                                    proxyStats.Set(ProxyStatsFields.TunnelCreateTime, (int)createStopwatch.ElapsedMilliseconds);
                                    return createResult;
                                }
                                // Timeouts and buffer size are set before any stream is taken from
                                // the client, so both the plain and the SSL paths use them.
                                tcpClient.SendTimeout = TCP_CLIENT_SEND_TIMEOUT_IN_MS;
                                tcpClient.ReceiveTimeout = TCP_CLIENT_RECEIVE_TIMEOUT_IN_MS;
                                tcpClient.ReceiveBufferSize = DefaultReceiveBufferSize;

                                // The proxy terminates TLS itself: it does the handshake with the
                                // destination and hands the decrypted SslStream to the tunnel,
                                // while the caller's traffic arrives as plain bytes.
                                if (create.SslStreamOnProxy)            // Connecting to an SSL server
                                {
                                    proxyStats.Set(ProxyStatsFields.TunnelConnectionSsl, 1);

                                    // Establish an SSL stream - we are going to terminate it locally and create
                                    // a non-SSL stream to the destination
                                    Navel.LintBall.Build("TcpGateway")
                                        .Get("Tunnel/SSLAuth", Lint.Style.All)
                                        .Drop(() =>
                                            {
                                                // Read on every SSL create, so changing the setting
                                                // affects the next tunnel without a restart.
                                                bool detailedOutput = Settings.GetBool("Gateway.DetailedValidationOutput", false);

                                                // Record whether the user agreed to a cert with issues (or if there were no issues)
                                                SslMetaError sslMetaErrors = SslMetaError.None;
                                                X509Certificate2 sslCertificate = null;
                                                SslEndpointInfo hostEndpointInfo = null;

                                                // The SslStream below is built with
                                                // leaveInnerStreamOpen set to true, so closing it
                                                // does not close this network stream; that is why
                                                // the faulted path closes the TcpClient as well, and
                                                // why both streams are handed to the
                                                // TransportConnection.
                                                NetworkStream tcpNetworkStream = tcpClient.GetStream();

                                                // The callback runs during AuthenticateAsClient.
                                                // Returning false aborts the handshake with an
                                                // AuthenticationException; returning true lets it
                                                // finish. Here it fails only on a missing
                                                // certificate or an internal error, and records the
                                                // validation outcome in captured locals so the
                                                // decision is made after the handshake.
                                                var sslStream = new SslStream(
                                                    tcpNetworkStream, true, new RemoteCertificateValidationCallback(
                                                        (sender, cert, chain, policyErrors) =>
                                                        {
                                                            try
                                                            {
                                                                // Without a certificate nothing can be validated or
                                                                // reported, so the handshake is rejected.
                                                                if (cert == null)
                                                                {
                                                                    s_logger.WarnFormat("Host cert not provided to validation callback, failing");
                                                                    return false;
                                                                }

                                                                s_logger.DebugFormat("Authenticating SSL with server. connectionId: {0}", connectionId);
                                                                s_logger.DebugFormat("Schannel Policy Errors: {0}, Host cert subject: {1} and Issuer: {2}",
                                                                    policyErrors.ToString(), cert.Subject, cert.Issuer);

                                                                // Kept for the thumbprint comparison, the expiry
                                                                // check and the raw bytes returned to the caller in
                                                                // SslValidationResult.
                                                                sslCertificate = new X509Certificate2(cert);

                                                                // Extra certificate and chain detail is logged only
                                                                // when the DetailedValidationOutput setting is on.
                                                                if (detailedOutput)
                                                                {
                                                                    s_logger.DebugFormat("Host X509Certificate2 presented: {0}", sslCertificate.ToString(true));

                                                                    if (chain != null)
                                                                    {
                                                                        s_logger.DebugFormat("Chain RevocationFlag: {0} RevocationMode: {1} VerificationFlags: {2} VerificationTime: {3}",
                                                                            chain.ChainPolicy.RevocationFlag, chain.ChainPolicy.RevocationMode, chain.ChainPolicy.VerificationFlags, chain.ChainPolicy.VerificationTime);

                                                                        s_logger.DebugFormat("Chain elements: {0}", chain.ChainElements.Count);
                                                                        for (int i = 0; i < chain.ChainElements.Count; i++)
                                                                        {
                                                                            X509ChainElement element = chain.ChainElements[i];

                                                                            s_logger.DebugFormat("  [{0}] Certificate: {1}", i, element.Certificate.ToString(true));
                                                                            s_logger.DebugFormat("  [{0}] Information: {1}", i, element.Information ?? "<none>");

                                                                            for (int j = 0; j < element.ChainElementStatus.Length; j++)
                                                                            {
                                                                                s_logger.DebugFormat("  [{0}] Element[{1}] Status: {2}", i, j, element.ChainElementStatus[j].Status);
                                                                                s_logger.DebugFormat("  [{0}] Element[{1}] Information: {2}", i, j, element.ChainElementStatus[j].StatusInformation);
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // if the cert sent by agent is same as the one sent by user, then no need to validate the cert as the user has already accepted it
                                                                if (create.TunnelOptions.HasFlag(TunnelOptions.SkipValidation))
                                                                {
                                                                    // When the caller asks to skip validation, the
                                                                    // certificate is accepted as presented and returned
                                                                    // in the result so the caller can see which
                                                                    // certificate the tunnel uses; the endpoint
                                                                    // validation below is never run and hostEndpointInfo
                                                                    // stays null.
                                                                    proxyStats.Set(ProxyStatsFields.TunnelCreateValidationSkipped, 1);

                                                                    s_logger.DebugFormat("Skipping SSL validation. connectionId: {0}", connectionId);
                                                                    createResult.SslValidationResult = new SslValidationResult
                                                                    {
                                                                        ValidationResult = ValidationResult.Success_SkippedValidation,
                                                                        SslCertificateInUse = new X509Certificate2(cert).RawData
                                                                    };

                                                                    return true;
                                                                }

                                                                // Produces the validation verdict for this
                                                                // destination host from the certificate, chain and
                                                                // schannel policy errors; the result's
                                                                // ValidationResult is what decides later whether the
                                                                // tunnel is kept.
                                                                hostEndpointInfo = ProxySslValidationHelper.CreateAndValidateSslEndpointInfo(
                                                                    cert, chain, policyErrors, create.DestHost, Settings.ProxyId, Settings.ProxyGuid.ToString());

                                                                // The counter name is the field prefix followed by
                                                                // the enum name of the verdict, so each outcome such
                                                                // as Failed or Success gets its own counter,
                                                                // incremented from 0.
                                                                string validationResultField = $"{ProxyStatsFields.TunnelCreateValidationResult}{hostEndpointInfo.ValidationResult.ToString()}";
                                                                proxyStats.Set(validationResultField, proxyStats.Get(validationResultField, 0) + 1);

                                                                // A failed verdict does not reject the handshake
                                                                // here; it only collects detail in sslMetaErrors and
                                                                // may be upgraded when the caller has accepted this
                                                                // exact certificate.
                                                                if (hostEndpointInfo.ValidationResult == ValidationResult.Failed)
                                                                {
                                                                    // The certificate's expiry string is parsed and
                                                                    // compared with the current UTC time; an expired
                                                                    // certificate adds the Expired meta error.
                                                                    if (DateTime.Parse(sslCertificate.GetExpirationDateString(), null, DateTimeStyles.AssumeUniversal) < DateTime.UtcNow)
                                                                    {
                                                                        sslMetaErrors = SslMetaError.Expired;
                                                                        proxyStats.Set(ProxyStatsFields.TunnelCreateValidationFailure_Expired, 1);
                                                                    }

                                                                    // check if agent cert is already approved and we need to add exception for it
                                                                    if (policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors) ||
                                                                        policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
                                                                    {
                                                                        // Records which schannel errors caused the failure
                                                                        // before deciding whether the caller's accepted
                                                                        // exception applies.
                                                                        proxyStats.Set(ProxyStatsFields.TunnelCreateValidationFailure_Chain, policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateChainErrors) ? 1 : 0);
                                                                        proxyStats.Set(ProxyStatsFields.TunnelCreateValidationFailure_Expired, policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) ? 1 : 0);

                                                                        // The caller has accepted a certificate with errors;
                                                                        // the exception applies only when its thumbprint
                                                                        // equals the thumbprint of the certificate the
                                                                        // destination presented now.
                                                                        if (create.SslValidationArgs.TunnelCertSslException)
                                                                        {
                                                                            // validate if the cert which the user accepted was different than the one from the agent
                                                                            if (string.Compare(create.SslValidationArgs.TunnelCertThumbprint, sslCertificate.Thumbprint) == 0)
                                                                            {
                                                                                // Matching thumbprints turn the Failed verdict into
                                                                                // a success, so the tunnel is kept below.
                                                                                hostEndpointInfo.ValidationResult = ValidationResult.Success_TunnelCertException;
                                                                                proxyStats.Set(ProxyStatsFields.TunnelCreateValidationResultChoice, 1);
                                                                            }
                                                                            else
                                                                            {
                                                                                proxyStats.Set(ProxyStatsFields.TunnelCreateValidationFailure_ThumbprintMismatch, 1);
                                                                                // A different certificate than the one accepted is
                                                                                // reported as both a thumbprint and a name mismatch,
                                                                                // and the verdict stays Failed.
                                                                                sslMetaErrors = sslMetaErrors | SslMetaError.ThumbprintMismatch | SslMetaError.NameMismatch;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            policyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch);
                                                                            // With no accepted exception, a chain or name error
                                                                            // is reported to the caller as NameMismatch, and the
                                                                            // verdict stays Failed.
                                                                            sslMetaErrors = sslMetaErrors | SslMetaError.NameMismatch;
                                                                        }
                                                                    }
                                                                }

                                                                s_logger.DebugFormat("Returning true from remote validation callback");
                                                                // Reaching here accepts the handshake whatever the
                                                                // verdict; the tunnel is torn down afterwards if the
                                                                // verdict is still Failed.
                                                                return true;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Any error during validation rejects the handshake,
                                                                // which makes AuthenticateAsClient throw; the outer
                                                                // catch rethrows it and the create policy tries
                                                                // again.
                                                                s_logger.ErrorFormat("Unable to validate host certificate, connectionId => {0} exception => {1}", connectionId, ex);
                                                                return false;
                                                            }
                                                        }),
                                                        null
                                                    );

                                                Stopwatch tlsStopwatch = new Stopwatch();
                                                tlsStopwatch.Start();

                                                // Used when the protocol setting is absent or cannot
                                                // be parsed.
                                                SslProtocols defaultProtocols = SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Default;
                                                string tlsProtocolSetting = Settings.GetString("Gateway.TlsClientProtocols", defaultProtocols.ToString());
                                                SslProtocols tlsProtocolsToTry;
                                                // The setting is parsed as SslProtocols flag names,
                                                // case-insensitive, so "Tls12" or "Tls11, Tls12"
                                                // select those protocols; an unknown name falls back
                                                // to the default set.
                                                if (!Enum.TryParse(tlsProtocolSetting, ignoreCase: true, result: out tlsProtocolsToTry))
                                                {
                                                    tlsProtocolsToTry = defaultProtocols;
                                                    s_logger.DebugFormat("Gateway.TlsClientProtocols is invalid, falling back on: {0}", defaultProtocols);
                                                }

                                                s_logger.DebugFormat("Authenticating as client with protocols: {0}", tlsProtocolSetting);

                                                // Authenticates as a client to DestHost with no
                                                // client certificates and no revocation check; all
                                                // certificate decisions come from the callback
                                                // above.
                                                sslStream.AuthenticateAsClient(create.DestHost, new X509CertificateCollection(), tlsProtocolsToTry, checkCertificateRevocation: false);
                                                tlsStopwatch.Stop();
                                                s_logger.DebugFormat("ConnectionId {0} authenticated in {1} ms, ", connectionId, tlsStopwatch.ElapsedMilliseconds);
                                                if (detailedOutput)
                                                {
                                                    s_logger.DebugFormat("ConnectionId {0} details:", connectionId);
                                                    s_logger.DebugFormat("  Cipher: {0} strength {1}", sslStream.CipherAlgorithm, sslStream.CipherStrength);
                                                    s_logger.DebugFormat("  Hash: {0} strength {1}", sslStream.HashAlgorithm, sslStream.HashStrength);
                                                    s_logger.DebugFormat("  Key exchange: {0} strength {1}", sslStream.KeyExchangeAlgorithm, sslStream.KeyExchangeStrength);
                                                    s_logger.DebugFormat("  Protocol: {0}", sslStream.SslProtocol);
                                                }

                                                // Records the handshake time separately from the
                                                // overall create time.
                                                proxyStats.Set(ProxyStatsFields.TunnelCreateTimeSsl, (int)tlsStopwatch.ElapsedMilliseconds);
                                                // The caller gets the full verdict only when
                                                // validation was not skipped; this block relies on
                                                // the callback having set hostEndpointInfo on that
                                                // path.
                                                if (create.TunnelOptions.HasFlag(TunnelOptions.SkipValidation) == false)
                                                {
                                                    createResult.SslValidationResult = new SslValidationResult
                                                    {
                                                        SslMetaErrors = sslMetaErrors,
                                                        SslCertificateInUse = sslCertificate != null ? sslCertificate.RawData : null,
                                                        ValidationResult = hostEndpointInfo.ValidationResult,
                                                    };

                                                    // A verdict still Failed after the thumbprint check
                                                    // marks the create as faulted, so no connection is
                                                    // cached.
                                                    if (hostEndpointInfo.ValidationResult == ValidationResult.Failed)
                                                    {
                                                        faulted = true;
                                                    }
                                                }

                                                // Only a validated SSL stream is kept; the raw
                                                // network stream is kept alongside it as the
                                                // connection's inner stream.
                                                if (!faulted)
                                                {
                                                    outerStream = sslStream;
                                                    innerStream = tcpNetworkStream;
                                                }
                                                else
                                                {
                                                    // On failure both the SslStream and the TcpClient
                                                    // are closed here, because the SslStream leaves the
                                                    // network stream open; the create returns normally
                                                    // with the Failed verdict and no connection id.
                                                    sslStream.Close();
                                                    tcpClient.Close();
                                                }
                                            }
                                        );
                                }
                                else // No SSL
                                {
                                    // The constructor above already connected, so this reconnect
                                    // runs only if the client reports it is no longer connected.
                                    if (!tcpClient.Connected)
                                    {
                                        tcpClient.Connect(create.DestHost, create.DestPort);
                                    }
                                    // Without SSL the outer stream is the plain network stream and
                                    // the inner stream stays null.
                                    outerStream = tcpClient.GetStream();
                                }

                                // Skipped for a failed SSL validation, so the caller gets no
                                // ConnectionId and later calls with that id find nothing.
                                if (!faulted)
                                {
                                    // add new connection to connection factory
                                    s_logger.VerboseDebugFormat("Adding Connnection, Connections in pool: {0}", s_cachedConnections.Count);

                                    // The new TransportConnection takes over the client and both
                                    // streams; closing it through
                                    // CloseAndRemoveTransportConnection is how they are released
                                    // from now on.
                                    connection = new TransportConnection(connectionId, create.DestHost, create.DestPort, tcpClient, outerStream, innerStream);
                                    // Stored under the caller's id with the five-minute entry
                                    // lifetime; the old entry under that id was removed at the
                                    // start of this attempt.
                                    s_cachedConnections.Add(connectionId, new GenericKeyedObjectCacheEntry<TransportConnection>(connection, CacheEntryTtl), true);

                                    s_logger.VerboseDebugFormat("Connection added, Connections in pool: {0}", s_cachedConnections.Count);

                                    // Set up the TunnelCreateResult connection ID, which tells the client what ID
                                    // is being used for this connection
                                    createResult.ConnectionId = connectionId;
                                }
                            }
                            catch (AuthenticationException authEx)
                            {
                                // Handshake failures log every nested InnerException, since the
                                // outer message alone usually does not show the TLS cause.
                                s_logger.WarnFormat("AuthenticationException during create on {0}: {1}", createResult.ConnectionId, authEx);
                                createFailure = authEx;

                                Exception loopEx = authEx.InnerException;

                                while (loopEx != null)
                                {
                                    s_logger.WarnFormat("   Inner exception: {0}", loopEx);
                                    loopEx = loopEx.InnerException;
                                }

                                // Rethrown after the finally block runs its cleanup, so the create
                                // policy can start a fresh attempt; after the last attempt the
                                // exception leaves Create.
                                throw;
                            }
                            catch (TimeoutException timeoutEx)
                            {
                                // Timeouts are logged separately but handled like any other
                                // failure: cleaned up, rethrown and retried.
                                s_logger.WarnFormat("TimeoutException during create on {0}: {1}", createResult.ConnectionId, timeoutEx);
                                createFailure = timeoutEx;
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // Catches everything else, including failures while caching the
                                // connection, so that createFailure is set for the cleanup below.
                                s_logger.WarnFormat("Error during create on {0}: {1}", createResult.ConnectionId, ex);
                                createFailure = ex;
                                throw;
                            }
                            finally
                            {
                                // close connections on failure
                                if (createFailure != null)
                                {
                                    // Cleanup runs only when an exception was caught; the outer
                                    // stream, the client and any connection still cached under
                                    // this id are closed so a failed attempt leaves no socket open
                                    // before the next retry.
                                    if (outerStream != null)
                                    {
                                        outerStream.Close();
                                    }
                                    if (tcpClient != null)
                                    {
                                        tcpClient.Close();
                                    }
                                    CloseAndRemoveTransportConnection(connection);
                                }
                            }
                            // Reached only on success or a handled SSL failure; the recorded time
                            // covers all attempts since the stopwatch started.
                            createStopwatch.Stop();
                            proxyStats.Set(ProxyStatsFields.TunnelCreateTime, (int)createStopwatch.ElapsedMilliseconds);
                            return createResult;
                        });
                    });
        }

        /// <summary>
        /// Closes a pre-existing TCP client.
        /// </summary>
        /// <param name="close">Meta-data about the connection to be closed.</param>
        /// <returns></returns>
        [SilentRpc]
        public TunnelCloseResult Close(TunnelCloseOperation close)
        {
            // An unknown id, whether never created, already closed or swept from the cache, is not
            // an error: the result echoes the id and carries no stats.
            TransportConnection connection = GetConnection(close.ConnectionId);
            if (connection == null)
            {
                s_logger.DebugFormat("Close operation requested on non-existant or already closed connect {0}", close.ConnectionId);
                return new TunnelCloseResult()
                {
                    ConnectionId = close.ConnectionId
                };
            }

            return Close(connection);
        }

        /// <summary>
        /// Also used by Read and Write when they detect that the destination has gone, so every
        /// close path removes the connection from the cache.
        /// </summary>
        private TunnelCloseResult Close(TransportConnection connection)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            return Navel.LintBall.Build("TcpGateway")
                    .Get($"{connection.DestHost}/{connection.DestPort}/Tunnel/Close", Lint.Style.All)
                    .Drop(() =>
                    {
                        return s_retryPolicy.Value.ExecuteAction(() =>
                        {
                            TunnelCloseResult result = new TunnelCloseResult
                            {
                                ConnectionId = connection.ConnectionId,
                                ProxyStats = new DataEntity()
                                    .Set(ProxyStatsFields.OperationType, "Close")
                            };

                            // Now actually close the connection
                            CloseAndRemoveTransportConnection(connection);

                            // The close time is measured from when this method started, including
                            // the metric wrapper and policy setup.
                            result.ProxyStats.Set(ProxyStatsFields.TunnelCloseTime, (int)sw.ElapsedMilliseconds);
                            return result;
                        });
                    });
        }

        /// <summary>
        /// Read from the TCP client.
        /// </summary>
        /// <param name="read">Meta-data about the connection being read.</param>
        /// <returns>The number of bytes read and whether the client has been closed.</returns>
        [SilentRpc]
        public TunnelReadResult Read(TunnelReadOperation read)
        {
            // Reading a closed or unknown id returns Closed with no bytes, so callers can stop
            // polling without special error handling.
            TransportConnection connection = GetConnection(read.ConnectionId);
            if (connection == null)
            {
                // This is possible if we attempt to read from a connection that was previously closed,
                // so it's typically not exceptional, and we don't need to log anything in this case.
                return new TunnelReadResult()
                {
                    ConnectionId = read.ConnectionId,
                    Closed = true
                };
            }

            return Read(read, connection);
        }

        /// <summary>
        /// Shared by the public Read and by Write when a write asks for a read after flushing; it
        /// builds its own stats entity, which ends up in the read result.
        /// </summary>
        private TunnelReadResult Read(TunnelReadOperation read, TransportConnection connection)
        {
            DataEntity proxyStats = new DataEntity()
                    .Set(ProxyStatsFields.OperationType, "Read");
            Stopwatch readStopwatch = new Stopwatch();
            readStopwatch.Start();

            // A TimeoutMs of 0 means use the two-minute default; any other value, for example
            // 5000, becomes the connection's read timeout for this and later reads until changed
            // again.
            if (read.TimeoutMs == 0)
            {
                connection.ReadTimeoutMs = TCP_CLIENT_RECEIVE_TIMEOUT_IN_MS;
            }
            else
            {
                connection.ReadTimeoutMs = read.TimeoutMs;
            }

            return Navel.LintBall.Build("TcpGateway")
                .Get($"{connection.DestHost}/{connection.DestPort}/Tunnel/Read", Lint.Style.All)
                .Drop(() =>
                {
                    return s_retryPolicy.Value.ExecuteAction(() =>
                    {
                        try
                        {
                            TunnelReadResult readResult = new TunnelReadResult
                            {
                                ConnectionId = read.ConnectionId,
                                ProxyStats = proxyStats
                            };
                            TunnelReadResult result = readResult;

                            bool connectionClosed = false;
                            // The buffer size is the caller's requested Count, so one call returns
                            // at most Count bytes before compression.
                            byte[] buffer = new byte[read.Count];

                            if (connection.IsConnected)
                            {
                                bool socketException = false;
                                // Fills as much of the buffer as the read rules allow;
                                // socketException comes back true when the read loop ended on a
                                // zero-byte or failed socket read.
                                int bytesRead = Read(connection, buffer, read.MaxReads, proxyStats, out socketException);

                                // A first read after connecting that returns nothing, without a
                                // socket error, is attempted once more before it is trusted; this
                                // also applies when Count is 0, since the loop then ends without
                                // reading.
                                if (!socketException && bytesRead == 0 && connection.Reads == 0)    // We sometimes get back a zero-byte read on the *initial* read
                                {                                                                   // after connect for reasons unknown. Try again - we should then get
                                                                                                    // bytes or a true socket closure
                                    bytesRead = Read(connection, buffer, read.MaxReads, proxyStats, out socketException);
                                }

                                proxyStats.Set(ProxyStatsFields.TunnelReadException, socketException ? 1 : 0);

                                // A short read is trimmed so the caller receives only real data:
                                // with Count 4096 and 1000 bytes read, a new 1000-byte array is
                                // returned.
                                if (bytesRead < buffer.Length)  // if number of bytes read is less than the buffer length then only copy the valid bytes in the return array
                                {
                                    byte[] validBytes = new byte[bytesRead];
                                    Array.Copy(buffer, 0, validBytes, 0, bytesRead);
                                    buffer = validBytes;
                                }

                                // Compression follows this read request's flag, not the mode
                                // chosen at create, and the compressed bytes replace the raw ones
                                // in BytesRead.
                                if (read.Compression.HasFlag(DataCompression.Gzip))    // Gzip compression?
                                {
                                    result.BytesRead = Gzip.Compress(buffer, 0, bytesRead, CompressionLevel.Optimal);
                                    result.Compression = DataCompression.Gzip;
                                }
                                else
                                {
                                    result.BytesRead = buffer;
                                    result.Compression = DataCompression.None;
                                }

                                // We can close if the server (the destination) has closed the connection.
                                // However, for certain types of traffic, for example SQL, the server might not be
                                // terminating the connection (as it sits there waiting for the next connection). So
                                // we check CloseAfterRead, which will be true: if we were asked to read *all* the
                                // bytes, i.e. count = bytes read and the user has asked to close the connection
                                // after reading (SQL), and also if we experienced a hard socket closure on the read.

                                if (read.CloseAfterRead)
                                {
                                    // With CloseAfterRead, the tunnel closes only when the read
                                    // filled the whole request; with Count 4096, reading 4096
                                    // bytes closes it while 100 bytes leaves it open. A socket
                                    // closure is then ignored, so it only closes the tunnel when
                                    // CloseAfterRead is false.
                                    if (read.Count == bytesRead)
                                    {
                                        connectionClosed = true;
                                    }
                                }
                                else if (socketException)
                                {
                                    connectionClosed = true;
                                }
                            }
                            else
                            {
                                // A connection that reports it is not connected is closed and
                                // answered with an empty array.
                                s_logger.WarnFormat("Connection {0} TcpClient.Connected == false", read.ConnectionId);
                                result.BytesRead = new byte[0];
                                connectionClosed = true;
                            }

                            // Closing here removes the connection from the cache, so later calls
                            // with this id get Closed results straight away.
                            if (connectionClosed)
                            {
                                Close(connection);
                                result.Closed = true;
                                proxyStats.Set(ProxyStatsFields.TunnelCloseInternal, 1);
                            }

                            // Counts the length of the returned array, which is the compressed
                            // size when gzip was requested.
                            Navel.LintBall.Build("TcpGateway")
                                .Get($"{connection.DestHost}/{connection.DestPort}/Tunnel/BytesRead", Lint.Style.TotalDelta)
                                .Deposit(result.BytesRead.Length);

                            return result;
                        }
                        catch (Exception ex)
                        {
                            // Logged and rethrown to the retry policy, which passes the exception
                            // to the caller once it gives up.
                            s_logger.WarnFormat("Error during read on {0}: {1}", read.ConnectionId, ex);
                            throw;
                        }
                    });
                });
        }

        /// <summary>
        /// Routes the read loop's per-iteration tracing through the verbose debug level.
        /// </summary>
        void LogDebugFormat(string format, params object[] args)
        {
            s_logger.VerboseDebugFormat(format, args);
        }

        /// <summary>
        /// Reads data from the connection to the buffer. This code will execute until one of the
        /// following conditions is met:
        ///   * The buffer is completely full (i.e. our read request is fulfilled), or
        ///   * A zero-byte read has occurred (possibly indicating a socket closure)
        ///   * A maximum number of read attempts has been made. This limit prevents the reader from
        ///     stalling in scenarios where the TCP client is continually producing a few packets of
        ///     TCP payload - for example in the case of an SSH connection, where sometimes (after
        ///     keystrokes are processed) a few KB are sent to the client over a 10 second period.
        ///     This means we do not read the buffer full. Limiting the read attempts caps how long
        ///     a read can take and gives users a more responsive experience at the cost of more
        ///     round trips.
        /// Note that the read will respect the TCP Client ReceiveTimeout.
        /// </summary>
        /// <param name="transportConnection">Connection to read from</param>
        /// <param name="buffer">Buffer that will be filled</param>
        /// <param name="maxReads">Maximum number of read attempts</param>
        /// <param name="proxyStats">Proxy statistics to track read stats</param>
        /// <param name="socketException">Value indicating whether the socket was closed</param>
        /// <returns>Number of bytes read</returns>
        private int Read(TransportConnection transportConnection, byte[] buffer, int maxReads, DataEntity proxyStats, out bool socketException)
        {
            // Loop that keeps reading into the buffer at the next free offset until it is full, a
            // read returns zero, maxReads is reached, the connection drops or an error ends it.
            // Example with an 8192-byte buffer and maxReads 2: reads of 3000 and 2000 bytes stop
            // the loop with 5000 returned and socketException false.
            socketException = false;
            bool ioException = false;
            // Starts at -1 so the zero-byte exit check cannot fire before the first real read.
            int currentBytesRead = -1;
            int totalBytesRead = 0;
            int totalReads = 0;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                while (true)
                {
                    LogDebugFormat("Read {0} start. buffer.Length={1}, totalBytesRead={2}",
                        totalReads,
                        buffer.Length,
                        totalBytesRead);

                    // The exit checks run in this order at the top of each pass; a full buffer
                    // wins over everything, so a zero-length buffer returns at once without
                    // touching the socket.
                    if (totalBytesRead == buffer.Length)
                    {
                        LogDebugFormat("Read {0} end, reason: {1}",
                            totalReads,
                            "totalBytesRead == buffer.Length");
                        break;
                    }

                    // Check to see if the read attempt was successful
                    if (currentBytesRead == 0)
                    {
                        LogDebugFormat("Read {0} end, reason: {1}",
                            totalReads,
                            "currentBytesRead == 0");
                        break;
                    }

                    // If we have read our maximum allowed reads, let the client know we are done
                    // and it should issue another read request
                    if(maxReads > 0)
                    {
                        // A maxReads of 0 or below means no limit; otherwise the loop stops after
                        // exactly maxReads reads, even if the buffer is not full.
                        if (totalReads == maxReads)
                        {
                            LogDebugFormat("Read {0} end, reason: {1}",
                                totalReads,
                                "totalReads == maxReads");
                            break;
                        }
                    }

                    if (!transportConnection.IsConnected)
                    {
                        LogDebugFormat("Read {0} end, reason: {1}",
                            totalReads,
                            "!connection.IsConnected");
                        break;
                    }

                    // Each read asks only for the space still free, so the buffer is filled front
                    // to back without overwriting earlier data.
                    int remainingBytesToRead = buffer.Length - totalBytesRead;

                    try
                    {
                        currentBytesRead = transportConnection.Read(buffer, totalBytesRead, remainingBytesToRead);
                    }
                    catch (SocketException socketEx)
                    {
                        // A socket error ends the loop as if a zero-byte read had happened, so it
                        // is reported to the caller as a socket closure.
                        LogDebugFormat("Read {0} end, reason: {1}",
                            totalReads,
                            socketEx.Message);
                        currentBytesRead = 0;
                        break;
                    }

                    totalBytesRead += currentBytesRead;
                    // Byte and read counters are added to what is already in proxyStats, so a
                    // retried first read in the caller adds to the same totals.
                    proxyStats.Set(ProxyStatsFields.TunnelReadStreamBytesRead, proxyStats.Get<int>(ProxyStatsFields.TunnelReadStreamBytesRead, 0) + currentBytesRead);

                    ++totalReads;
                    proxyStats.Set(ProxyStatsFields.TunnelReadStreamReads, proxyStats.Get<int>(ProxyStatsFields.TunnelReadStreamReads, 0) + 1);
                    if (currentBytesRead > 0)
                    {
                        // Any read that returns data resets the connection's timeout count, so
                        // Timeouts counts only consecutive timed-out reads.
                        transportConnection.Timeouts = 0;
                    }
                }
            }
            catch (IOException ioEx)
            {
                // We will get an exception like "Unable to read data from the transport connection: A connection attempt
                // failed because the connected party did not properly respond after a period of time, or established
                // connection failed because connected host has failed to respond" if our
                // call was asynchronous and hit the configured timeout

                s_logger.DebugFormat("Read {0} end, reason: {1}",
                    totalReads,
                    $"IOException: {ioEx.Message}");
                // An IOException, such as a read timeout, ends the loop without marking a socket
                // closure, keeping the bytes already read and counting one more timeout on the
                // connection.
                ioException = true;
                transportConnection.Timeouts++;
            }
            finally
            {
                sw.Stop();
                proxyStats.Set(ProxyStatsFields.TunnelReadStreamTime, (int)sw.ElapsedMilliseconds);

                // Empty results are logged only at verbose level, since idle polls that read
                // nothing can be frequent.
                if (totalBytesRead == 0 && totalReads == 0)
                {
                    s_logger.VerboseDebugFormat("Read {0} bytes in {1} reads in {2} ms using transportConnection {3}", totalBytesRead, totalReads, sw.ElapsedMilliseconds, transportConnection);
                }
                else
                {
                    s_logger.DebugFormat("Read {0} bytes in {1} reads in {2} ms using transportConnection {3}", totalBytesRead, totalReads, sw.ElapsedMilliseconds, transportConnection);
                }
            }

            // A zero-byte read or socket error marks the socket as closed unless an IOException
            // ended the loop. Breaking because the connection dropped before any read leaves
            // currentBytesRead at -1, so no closure is reported.
            if (!ioException && currentBytesRead == 0) // Check if this is a zero-byte read, indicating a closed socket
            {
                socketException = true;
            }

            return totalBytesRead;
        }

        /// <summary>
        /// Writes to the TCP client
        /// </summary>
        /// <param name="write">Meta-data about the write operation and possibly an additional read operation.</param>
        /// <returns>A result including the number of bytes written and possibly the same result as doing a <see cref="Read(TunnelReadOperation)"/>.</returns>
        [SilentRpc]
        public TunnelWriteResult Write(TunnelWriteOperation write)
        {
            // Writes caller bytes to the destination, optionally creating the tunnel first and
            // optionally reading the reply after a flush, so one round trip can connect, send and
            // receive.
            TunnelCreateResult createResult = null;
            Stopwatch writeIncrementStopwatch = new Stopwatch();
            Stopwatch writeStopwatch = new Stopwatch();
            writeStopwatch.Start();
            DataEntity proxyStats = new DataEntity()
                .Set(ProxyStatsFields.OperationType, "Write");

            // If we don't have a connection yet, go create it (not typical w/ the browser web agent, ODBC, RDP,
            // SSH or SQL, but possible)
            if (write.Create != null)
            {
                // With an embedded create, the create time is recorded separately from the write
                // time.
                proxyStats.Set(ProxyStatsFields.TunnelOnDemandCreate, 1);
                writeIncrementStopwatch.Start();
                createResult = Create(write.Create);
                writeIncrementStopwatch.Stop();
                proxyStats.Set(ProxyStatsFields.TunnelWriteCreationTime, (int)writeIncrementStopwatch.ElapsedMilliseconds);
                // A create that returned an exception, such as a refused socket, ends the write at
                // once; the result carries the create result and a fresh, empty stats entity
                // rather than the write stats.
                if (createResult.Exception != null)
                {
                    proxyStats.Set(ProxyStatsFields.TunnelWriteTime, (int)writeStopwatch.ElapsedMilliseconds);
                    return new TunnelWriteResult() { ProxyStats = new DataEntity(), CreateResult = createResult };
                }

                // Now promote the TransportConnectionId over the TunnelOperation, which we expect
                // to be correct given our create operation precedes (we didn't have a connection
                // id to send)
                write.ConnectionId = createResult.ConnectionId;

                // If the host creds are invalid - terminate right away!
                if (createResult.SslValidationResult != null &&
                    createResult.SslValidationResult.ValidationResult != ValidationResult.Success_SkippedValidation &&
                    createResult.SslValidationResult.ValidationResult != ValidationResult.Success &&
                    createResult.SslValidationResult.ValidationResult != ValidationResult.Success_TunnelCertException)
                {
                    // A verdict other than the three success values means the SSL create was
                    // rejected and nothing was cached, so the write stops and returns the verdict
                    // without sending data. Non-SSL creates have no SslValidationResult and pass.
                    proxyStats.Set(ProxyStatsFields.TunnelWriteTime, (int)writeStopwatch.ElapsedMilliseconds);
                    return new TunnelWriteResult
                    {
                        ProxyStats = proxyStats,
                        CreateResult = createResult
                    };
                }
            }

            // Found either from the caller's id or from the id just produced by the embedded
            // create; a missing entry yields a Closed result.
            TransportConnection transportConnection = GetConnection(write.ConnectionId);
            if (transportConnection == null)
            {
                return new TunnelWriteResult()
                {
                    ConnectionId = write.ConnectionId,
                    CreateResult = createResult,
                    Closed = true,
                    ProxyStats = proxyStats
                };
            }

            return Navel.LintBall.Build("TcpGateway")
                    .Get($"{transportConnection.DestHost}/{transportConnection.DestPort}/Tunnel/Write", Lint.Style.All)
                    .Drop(() =>
                    {
                        // Set to 0 before the policy runs and raised at the start of each attempt,
                        // so a write that succeeds first time reports 1.
                        proxyStats.Set(ProxyStatsFields.TunnelWriteRetries, 0);
                        writeIncrementStopwatch.Start();
                        TunnelWriteResult tunnelWriteResult = s_retryPolicy.Value.ExecuteAction(() =>
                        {
                            proxyStats.Set(ProxyStatsFields.TunnelWriteRetries, proxyStats.Get<int>(ProxyStatsFields.TunnelWriteRetries) + 1);
                            try
                            {
                                TunnelWriteResult writeResult = new TunnelWriteResult
                                {
                                    ConnectionId = write.ConnectionId,
                                    CreateResult = createResult
                                };
                                TunnelWriteResult result = writeResult;

                                // Payload and compression counters are overwritten on each
                                // attempt, so they describe the last one.
                                proxyStats.Set(ProxyStatsFields.TunnelWriteAttempts_Compression_None, write.Compression == DataCompression.None ? 1 : 0);
                                proxyStats.Set(ProxyStatsFields.TunnelWriteAttempts_Compression_Gzip, write.Compression == DataCompression.Gzip ? 1 : 0);
                                proxyStats.Set(ProxyStatsFields.InPayloadSize, write.BytesToWrite.Length);
                                // A dropped connection is closed and removed instead of written
                                // to, and the caller is told the tunnel is closed.
                                if (!transportConnection.IsConnected)
                                {
                                    Close(transportConnection);
                                    proxyStats.Set(ProxyStatsFields.TunnelCloseInternal, 1);
                                    result.Closed = true;
                                    return result;
                                }

                                s_logger.DebugFormat("Writing to TransportConnection {0}: write.BytesToWrite.Length={1}, write.Flush={2}, write.TunnelCompression={3}",
                                    write.ConnectionId,
                                    write.BytesToWrite.Length,
                                    write.Flush,
                                    write.Compression);

                                // Gzip payloads are expanded before sending, so the destination
                                // always receives the original bytes.
                                if (write.Compression == DataCompression.Gzip)
                                {
                                    byte[] decompresssedBytes = Gzip.Decompress(write.BytesToWrite);
                                    proxyStats.Set(ProxyStatsFields.DecompressedPayloadSize, proxyStats.Get<int>(ProxyStatsFields.DecompressedPayloadSize, 0) + decompresssedBytes.Length);
                                    transportConnection.Write(decompresssedBytes);
                                }
                                else if (write.Compression == DataCompression.None)
                                {
                                    proxyStats.Set(ProxyStatsFields.DecompressedPayloadSize, proxyStats.Get<int>(ProxyStatsFields.DecompressedPayloadSize, 0) + write.BytesToWrite.Length);
                                    transportConnection.Write(write.BytesToWrite);
                                }
                                else
                                {
                                    // Only None and Gzip are accepted; any other value throws, and
                                    // the retry policy receives the exception like any other
                                    // failure.
                                    throw new InvalidOperationException($"Compression type {write.Compression} is not supported");
                                }

                                // Flush the data if desires...

                                if (write.Flush)
                                {
                                    // Flushing pushes buffered bytes to the destination before any
                                    // read, so the reply the caller waits for can be produced.
                                    proxyStats.Set(ProxyStatsFields.TunnelWriteFlush, 1);

                                    transportConnection.Flush();

                                    // Read the already established TcpConnection directly here without
                                    // going through the controller code

                                    // We don't want to return an empty read if we just wrote data
                                    // and told the client to Flush them, as we expect the client to want to wait for
                                    // a response. 

                                    // Read *after* the flush only.

                                    if (write.Read != null)
                                    {
                                        // A read is done only after a flush; a read request
                                        // without Flush is ignored.
                                        proxyStats.Set(ProxyStatsFields.TunnelReadAfterWrite, 1);
                                        
                                        // The written-bytes metric is recorded here because this
                                        // path returns early and skips the metric at the end.
                                        Navel.LintBall.Build("TcpGateway")
                                        .Get($"{transportConnection.DestHost}/{transportConnection.DestPort}/Tunnel/BytesWritten", Lint.Style.TotalDelta)
                                        .Deposit(write.BytesToWrite.Length);

                                        writeIncrementStopwatch.Stop();
                                        proxyStats.Set(ProxyStatsFields.TunnelWriteStreamTime, proxyStats.Get<int>(ProxyStatsFields.TunnelWriteStreamTime, 0) + (int)writeIncrementStopwatch.ElapsedMilliseconds);
                                        writeIncrementStopwatch.Restart();
                                        // The reply is read straight from the connection with the
                                        // caller's read settings, including timeout, compression
                                        // and close-after-read.
                                        result.ReadResult = Read(write.Read, transportConnection);
                                        writeIncrementStopwatch.Stop();
                                        proxyStats.Set(ProxyStatsFields.TunnelReadTime, (int)writeIncrementStopwatch.ElapsedMilliseconds);
                                        writeStopwatch.Stop();
                                        proxyStats.Set(ProxyStatsFields.TunnelWriteTime, (int)writeStopwatch.ElapsedMilliseconds);
                                        return result;
                                    }
                                }

                                // Records the length of the payload as sent by the caller, which
                                // is the compressed length for gzip writes.
                                Navel.LintBall.Build("TcpGateway")
                                    .Get($"{transportConnection.DestHost}/{transportConnection.DestPort}/Tunnel/BytesWritten", Lint.Style.TotalDelta)
                                    .Deposit(write.BytesToWrite.Length);

                                return result;
                            }
                            catch (Exception ex)
                            {
                                s_logger.WarnFormat("Error during write on {0}: {1}", write.ConnectionId, ex);
                                throw;
                            }
                        });
                        // Runs after the policy returns on every successful path, including the
                        // early return with a read result.
                        writeIncrementStopwatch.Stop();
                        proxyStats.Set(ProxyStatsFields.TunnelWriteStreamTime, proxyStats.Get<int>(ProxyStatsFields.TunnelWriteStreamTime, 0) + (int)writeIncrementStopwatch.ElapsedMilliseconds);
                        writeStopwatch.Stop();
                        proxyStats.Set(ProxyStatsFields.TunnelWriteTime, (int)writeStopwatch.ElapsedMilliseconds);
                        // The write stats replace whatever the lambda put on the result; any read
                        // stats stay in ReadResult.
                        tunnelWriteResult.ProxyStats = proxyStats;
                        return tunnelWriteResult;
                    });                    
        }

        /// <summary>
        /// Flushes any buffered data in the TCP client.
        /// </summary>
        /// <param name="flush">Meta-data about the flush operation.</param>
        /// <returns></returns>
        [SilentRpc]
        public TunnelFlushResult Flush(TunnelFlushOperation flush)
        {
            // The recorded flush time starts here, so it includes the cache lookup.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            TransportConnection transportConnection = GetConnection(flush.ConnectionId);
            if (transportConnection == null)
            {
                // Unlike Close, Read and Write, flushing an unknown or expired id is an error
                // thrown to the caller.
                throw new ApplicationException("Invalid or expired TransportConnection " + flush.ConnectionId);
            }
            else
            {
                return Navel.LintBall.Build("TcpGateway")
                        .Get("Tunnel/Flush", Lint.Style.All)
                        .Drop(() =>
                        {
                            return s_retryPolicy.Value.ExecuteAction(() =>
                            {
                                try
                                {
                                    TunnelFlushResult result = new TunnelFlushResult
                                    {
                                        ConnectionId = flush.ConnectionId,
                                        ProxyStats = new DataEntity()
                                            .Set(ProxyStatsFields.OperationType, "Flush")
                                    };

                                    // Pushes buffered bytes of the connection to the destination;
                                    // a failure is logged and handed to the retry policy.
                                    transportConnection.Flush();
                                    s_logger.DebugFormat("Flushed connection: {0}", flush.ConnectionId);

                                    result.ProxyStats.Set(ProxyStatsFields.TunnelFlushTime, (int)sw.ElapsedMilliseconds);
                                    return result;
                                }
                                catch (Exception ex)
                                {
                                    s_logger.WarnFormat("Error during flush on {0}: {1}", flush.ConnectionId, ex);
                                    throw;
                                }
                            });
                        });
            }
        }


        /// <summary>
        /// Every operation finds its connection through this lookup; a miss returns null, which
        /// each caller turns into its own closed or error result.
        /// </summary>
        private TransportConnection GetConnection(string connectionId)
        {
            // The id is validated before the cache lookup; every RPC operation passes its caller's
            // id through here.
            Contract.IsNotNullOrWhitespace(connectionId, "connectionId");

            TransportConnection transportConnection = null;

            GenericKeyedObjectCacheEntry<TransportConnection> connEntry = null;
            if (s_cachedConnections.TryGetValue(connectionId, out connEntry))
            {
                // Refreshes the entry's timestamp on each use so an active tunnel is not swept
                // while in use.
                connEntry.Timestamp = DateTime.Now; // It's used → keep it longer.
                transportConnection = connEntry.Value;
            }

            return transportConnection;
        }

        /// <summary>
        /// The single place where connections leave the cache; used by Create when replacing or
        /// cleaning up, and by the private Close for every close path.
        /// </summary>
        private void CloseAndRemoveTransportConnection(TransportConnection connection)
        {
            s_logger.VerboseDebugFormat("Removing Connnection, Connections in pool: {0}", s_cachedConnections.Count);

            if (connection != null)
            {
                string transportConnectionId = connection.ConnectionId;
                // The connection is closed before its entry is removed, and the removal uses the
                // connection's own id, so a null argument is only logged.
                connection.Close();

                s_cachedConnections.Remove(transportConnectionId);
                s_logger.VerboseDebugFormat("Connection removed, Connections in pool: {0}", s_cachedConnections.Count);
            }
            else
            {
                s_logger.VerboseDebugFormat("The connection was null, Connections in pool: {0}", s_cachedConnections.Count);
            }
        }
    }
}
