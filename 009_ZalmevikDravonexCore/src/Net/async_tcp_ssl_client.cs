/*
 * Adds TLS on top of the plain TCP connection by wrapping the client's network stream in an
 * SslStream. The BlockingConnect overloads fill in defaults one by one and end in a single method
 * that opens the socket, either directly or through NetworkProxy, and then runs a blocking client
 * handshake before returning. AsyncTcpSslConnection reuses the base read and write plumbing but
 * points it at the SslStream, so a handshake method must have created that stream before any read
 * or write. Every handshake failure path disconnects before it reports or rethrows the error.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace Zalmevik.Dravonex.Core.Net
{
    public static class AsyncTcpSslClient
    {
        public static AsyncTcpSslConnection BlockingConnect(string host, int port)
        {
            // Uses the host name as the TLS target name and keeps the default validation, which
            // accepts only a certificate with no policy errors.
            return BlockingConnect(host, port, host, null);
        }

        public static AsyncTcpSslConnection BlockingConnect(string host, int port,
            string targetHostName, Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> validateServerAction)
        {
            return BlockingConnect(host, port, targetHostName, validateServerAction, null);
        }

        public static AsyncTcpSslConnection BlockingConnect(string host, int port,
            string targetHostName, Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> validateServerAction,
            List<X509Certificate> clientCerts)
        {
            return BlockingConnect(host, port, targetHostName, validateServerAction, clientCerts, false);
        }

        /// <summary>
        /// A connect failure throws before any connection object exists. A handshake failure has
        /// already disconnected the new object by the time the exception leaves
        /// BlockingAuthenticateAsClient.
        /// </summary>
        public static AsyncTcpSslConnection BlockingConnect(string host, int port,
            string targetHostName, Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> validateServerAction,
            List<X509Certificate> clientCerts, bool supressLogging)
        {
            TcpClient client = null;

            if( NetworkProxy.IsProxyEnabled() )
            {
                client = NetworkProxy.GetTcpClient(host, port);
            }
            else
            {
                client = new TcpClient() { NoDelay = true };
                client.Connect(host, port);
            }

            var sslClient = new AsyncTcpSslConnection(client) { SuppressLogging = supressLogging };

            // A null callback leaves DefaultRemoteValidationCallback, set by the constructor, in
            // place rather than clearing the field.
            if (validateServerAction != null)
            {
                sslClient.RemoteValidationCallback = validateServerAction;
            }

            sslClient.BlockingAuthenticateAsClient(targetHostName, clientCerts);

            return sslClient;
        }
    }

    public class AsyncTcpSslConnection : AsyncTcpConnection
    {
        public SslStream SslStream
        {
            get { return m_sslStream; }
        }
        /// <summary>
        /// Read on every remote certificate check through InvokeRemoteValidationCallback. Setting
        /// it to null falls back to the default check rather than turning validation off.
        /// </summary>
        public Func<object, X509Certificate, X509Chain, SslPolicyErrors, bool> RemoteValidationCallback;
        SslStream m_sslStream;

        /// <summary>
        /// Accepts only SslPolicyErrors.None. Any other result, for example a name mismatch, is
        /// logged with the certificate subject and rejected, which makes the handshake fail.
        /// </summary>
        bool DefaultRemoteValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            if (!SuppressLogging)
            {
                m_logger.DebugFormat("Remote certificate {0} error: {1}", certificate.Subject, errors);
            }
            return false;
        }

        /// <summary>
        /// The SslStream is given this method rather than the field's current delegate, so a
        /// callback assigned after the stream is created still takes effect.
        /// </summary>
        bool InvokeRemoteValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (RemoteValidationCallback == null)
            {
                return DefaultRemoteValidationCallback(sender, certificate, chain, errors);
            }
            else
            {
                return RemoteValidationCallback(sender, certificate, chain, errors);
            }
        }

        ILogger m_logger = CoreLogger.GetLogger("AsyncTcpSslConnection");

        public AsyncTcpSslConnection(TcpClient client) : base(client)
        {
            this.Client = client;
            // Server certificate validation.
            this.RemoteValidationCallback = DefaultRemoteValidationCallback;
        }

        public AsyncTcpSslConnection(TcpClient client, AsyncTcpSslServer owner) : base(client, owner)
        {
            // Server certificate validation.
            this.RemoteValidationCallback = DefaultRemoteValidationCallback;
        }

        /// <summary>
        /// Reads go through the SslStream, which stays null until a handshake method has run. A
        /// read started earlier fails inside BeginReadWithStream's try and is reported through
        /// finishAction.
        /// </summary>
        public override void BeginRead(byte[] buffer, int offset, int length, Action<int, Exception> finishAction)
        {
            BeginReadWithStream(this.SslStream, buffer, offset, length, finishAction);
        }

        public override void BeginWrite(byte[] buffer, int offset, int length, Action<Exception> finishAction)
        {
            BeginWriteWithStream(this.SslStream, buffer, offset, length, finishAction);
        }

        /// <summary>
        /// The base call closes the TcpClient and informs the owner first. The SslStream was
        /// created with leaveInnerStreamOpen set to true, so disposing it releases only the TLS
        /// layer. Any exception is logged, not thrown, so the failure paths that call this can
        /// still report their own error.
        /// </summary>
        public override void Disconnect()
        {
            try
            {
                if (!SuppressLogging)
                {
                    m_logger.DebugFormat("Disconnecting");
                }
                base.Disconnect();
                if (this.m_sslStream != null)
                {
                    if (!SuppressLogging)
                    {
                        m_logger.DebugFormat("Disposing ssl stream as well");
                    }
                    this.m_sslStream.Dispose();
                    this.m_sslStream = null;
                }
            }
            catch (Exception e)
            {
                if (!SuppressLogging)
                {
                    m_logger.ErrorFormat("Disconnect may be complete, but threw an exception: {0}", e);
                }
            }
        }

        public void BeginAuthenticateAsClient(string targetHostname, Action<Exception> completeAction)
        {
            BeginAuthenticateAsClient(targetHostname, completeAction, null);
        }
        public void BeginAuthenticateAsClient(string targetHostName, Action<Exception> completeAction,
            List<X509Certificate> clientCerts)
        {
            try
            {
                // With leaveInnerStreamOpen set to true, the TcpClient keeps ownership of the
                // network stream, and base Disconnect is what closes it.
                this.m_sslStream = new SslStream(this.Client.GetStream(), true, InvokeRemoteValidationCallback);
                if (clientCerts != null)
                {
                    var certCollection = new X509Certificate2Collection();
                    foreach (var c in clientCerts)
                    {
                        certCollection.Add(c);
                    }
                    // With client certificates the handshake is fixed to TLS 1.2 with no
                    // revocation check, while the branch without certificates uses the library's
                    // default protocol choice.
                    this.m_sslStream.BeginAuthenticateAsClient(targetHostName, certCollection, SslProtocols.Tls12, false, EndAuthAsClient, completeAction);
                }
                else
                {
                    // completeAction travels as the async state and is cast back in
                    // EndAuthAsClient.
                    this.m_sslStream.BeginAuthenticateAsClient(targetHostName, EndAuthAsClient, completeAction);
                }
            }
            catch (Exception e)
            {
                // Disconnect runs before completeAction, so the callback sees a connection that is
                // already closed.
                Disconnect();
                completeAction(e);
            }
        }

        public void BlockingAuthenticateAsClient(string targetHostname)
        {
            BlockingAuthenticateAsClient(targetHostname, null);
        }

        /// <summary>
        /// Both branches fix TLS 1.2 with revocation checking off, and without certificates a null
        /// collection is passed.
        /// </summary>
        public void BlockingAuthenticateAsClient(string targetHostName, List<X509Certificate> clientCerts)
        {
            try
            {
                this.m_sslStream = new SslStream(this.Client.GetStream(), true, InvokeRemoteValidationCallback);
                if (clientCerts != null)
                {
                    var certCollection = new X509Certificate2Collection();
                    foreach (var c in clientCerts)
                    {
                        certCollection.Add(c);
                    }
                    this.m_sslStream.AuthenticateAsClient(targetHostName, certCollection, SslProtocols.Tls12, false);
                }
                else
                {
                    this.m_sslStream.AuthenticateAsClient(targetHostName, null, SslProtocols.Tls12, false);
                }
            }
            catch (Exception)
            {
                // The connection is torn down and the original exception is rethrown unchanged to
                // the caller.
                Disconnect();
                throw;
            }
        }

        void EndAuthAsClient(IAsyncResult result)
        {
            var callback = (Action<Exception>)result.AsyncState;
            try
            {
                this.m_sslStream.EndAuthenticateAsClient(result);
                callback(null);
            }
            catch (Exception e)
            {
                Disconnect();
                callback(e);
            }
        }

        /// <summary>
        /// Defaults to TLS 1.0 through 1.2 and does not ask the client for a certificate.
        /// </summary>
        public void BeginAuthenticateAsServer(X509Certificate serverIdentity, Action<Exception> completeAction)
        {
            BeginAuthenticateAsServer(serverIdentity, completeAction, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12);
        }

        public void BeginAuthenticateAsServer(X509Certificate serverIdentity, Action<Exception> completeAction, bool validateClientCert, SslProtocols protocolsSupported)
        {
            try
            {
                // The custom validation callback is attached only when a client certificate is
                // required.
                if (validateClientCert)
                {
                    this.m_sslStream = new SslStream(this.Client.GetStream(), true, InvokeRemoteValidationCallback);
                }
                else
                {
                    this.m_sslStream = new SslStream(this.Client.GetStream(), true);
                }

                // The same flag both requests a client certificate and decides whether the
                // callback above was attached. Revocation checking is off.
                this.m_sslStream.BeginAuthenticateAsServer(serverIdentity, validateClientCert, protocolsSupported, false, EndAuthAsServer, completeAction);
            }
            catch (Exception e)
            {
                Disconnect();
                completeAction(e);
            }
        }

        /// <summary>
        /// Server-side counterpart of EndAuthAsClient: the callback receives null on success, and
        /// on failure the connection is disconnected before the callback runs.
        /// </summary>
        void EndAuthAsServer(IAsyncResult result)
        {
            var callback = (Action<Exception>)result.AsyncState;
            try
            {
                this.m_sslStream.EndAuthenticateAsServer(result);
                callback(null);
            }
            catch (Exception e)
            {
                Disconnect();
                callback(e);
            }
        }
    }
}
