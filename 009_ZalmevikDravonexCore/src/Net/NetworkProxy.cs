/*
 * Opens TCP connections to a target host through an HTTP proxy with the CONNECT method (RFC 2817),
 * adding proxy authentication when the proxy answers 407. Callers use GetTcpClient with loose
 * settings, a ProxyInfo, or the static DefaultProxy. The mode is checked, a socket is opened to
 * the proxy, and ConnectRfc2817 sends a CONNECT with no credentials. On 407 the advertised
 * Proxy-Authenticate schemes pick an auth path, and each path reconnects, sends a
 * Proxy-Authorization header (Basic, a Digest response, or SSPI tokens from Interop) and returns
 * the client once a 200 response is read. Every failure surfaces as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Zalmevik.Dravonex.Core.WindowsApi;

namespace Zalmevik.Dravonex.Core.Net
{
    /// <summary>
    /// Manages connecting to a host though a network proxy.
    /// </summary>
    public static class NetworkProxy 
    {
        /// <summary>
        /// Shared by every method here; traffic dumps are written through it only when the
        /// TraceTraffic setting is on.
        /// </summary>
        private static ILogger s_logger = CoreLogger.GetLogger("NetworkProxy");

        /// <summary>
        /// Enumeration of supported network proxy operating modes
        /// </summary>
        public enum ProxyMode
        {
            /// <summary>
            /// No proxy available/needed
            /// </summary>
            None = 0,

            /// <summary>
            /// SOCKS4 (IPV4) 
            /// </summary>
            SOCKS4 = 1,

            /// <summary>
            /// SOCKS5
            /// </summary>
            SOCKS5 = 2,

            /// <summary>
            /// RFC2817
            /// </summary>
            RFC2817 = 3
        }

        /// <summary>
        /// Enumeration of supported network proxy auth methods (the only ones we support)
        /// </summary>
        public enum AuthMode
        {
            /// <summary>
            /// No authentication needed
            /// </summary>
            None = 0,

            /// <summary>
            /// Basic (plain text)
            /// </summary>
            Basic = 1,

            /// <summary>
            /// NTLM
            /// </summary>
            NTLM = 2,

            /// <summary>
            /// Negotiate (Kerberos or NTLM)
            /// </summary>
            Negotiate = 3
        }

        /// <summary>
        /// Network proxy info container
        /// </summary>
        public class ProxyInfo
        {
            /// <summary>
            /// Host and Port address the proxy itself, not the target; the target is passed
            /// separately to GetTcpClient.
            /// </summary>
            public string Host;
            public int Port;
            public ProxyMode Mode;
            /// <summary>
            /// When true, the SSPI and Digest paths acquire the process's own credentials and
            /// ignore Username and Password; the Basic path always uses Username and Password.
            /// </summary>
            public bool UseDefaultCredentials;
            public string Username;
            public string Password;
        }

        /// <summary>
        /// Carries one connection attempt between stages; Client is replaced each time an auth path
        /// reconnects, so it always holds the socket that will be returned.
        /// </summary>
        private class ProxyAttemptInfo
        {
            public ProxyInfo ProxyData;
            public string TargetHost;
            public int TargetPort;
            public System.Net.Sockets.TcpClient Client;
        }

        /// <summary>
        /// Process-wide proxy settings read by the two-argument GetTcpClient; null means proxying
        /// is off.
        /// </summary>
        public static ProxyInfo DefaultProxy
        {
            get;
            set;
        }

        /// <summary>
        /// Enabled purely by DefaultProxy being non-null; its fields are not checked.
        /// </summary>
        public static bool IsProxyEnabled()
        {
            return DefaultProxy != null;
        }

        /// <summary>
        /// Packs the loose arguments into a ProxyInfo and takes the same path as the ProxyInfo
        /// overload.
        /// </summary>
        public static TcpClient GetTcpClient(ProxyMode mode, string targetHost, int targetPort, string proxyHost, int proxyPort, bool defaultCreds, string username, string password)
        {
            return GetTcpClient(new ProxyInfo
                {
                    Host = proxyHost,
                    Port = proxyPort,
                    Mode = mode,
                    UseDefaultCredentials = defaultCreds,
                    Username = username,
                    Password = password
                }, 
                targetHost, 
                targetPort);
        }

        /// <summary>
        /// Throws rather than falling back to a direct connection when no DefaultProxy is set.
        /// </summary>
        public static TcpClient GetTcpClient(string targetHost, int targetPort)
        {
            if (!IsProxyEnabled())
            {
                throw new InvalidOperationException("Default Proxy is not enabled");
            }

            return GetTcpClient(DefaultProxy, targetHost, targetPort);
        }

        /// <summary>
        /// Returns a connected TcpClient whose stream is already tunnelled to the target; the
        /// caller owns and must close it.
        /// </summary>
        public static TcpClient GetTcpClient(ProxyInfo info, string targetHost, int targetPort)
        {
            // Only RFC2817 gets past this switch; None, SOCKS4 and SOCKS5 throw
            // NotSupportedException before any socket is opened.
            switch (info.Mode)
            {
                default:
                    throw new NotSupportedException(string.Format("Proxy mode {0} is not yet supported", info.Mode));
                case ProxyMode.RFC2817:
                    break;
            }

            s_logger.DebugFormat("Connectiong to {0}:{1} through proxy using mode {2} at {3}:{4}", targetHost, targetPort, info.Mode, info.Host, info.Port);
            ProxyAttemptInfo attemptInfo = new ProxyAttemptInfo
                {
                    ProxyData = info,
                    TargetHost = targetHost,
                    TargetPort = targetPort
                };

            // NoDelay turns off Nagle batching so each small CONNECT request is sent at once.
            attemptInfo.Client = new System.Net.Sockets.TcpClient { NoDelay = true };
            // Blocking connect to the proxy; socket errors propagate to the caller unchanged.
            attemptInfo.Client.Connect(info.Host, info.Port);
            return ConnectThroughProxy(attemptInfo);
        }

        /// <summary>
        /// Dispatches on mode again; here a socket is already open, so it is closed before an
        /// unsupported mode throws.
        /// </summary>
        private static TcpClient ConnectThroughProxy(ProxyAttemptInfo attemptInfo)
        {
            switch (attemptInfo.ProxyData.Mode)
            {
                case ProxyMode.RFC2817:
                    return ConnectRfc2817(attemptInfo);
                default:
                    attemptInfo.Client.Close();
                    throw new NotSupportedException(string.Format("Proxy mode {0} is not yet supported", attemptInfo.ProxyData.Mode));
            }
        }

        /// <summary>
        /// Reads one byte at a time so nothing after the blank line ending the headers is consumed;
        /// any bytes past it belong to the tunnel and stay in the stream.
        /// </summary>
        private static string ReadHeaders(NetworkStream stream)
        {
            List<byte> bytes = new List<byte>();
            int data = 0;
            // The cap comes from a setting with a default of 8192 bytes, so a proxy that never
            // ends its headers cannot grow the buffer without bound.
            int maxLen = CoreSettingsManager.GetSetting("NetworkProxy.MaxReadLengthForHeaders", 8192);
            do
            {
                data = stream.ReadByte();
                if (data != -1)
                {
                    bytes.Add((byte)data);
                }

                // Stops when the last four bytes are CR LF CR LF; for "HTTP/1.0 200 OK\r\n\r\n"
                // the loop breaks right after the final LF.
                if (bytes.Count >= 4)
                {
                    int end = bytes.Count - 1;
                    if ((bytes[end] == '\n') 
                        && (bytes[end - 1] == '\r') 
                        && (bytes[end - 2] == '\n') 
                        && (bytes[end - 3] == '\r'))
                    {
                        break;
                    }
                }

                // Reaching the cap without the terminator aborts the CONNECT attempt with an
                // exception.
                if (bytes.Count >= maxLen)
                {
                    throw new Exception(string.Format("Unable to CONNECT through proxy, more than {0} bytes of data read with no header end.", maxLen));
                }
            }
            while (data != -1);

            // If the stream closes early, whatever partial headers were read are still returned;
            // only a read of zero bytes throws.
            if (bytes.Count > 0)
            {
                byte[] headerBuf = bytes.ToArray();
                string headers = Encoding.ASCII.GetString(headerBuf);
                if (CoreSettingsManager.GetSetting("Dravonex.Core.NetworkProxy.TraceTraffic", false))
                {
                    s_logger.DebugFormat("Response: {0}", headers);
                }

                return headers;
            }
            else
            {
                throw new Exception(string.Format("Unable to read response headers, {0} bytes read without header end.", bytes.Count));
            }
        }

        /// <summary>
        /// Finds the first "Proxy-Authenticate: &lt;package&gt; &lt;token&gt;" line in a 407
        /// response and returns the base64 token decoded to bytes, the server's next handshake
        /// buffer.
        /// </summary>
        private static byte[] GetServerAuthorizationMessage(string headers, string package)
        {
            string clientProtocolExtensions = null;
            string authorizationPackageTag = string.Format("Proxy-Authenticate: {0}", package);

            // Find the Authorization header and copy the next line as a String
            using (StringReader sr = new StringReader(headers))
            {
                string headerLine = sr.ReadLine();
                while (headerLine != null && clientProtocolExtensions == null)
                {
                    // Requires text after the tag, so a bare "Proxy-Authenticate: NTLM" line
                    // without a token is skipped; the loop stops at the first line that has a
                    // token.
                    if (headerLine.StartsWith(authorizationPackageTag)
                        && headerLine.Length > authorizationPackageTag.Length)
                    {
                        // Skips the package name plus one space; for "Proxy-Authenticate: NTLM
                        // abc=" the result is "abc=".
                        clientProtocolExtensions = headerLine.Substring(headerLine.IndexOf(package) + package.Length + 1);
                    }
                    headerLine = sr.ReadLine();
                }
            }

            // If we could not find the authorization header, or the server didn't send us a continuation buffer, error
            if (clientProtocolExtensions == null)
            {
                s_logger.WarnFormat("Expected a handshake from server but got none");
                throw new Exception("Expected a handshake from server but got none");
            }

            // Convert.FromBase64String throws FormatException if the token is not valid base64.
            return Convert.FromBase64String(clientProtocolExtensions);
        }

        /// <summary>
        /// Builds and sends an HTTP/1.0 CONNECT request, then returns the proxy's response headers;
        /// the Proxy-Authorization header is added only when a package name is given, and null data
        /// gives it an empty value.
        /// </summary>
        private static string SendRfc2817Request(NetworkStream stream, string authorizationPackage, string authorizationData, string host, int port)
        {
            // Build CONNECT request
            StringBuilder buffer = new StringBuilder();
            // For host "example.com" and port 443 this line is "CONNECT example.com:443 HTTP/1.0".
            buffer.AppendFormat("CONNECT {0}:{1} HTTP/1.0\r\n", host, port);
            if (authorizationPackage != null)
            {
                buffer.AppendFormat("Proxy-Authorization: {0} {1}\r\n", authorizationPackage, authorizationData != null ? authorizationData : "");
            }
            // Keep-Alive asks the proxy to hold the connection open after a 407, because the
            // multi-leg SSPI handshake sends each later leg on the same stream.
            buffer.Append("Proxy-Connection: Keep-Alive\r\n");
            // The empty line ends the request headers; the proxy does not answer until it arrives.
            buffer.AppendFormat("\r\n");

            string request = buffer.ToString();
            if (CoreSettingsManager.GetSetting("Dravonex.Core.NetworkProxy.TraceTraffic", false))
            {
                // credentials are masked before tracing
                s_logger.DebugFormat("Sending: {0}", Regex.Replace(request, "(Proxy-Authorization: \\S+ )[^\\r\\n]*", "$1***"));
            }

            // Send the CONNECT to the proxy (without modifying the stream)
            byte[] writeBytes = System.Text.Encoding.ASCII.GetBytes(request);
            // Written straight to the socket stream, and the response is then read synchronously
            // on the same thread.
            stream.Write(writeBytes, 0, writeBytes.Length);

            // Read the headers from the proxy
            return ReadHeaders(stream);
        }

        /// <summary>
        /// Base64-encodes a binary auth token; a null token becomes an empty header value, not a
        /// missing header.
        /// </summary>
        private static string SendRfc2817Request(NetworkStream stream, string authorizationPackage, byte[] authorizationData, string host, int port)
        {
            return SendRfc2817Request(stream, authorizationPackage, authorizationData != null ? Convert.ToBase64String(authorizationData) : "", host, port);
        }

        /// <summary>
        /// First attempt with no credentials; a 407 reply drives the choice of auth method.
        /// </summary>
        private static TcpClient ConnectRfc2817(ProxyAttemptInfo attemptInfo)
        {
            // The (byte[])null cast picks this overload; a bare null would be ambiguous between
            // the string and byte[] versions.
            string responseHeaders = SendRfc2817Request(attemptInfo.Client.GetStream(), null, (byte[])null, attemptInfo.TargetHost, attemptInfo.TargetPort);
            // The pattern needs "HTTP" followed by " 200" on one line, so a status line such as
            // "HTTP/1.1 200 Connection established" matches.
            if (Regex.IsMatch(responseHeaders, "HTTP.* 200"))
            {
                // We are connected
                s_logger.DebugFormat("200 response received, tunnel available");
                return attemptInfo.Client;
            }
            else if (Regex.IsMatch(responseHeaders, "HTTP.* 407"))
            {
                // Proxy requires authentication - the header will tell us how - restart the connection
                s_logger.DebugFormat("Proxy requires auth");
                // we will need to create a new connection
                attemptInfo.Client.Close();

                // Each method can be switched off by a setting, and all default to on; the checks
                // below try Negotiate, Kerberos, NTLM, Digest, then Basic, and the first one both
                // enabled and advertised wins.
                bool supportNegotiate = CoreSettingsManager.GetSetting("Dravonex.Core.NetworkProxy.AuthMethod.Negotiate", true);
                bool supportKerberos = CoreSettingsManager.GetSetting("Dravonex.Core.NetworkProxy.AuthMethod.Kerberos", true);
                bool supportNtlm = CoreSettingsManager.GetSetting("Dravonex.Core.NetworkProxy.AuthMethod.NTLM", true);
                bool supportDigest = CoreSettingsManager.GetSetting("Dravonex.Core.NetworkProxy.AuthMethod.Digest", true);
                bool supportBasic = CoreSettingsManager.GetSetting("Dravonex.Core.NetworkProxy.AuthMethod.Basic", true);
                s_logger.DebugFormat("We support the following auth methods => Negotiate: {0} Kerberos: {1} NTLM: {2} Digest: {3} Basic: {4}", supportNegotiate, supportKerberos, supportNtlm, supportDigest, supportBasic);

                // note that the examples we looked at only support one authenticate requirement (negotiate OR basic)
                // so if handshaking fails we force a retry with basic auth that they can see

                if (supportNegotiate 
                    && Regex.IsMatch(responseHeaders, "Proxy-Authenticate: Negotiate"))
                {
                    s_logger.DebugFormat("Selected Negotiate auth, re-connecting");
                    return ConnectRfc2817_Negotiate(attemptInfo);
                }
                else if (supportKerberos
                         && Regex.IsMatch(responseHeaders, "Proxy-Authenticate: Kerberos"))
                {
                    s_logger.DebugFormat("Selected Kerberos auth, re-connecting");
                    return ConnectRfc2817_Kerberos(attemptInfo);
                }
                else if (supportNtlm
                         && Regex.IsMatch(responseHeaders, "Proxy-Authenticate: NTLM"))
                {
                    s_logger.DebugFormat("Selected NTLM auth, re-connecting");
                    return ConnectRfc2817_NTLM(attemptInfo);
                }
                else if (supportDigest
                         && Regex.IsMatch(responseHeaders, "Proxy-Authenticate: Digest"))
                {
                    s_logger.DebugFormat("Select Digest auth, re-connecting");
                    // Digest alone gets the response headers because it needs the challenge
                    // parameters from the 407.
                    return ConnectRfc2817_Digest(attemptInfo, responseHeaders);
                }
                else if (supportBasic
                         && Regex.IsMatch(responseHeaders, "Proxy-Authenticate: Basic"))
                {
                    // Basic authentication is sufficient for us to login (otehrwise use Negotiate)
                    s_logger.DebugFormat("Selected Basic auth, re-connecting");
                    return ConnectRfc2817_Basic(attemptInfo);
                }
                else
                {
                    // None of the advertised schemes is both recognised and enabled, so the whole
                    // header is logged to help diagnosis.
                    s_logger.WarnFormat("No match for any proxy authentication methods, header = {0}", responseHeaders);
                    throw new Exception("None of proxy's authentication methods are supported");
                }
            }

            // Reached for any status other than 200 or 407, for example 403 or 502.
            throw new Exception("Unable to connect through proxy");
        }

        /// <summary>
        /// Runs one Digest round trip: the challenge from the first 407 is fed to the WDigest SSPI
        /// package, and the resulting response is sent on a new connection.
        /// </summary>
        private static TcpClient ConnectRfc2817_Digest(ProxyAttemptInfo attemptInfo, string proxyResponseHeader)
        {
            // WDigest is the SSPI package name, while "Digest" is the HTTP scheme name used in the
            // header.
            const string package = "WDigest";
            s_logger.DebugFormat("Acquiring credentials for {0} auth", package);

            // Group 1 captures the full challenge parameter list and group 2 the realm value; the
            // challenge must end with CRLF on its own line, or the method throws.
            Match match = Regex.Match(proxyResponseHeader, "Proxy-Authenticate: Digest ([^\\r]*realm=\"([^\"]+)\"[^\\r]*)\\r\\n");
            if (!match.Success)
            {
                throw new Exception("Unexpected Proxy-Authenticate response for Digest");
            }

            string digestParams = match.Groups[1].Value;
            // A null user name is split as an empty string so the Split call has something to work
            // on.
            string[] userSplit = (attemptInfo.ProxyData.Username ?? "").Split('\\');
            string userName = (userSplit.Length == 2) ? userSplit[1] : attemptInfo.ProxyData.Username;
            // "DOM\svc" gives user "svc" and domain "DOM"; without a backslash the realm from the
            // challenge is used as the domain.
            string userDomain = (userSplit.Length == 2) ? userSplit[0] : match.Groups[2].Value;

            // Declared outside the try so the finally block can release it on every path.
            Interop.SafeCredentialHandle credHandle = null;
            try
            {
                DateTime expiry;
                if (attemptInfo.ProxyData.UseDefaultCredentials)
                {
                    if (!Interop.AcquireClientCredentialsHandle(package, out credHandle, out expiry))
                    {
                        throw new Exception("Unable to acquire credentials for handshake");
                    }
                }
                else
                {
                    if (!Interop.AcquireClientCredentialsHandle(package, null, userName, attemptInfo.ProxyData.Password, userDomain, out credHandle, out expiry))
                    {
                        throw new Exception("Unable to acquire credentials for handshake");
                    }
                }

                // The challenge parameter text is passed to context setup as raw ASCII bytes.
                byte[] spn = Encoding.ASCII.GetBytes(digestParams);

                // Prepare and send CONNECT frame
                byte[] clientBuffer = null;
                DateTime clientExpire = DateTime.MinValue;
                s_logger.DebugFormat("Initializing security context for {0} auth", package);
                // The digest URI is the target host and port, the same value that appears in the
                // CONNECT line.
                string digestUri = string.Format("{0}:{1}", attemptInfo.TargetHost, attemptInfo.TargetPort);
                using (Interop.SafeContextHandle context = Interop.InitializeClientSecurityContextDigest(package, digestUri, credHandle, spn, out clientBuffer, out clientExpire))
                {
                    // Reconnect to the proxy
                    s_logger.DebugFormat("Reconnecting to proxy at {0}:{1}", attemptInfo.ProxyData.Host, attemptInfo.ProxyData.Port);
                    // A new socket is needed because the one that received the 407 was closed in
                    // ConnectRfc2817.
                    attemptInfo.Client = new System.Net.Sockets.TcpClient { NoDelay = true };
                    attemptInfo.Client.Connect(attemptInfo.ProxyData.Host, attemptInfo.ProxyData.Port);
                    NetworkStream stream = attemptInfo.Client.GetStream();

                    s_logger.DebugFormat("Sending initial protocol buffer ({0} bytes)", clientBuffer != null ? clientBuffer.Length : 0);
                    // The Digest response is text and goes into the header as is, using the string
                    // overload, so it is not base64-encoded.
                    string authorizationData = Encoding.UTF8.GetString(clientBuffer);
                    string responseHeaders = SendRfc2817Request(stream, "Digest", authorizationData, attemptInfo.TargetHost, attemptInfo.TargetPort);
                    // Only one round trip is tried; any reply other than 200 falls through to the
                    // exception below.
                    if (Regex.IsMatch(responseHeaders, "HTTP.* 200"))
                    {
                        // We are connected
                        s_logger.DebugFormat("200 response received, tunnel available");
                        return attemptInfo.Client;
                    }
                }

                s_logger.DebugFormat("Digest failure. Unable to connect through proxy");
                throw new Exception("Unable to connect through proxy");
            }
            finally
            {
                // Releases the credentials handle whether the connect succeeded or threw.
                if (credHandle != null)
                {
                    credHandle.Dispose();
                }
            }
        }

        private static TcpClient ConnectRfc2817_Basic(ProxyAttemptInfo attemptInfo)
        {
            // Need to connect again (i don't know why but i tried modifying the auth header and it didn't work)
            s_logger.DebugFormat("Connecting again for basic auth");
            // Opens a fresh socket to the proxy, since the first one was closed after the 407.
            attemptInfo.Client = new System.Net.Sockets.TcpClient { NoDelay = true };
            attemptInfo.Client.Connect(attemptInfo.ProxyData.Host, attemptInfo.ProxyData.Port);

            // Builds "user:password" with missing parts as empty strings; the byte overload
            // base64-encodes it, so "u:p" becomes "Proxy-Authorization: Basic dTpw".
            byte[] authorization = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", attemptInfo.ProxyData.Username ?? "", attemptInfo.ProxyData.Password ?? ""));
            string responseHeaders = SendRfc2817Request(attemptInfo.Client.GetStream(), "Basic", authorization, attemptInfo.TargetHost, attemptInfo.TargetPort);
            if (Regex.IsMatch(responseHeaders, "HTTP.* 200"))
            {
                // We are connected
                s_logger.DebugFormat("200 response received, tunnel available");
                return attemptInfo.Client;
            }

            // A second rejection is not retried; the new client is left as is and the call throws.
            throw new Exception("Unable to connect through proxy");
        }

        /// <summary>
        /// Each of these three wrappers only chooses the SSPI package name for the shared handshake
        /// below.
        /// </summary>
        private static TcpClient ConnectRfc2817_NTLM(ProxyAttemptInfo attemptInfo)
        {
            return ConnectRfc2817_SSPI("NTLM", attemptInfo);
        }

        private static TcpClient ConnectRfc2817_Negotiate(ProxyAttemptInfo attemptInfo)
        {
            return ConnectRfc2817_SSPI("Negotiate", attemptInfo);
        }

        private static TcpClient ConnectRfc2817_Kerberos(ProxyAttemptInfo attemptInfo)
        {
            return ConnectRfc2817_SSPI("Kerberos", attemptInfo);
        }

        /// <summary>
        /// Runs a multi-leg SSPI handshake over one kept-alive proxy connection: each 407 carries a
        /// server token that is fed back into the security context, and each new client token is
        /// sent in a fresh CONNECT.
        /// </summary>
        private static TcpClient ConnectRfc2817_SSPI(string package, ProxyAttemptInfo attemptInfo)
        {
            s_logger.DebugFormat("Acquiring credentials for {0} auth", package);
            Interop.SafeCredentialHandle credHandle = null;
            try
            {
                DateTime expiry;
                if (attemptInfo.ProxyData.UseDefaultCredentials)
                {
                    if (!Interop.AcquireClientCredentialsHandle(package, out credHandle, out expiry))
                    {
                        throw new Exception(string.Format("Unable to acquire credentials for handshake"));
                    }
                }
                else
                {
                    string[] userSplit = attemptInfo.ProxyData.Username.Split('\\');
                    string userName = (userSplit.Length == 2) ? userSplit[1] : attemptInfo.ProxyData.Username;
                    // With no backslash the domain is passed as null to credential acquisition.
                    string userDomain = (userSplit.Length == 2) ? userSplit[0] : null;
                    if (!Interop.AcquireClientCredentialsHandle(package, userName, attemptInfo.ProxyData.Password, userDomain, out credHandle, out expiry))
                    {
                        throw new Exception(string.Format("Unable to acquire credentials for handshake"));
                    }
                }

                // Prepare and send CONNECT frame (loop while we need to continue)
                byte[] clientBuffer = null;
                DateTime clientExpire = DateTime.MinValue;
                // The service principal names the proxy, not the target; a proxy host
                // "proxy.example" gives "HTTP/proxy.example".
                string spn = string.Format("HTTP/{0}", attemptInfo.ProxyData.Host);
                s_logger.DebugFormat("Initializing security context for {0} auth", package);
                // Produces the first client token before reconnecting; the context is reused by
                // every later step and disposed when the using block ends.
                using (Interop.SafeContextHandle context = Interop.InitializeClientSecurityContext(package, spn, credHandle, out clientBuffer, out clientExpire))
                {
                    // Reconnect to the proxy
                    s_logger.DebugFormat("Reconnecting to proxy at {0}:{1}", attemptInfo.ProxyData.Host, attemptInfo.ProxyData.Port);
                    attemptInfo.Client = new System.Net.Sockets.TcpClient { NoDelay = true };
                    attemptInfo.Client.Connect(attemptInfo.ProxyData.Host, attemptInfo.ProxyData.Port);
                    NetworkStream stream = attemptInfo.Client.GetStream();

                    s_logger.DebugFormat("Sending initial protocol buffer ({0} bytes)", clientBuffer != null ? clientBuffer.Length : 0);
                    string responseHeaders = SendRfc2817Request(stream, package, clientBuffer, attemptInfo.TargetHost, attemptInfo.TargetPort);
                    if (Regex.IsMatch(responseHeaders, "HTTP.* 200"))
                    {
                        // We are connected
                        s_logger.DebugFormat("200 response received, tunnel available");
                        return attemptInfo.Client;
                    }

                    // The loop runs while the proxy keeps answering 407 and the SSPI step reports
                    // that more legs are needed.
                    bool needContinue = true;
                    while (Regex.IsMatch(responseHeaders, "HTTP.* 407") && needContinue)
                    {
                        s_logger.DebugFormat("407 received, continuing with server buffer");
                        // Takes the server token from the latest 407 response; a 407 without one
                        // throws here.
                        byte[] serverBuffer = GetServerAuthorizationMessage(responseHeaders, package);
                        clientBuffer = null;
                        s_logger.DebugFormat("Processing server buffer ({0} bytes)", serverBuffer != null ? serverBuffer.Length : 0);
                        // Advances the same context with the server token and outputs the next
                        // client token, replacing the previous one.
                        needContinue = Interop.StepClientSecurityContext(package, context, serverBuffer, attemptInfo.ProxyData.Host, credHandle, out clientBuffer, out clientExpire);
                        s_logger.DebugFormat("Sending response buffer ({0} bytes) - continue needed: {1}", clientBuffer != null ? clientBuffer.Length : 0, needContinue);
                        // Sent on the same stream as earlier legs, which relies on the proxy
                        // keeping the connection alive between legs.
                        responseHeaders = SendRfc2817Request(stream, package, clientBuffer, attemptInfo.TargetHost, attemptInfo.TargetPort);
                        if (Regex.IsMatch(responseHeaders, "HTTP.* 200"))
                        {
                            // We are connected
                            s_logger.DebugFormat("200 response received, tunnel available");
                            return attemptInfo.Client;
                        }
                    }
                }

                // Reached when the proxy answers something other than 200 or 407, or when the
                // handshake finishes without the proxy accepting it.
                s_logger.DebugFormat("Falling out of negotiation loop, unable to connect through proxy");
                throw new Exception("Unable to connect through proxy");
            }
            finally
            {
                // Releases the credentials handle on success and failure alike.
                if (credHandle != null)
                {
                    credHandle.Dispose();
                }
            }
        }
    }
}
