/*
 * Carries network failure details, namely the WebExceptionStatus, target host, proxy server and
 * response headers, in an exception type that callers can inspect. Helpers convert raw failures
 * into this type: non-success HTTP replies, timed-out tasks and WebExceptions wrapped inside other
 * exceptions. WebExceptionStatus.Success marks cases where a server reply was received, so a
 * transport failure can be told apart from an error reply. IsTrustFailure then classifies
 * certificate and TLS problems.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Zalmevik.DirectAuthorize.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;

namespace Zalmevik.DirectAuthorize.Mfa
{
    [Serializable]
    public class WebProblemException : DirectAuthorizeException
    {
        public WebProblemException(
            string message, WebExceptionStatus status, string hostName, string proxyServer, HttpHeader responseHeader = null)
            : base(message)
        {
            Status = status;
            HostName = hostName;
            ProxyServer = proxyServer;
            ResponseHeader = responseHeader;
        }

        public WebProblemException(
            string message, WebExceptionStatus status, string hostName, string proxyServer,
            HttpHeader responseHeader, Exception inner)
            : base(message, inner)
        {
            Status = status;
            HostName = hostName;
            ProxyServer = proxyServer;
            ResponseHeader = responseHeader;
        }

        /// <summary>
        /// Passes info and context to the base class, while the four properties are taken from the
        /// explicit arguments rather than from info.
        /// </summary>
        protected WebProblemException(
            WebExceptionStatus status, string hostName, string proxyServer, HttpHeader responseHeader,
            SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Status = status;
            HostName = hostName;
            ProxyServer = proxyServer;
            ResponseHeader = responseHeader;
        }

        public WebExceptionStatus Status { get; private set; }

        public string HostName { get; private set; }

        public string ProxyServer { get; private set; }

        public HttpHeader ResponseHeader { get; private set; }

        /// <summary>
        /// A null response is ignored; a non-success status is rethrown as this type with status
        /// Success and the reply's headers attached.
        /// </summary>
        public static void CheckResponseMessage(HttpResponseMessage response)
        {
            try
            {
                if (response == null)
                {
                    return;
                }

                response.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                throw new WebProblemException(
                    e.Message, WebExceptionStatus.Success, null, null, HttpHeader.Get(response));
            }
        }

        /// <summary>
        /// Produces the exception that callers see for a failed call to hostname through
        /// proxyServer; unrecognised exceptions are returned unchanged.
        /// </summary>
        internal static Exception GenerateExceptionForNetwork(string hostname, string proxyServer, Exception ex)
        {
            // See https://msdn.microsoft.com/zh-cn/library/system.net.client.httpclient%28v=vs.110%29.aspx
            // From https://msdn.microsoft.com/en-us/library/Hh300224%28v=vs.110%29.aspx
            // task.IsCanceled - You can be sure HttpClient actually timed out.
            if (ex is TaskCanceledException)
            {
                // A cancelled task is reported as a connect failure with no headers, since no
                // reply arrived.
                return new WebProblemException("Connection Failure", WebExceptionStatus.ConnectFailure,
                                        hostname, proxyServer, null);
            }
            else
            {
                // 1) IntegratedWindowsAuthentication6.IwaQueryChallengeRequest -
                //    request.ResponseCollector.ThrowIfNeeded();
                // 2) But the real root was wrapped in AggregateException for HTTP 500 error
                WebException network = ex.InnerException as WebException;
                if (network != null)
                {
                    WebExceptionStatus status = network.Status;
                    HttpHeader responseHeader = null;
                    if (network.Response != null)
                    {
                        // The using block disposes the response after its headers are copied; the
                        // status becomes Success because the server did answer.
                        using (WebResponse response = network.Response)
                        {
                            HttpWebResponse webResponse = (HttpWebResponse)response;
                            status = WebExceptionStatus.Success;
                            // network.Response will be null later in the clone method.
                            responseHeader = HttpHeader.Get(webResponse);
                        }
                    }

                    return new WebProblemException(
                        network.Message,
                        status,
                        hostname,
                        proxyServer,
                        responseHeader);
                }
                else
                {
                    WebProblemException webex = ex as WebProblemException;
                    
                    if (webex != null)
                    {
                        // An existing WebProblemException is rebuilt with the hostname and proxy
                        // of this call, keeping its message, status and headers but not its inner
                        // exception.
                        return new WebProblemException(
                            webex.Message,
                            webex.Status,
                            hostname,
                            proxyServer,
                            webex.ResponseHeader);
                    }
                    
                    return ex;
                }
            }
        }

        /// <summary>
        /// True only for a WebProblemException whose status is TrustFailure or
        /// SecureChannelFailure; a plain WebException with the same status, or a null argument,
        /// yields false.
        /// </summary>
        internal static bool IsTrustFailure(Exception exception)
        {
            WebProblemException wpe = exception as WebProblemException;
            if (wpe == null)
            {
                return false;
            }
            
            switch (wpe.Status)
            {
                case WebExceptionStatus.TrustFailure:
                case WebExceptionStatus.SecureChannelFailure:
                    return true;
            }
            
            return false;
        }
    }
}
