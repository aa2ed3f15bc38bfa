/*
 * Sends RPC calls as HTTP form posts and returns the response body as text. ExecuteRestRpc builds
 * an endpoint with a URL and an optional client certificate, and passes it to InterfaceRpcClient
 * to get a typed client whose calls arrive through ExecuteJsonMethod. ExecuteJsonMethod
 * URL-encodes the method name, call info and arguments into a form body. POST sends that body on a
 * request configured by GetRequest, and GetJsonResponse decodes the reply as UTF-8. The outcome of
 * every call, success or failure, is recorded in static properties shared by all instances.
 */
using System;
using System.Web;
using System.IO;
using System.ServiceModel;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Dravonex.Rpc
{
    public class RestClientEndpoint : IRpcEndpoint
    {
        /// <summary>
        /// Optional per-call settings; when set, POST reads the operation timeout from it.
        /// </summary>
        private DataEntity m_configEntity;

        /// <summary>
        /// Ticks of the UTC time of the most recent call by any instance, set on success and on
        /// failure alike.
        /// </summary>
        public static long LastConnectionTimestamp { get; private set; }
        public static bool LastConnectionSuccessful { get; private set; }
        public static Exception LastConnectionException { get; private set; }

        private X509Certificate2 ClientCert { get; set; }
        private string Url { get; set; }
        /// <summary>
        /// One container per endpoint, so cookies set by one response are sent with later requests
        /// from the same endpoint.
        /// </summary>
        private CookieContainer m_cookies = new System.Net.CookieContainer();
        private string m_userAgent = "Zalmevik Https RPC Client";
        private bool m_keepAlive = false;
        private bool m_noCache = true;
        /// <summary>
        /// Default request timeout in milliseconds (60 seconds), replaced in POST when the config
        /// gives an operation timeout.
        /// </summary>
        private int m_timeout = 60 * 1000;
        /// <summary>
        /// Private, so instances come only from ExecuteRestRpc, which sets Url and ClientCert
        /// through an object initializer.
        /// </summary>
        private RestClientEndpoint()
        {
        }
        
        public void SetCallConfig(DataEntity configEntity)
        {
            m_configEntity = configEntity;
        }

        public string ExecuteJsonMethod(string methodName, string callInfo, string args)
        {
            try
            {
                string response = null;

                // Each value is URL-encoded so an '&' or '=' inside the JSON cannot split the form
                // fields; for example, args "a=b" is sent as "args=a%3db".
                string postContent = string.Format("method={0}&callInfo={1}&args={2}",
                    HttpUtility.UrlEncode(methodName),
                    HttpUtility.UrlEncode(callInfo),
                    HttpUtility.UrlEncode(args));
                // Disposing the response releases the connection once the body has been read.
                using (HttpWebResponse webResponse = POST(postContent))
                {
                    response = GetJsonResponse(webResponse);
                }
                LastConnectionTimestamp = DateTime.UtcNow.Ticks;
                LastConnectionSuccessful = true;
                LastConnectionException = null;            

                return response;
            }
            catch(Exception ex)
            {
                LastConnectionTimestamp = DateTime.UtcNow.Ticks;
                LastConnectionSuccessful = false;
                LastConnectionException = ex;
                // A bare throw keeps the original stack trace after the failure has been recorded.
                throw;
            }
        }


        private HttpWebResponse POST(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                // URL encoding leaves only ASCII characters, so ASCII bytes represent the body
                // exactly.
                byte[] bytes = System.Text.ASCIIEncoding.ASCII.GetBytes(content);
                return POST(Url, bytes);
            }

            // Null or empty content becomes a POST with a Content-Length of zero.
            return POST(Url, null);
        }

        private HttpWebResponse POST(string url, byte[] content)
        {       
            HttpWebRequest request = GetRequest(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            /*
             * If config entity is defined, set request timeout based on the 
             * OperationTimeoutSecond value.
             */
            if (m_configEntity != null)
            {
                // The value is in seconds; a config value of 30 becomes a 30000 ms timeout,
                // overriding the 60000 ms default set in GetRequest, while a missing value keeps
                // the default.
                int? timeout = m_configEntity.Get<int?>(RpcEndpointSettings.OperationTimeoutSeconds,
                    null);
                if (timeout != null)
                {
                    request.Timeout = (int)TimeSpan.FromSeconds((double)timeout).TotalMilliseconds;
                }
            }

            if (ClientCert != null)
            {
                request.ClientCertificates.Add(ClientCert);
            }

            if (content != null)
            {
                // The length must be set before GetRequestStream opens the body stream.
                request.ContentLength = content.Length;

                using (Stream ostream = request.GetRequestStream())
                {
                    ostream.Write(content, 0, content.Length);
                    ostream.Flush();
                }
            }
            else
            {
                request.ContentLength = 0;                
            }
            
            // GetResponse throws a WebException for error status codes, so those failures reach
            // the catch in ExecuteJsonMethod and are recorded there.
            return (HttpWebResponse)request.GetResponse();
        }

        private string GetJsonResponse(HttpWebResponse response)
        {
            byte[] bytes = GetPostResponse(response);
            if (bytes == null)
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        private byte[] GetPostResponse(HttpWebResponse response)
        {
            byte[] respBytes = null;
            
            // A missing or unknown length (-1) or an empty body yields null, so GetJsonResponse
            // reads the stream to its end instead.
            if (response != null && response.ContentLength > 0)
            {                
                using (Stream istream = response.GetResponseStream())
                {                    
                    using (BinaryReader binaryReader = new BinaryReader(istream))
                    {
                        respBytes = new byte[response.ContentLength];
                        int offset = 0;
                        while (offset < response.ContentLength)
                        {
                            // Read may return fewer bytes than requested, so the loop advances
                            // offset until ContentLength bytes are filled; a return of 0 before
                            // that means the body ended early.
                            int read = binaryReader.Read(respBytes, offset, (int)(response.ContentLength - offset));
                            if (read == 0)
                            {
                                throw new EndOfStreamException();
                            }
                            offset += read;
                        }
                    }
                }
            }

            return respBytes;
        }

        private HttpWebRequest GetRequest(string url)
        {
            // Each call gets a fresh request but shares this endpoint's cookies, user agent and
            // header settings.
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
            request.CookieContainer = m_cookies;
            request.UserAgent = m_userAgent;
            request.KeepAlive = m_keepAlive;

            request.AllowAutoRedirect = true;
            if (m_noCache)
            {
                request.Headers.Set("Pragma", "no-cache");
            }
            request.Timeout = m_timeout;
            return request;
        }

        public static void ExecuteRestRpc<InterfaceType>(string url, X509Certificate2 clientCert, Action<InterfaceType> action) where InterfaceType : class
        {
            // The endpoint lives only as long as this client, and the action runs synchronously
            // with it.
            InterfaceType rpcClient = InterfaceRpcClient<InterfaceType>.GetClient(new RestClientEndpoint { Url = url, ClientCert = clientCert });

            action(rpcClient);
        }
    }
}
