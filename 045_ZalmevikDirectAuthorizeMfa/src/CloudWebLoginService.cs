/*
 * Runs a web-login MFA exchange against a cloud tenant over HTTP with JSON bodies. StartChallenge
 * posts the user's UPN to startauthentication, follows at most one pod redirect through the
 * provider, and keeps the session and tenant ids it gets back. AdvanceAuthentication then stamps
 * those ids onto each advanceauthentication post and repeats the post while the reply reports a
 * pending out-of-band step. Both methods run their work through SendRequest with the caller's
 * cancellation source, and SendHttpPostRequest does the blocking POST and parsing for each. The
 * Exception and Response setters share one lock object.
 */
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.RestPost;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Common;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Mfa
{
    internal partial class CloudWebLoginService : ICisService, IDisposable
    {
        private string UserUpn { get; set; }
        private string CurrentSessionId { get; set; }
        private string CurrentTenantId { get; set; }

        private Exception Exception
        {
            get { return m_exception; }
            set
            {
                lock (m_lock)
                {
                    m_exception = value;
                }
            }
        }

        /// <summary>
        /// Set from inside the request lambdas of StartChallenge and AdvanceAuthentication after
        /// each reply arrives.
        /// </summary>
        private Response Response
        {
            get { return m_response; }
            set
            {
                lock (m_lock)
                {
                    m_response = value;
                }
            }
        }

        /// <summary>
        /// When set, this replaces AgentSettings.CloudPollingInterval as the wait between polls in
        /// AdvanceAuthentication; null falls back to that setting.
        /// </summary>
        public TimeSpan? CloudPollingInterval { get; set; }

        /// <summary>
        /// Supplies the HttpClient and the host that every request URL is built from. The second
        /// startauthentication post rebuilds its URL from Tenant after Redirect has been called.
        /// </summary>
        internal interface IHttpClientProvider
        {
            HttpClient Client { get; }
            string Tenant { get; }
            void Redirect(string newTenant);
        }

        private ManualResetEventSlim m_mres;
        private IHttpClientProvider m_provider;
        private bool m_disposed;
        private object m_lock = new object();
        private Exception m_exception;
        private Response m_response;

        public CloudWebLoginService(IHttpClientProvider provider, string userUpn)
        {
            m_provider = provider;
            UserUpn = userUpn;
        }

        public Response StartChallenge(ICisUser user = null, CancellationTokenSource source = null)
        {
            return SendRequest<Response>(() =>
            {
                StartAuthentication post = new StartAuthentication { Version = "1.0", User = UserUpn };
                ChallengeResponse c = SendHttpPostRequest<ChallengeResponse>($"https://{m_provider.Tenant}/security/startauthentication", new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json"));
                // A non-empty pod FQDN sends the same request once more, to that pod; the session
                // and tenant ids are then taken from the second reply, not the first.
                if (!String.IsNullOrEmpty(c.Result.PodFqdn))
                {
                    m_provider.Redirect(c.Result.PodFqdn);
                    c = SendHttpPostRequest<ChallengeResponse>($"https://{m_provider.Tenant}/security/startauthentication", new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json"));
                }
                // These ids are copied into every later AdvanceAuthentication post, so
                // StartChallenge has to run first on this instance.
                CurrentSessionId = c.Result.SessionId;
                CurrentTenantId = c.Result.TenantId;
                Response = c;
            }, 
            source);
        }

        public Response AdvanceAuthentication(string mechanismName, AdvanceAuthentication post, CancellationTokenSource source)
        {
            // A source is required because polling waits on its token's wait handle and checks it
            // for cancellation.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            Response response;
            bool sendAgain;
            do
            {
                sendAgain = false;
                response = SendRequest<Response>(() =>
                {
                    // The post object belongs to the caller and is changed in place: the ids are
                    // set here, and Action becomes Poll after a pending reply and stays that way
                    // after return.
                    post.SessionId = CurrentSessionId;
                    post.TenantId = CurrentTenantId;
                    Response = SendHttpPostRequest<AuthenticationResponse>($"https://{m_provider.Tenant}/security/advanceauthentication", new StringContent(JsonConvert.SerializeObject(post), Encoding.UTF8, "application/json"));
                }, source);

                // Only a successful reply whose summary is OobPending repeats the request. With a
                // 5-second interval, each round waits up to 5 s, returns early if the token is
                // cancelled, and then the last pending reply is returned.
                if (response is AuthenticationResponse isp && isp.Success && isp.Result.Summary == "OobPending")
                {
                    post.Action = "Poll";
                    source.Token.WaitHandle.WaitOne(CloudPollingInterval ?? AgentSettings.CloudPollingInterval);
                    sendAgain = !source.IsCancellationRequested;
                }
            } while (sendAgain);

            return response;
        }

        /// <summary>
        /// These ICisService diagnostics are not offered by the web-login service; each of the four
        /// throws NotSupportedException.
        /// </summary>
        public DiagnosticsData.Response CheckIdentityCertificate(bool forceCheckConnector, bool ignoreIwaCertError, bool ignoreCloudCertError, ICisUser user)
        {
            throw new NotSupportedException();
        }

        public DiagnosticsData.Response CheckIdentityConnection(bool ignoreIwaCertError, ICisUser user)
        {
            throw new NotSupportedException();
        }

        public DiagnosticsData.Response CheckRolePermission(ICisUser user)
        {
            throw new NotSupportedException();
        }

        public DiagnosticsData.Response CheckConnector(String iwaHostName, ICisUser user)
        {
            throw new NotSupportedException();
        }

        ~CloudWebLoginService()
        {
            // The finalizer should not reference other finalizable objects
            // Do not provide Dispose going through the finalizer thread since the
            // finalizer thread is shared across all .NET finalizable objects
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // No need for the Garbage Collector to call the finalizer
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose releases the event. The finalizer passes false and just marks
        /// the instance disposed, and repeat calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            if (disposing)
            {
                DisposeEventIfPossible(m_mres);
                m_mres = null;
            }

            m_disposed = true;
        }

        /// <summary>
        /// Blocks on the async POST and throws HttpRequestException for a non-success status. It
        /// logs the parsed reply together with its URL. A body that fails to deserialize yields
        /// default(T) instead of an exception.
        /// </summary>
        private T SendHttpPostRequest<T>(string url, HttpContent postContent) where T : Response
        {
            using (HttpResponseMessage resp = m_provider.Client.PostAsync(url, postContent).GetAwaiter().GetResult())
            {
                resp.EnsureSuccessStatusCode();

                String str = resp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                try
                {
                    T r = JsonConvert.DeserializeObject<T>(str);
                    Cfw.Log.Verbose("reply on request {1}: {0}", r, url);
                    return r;
                }
                catch
                {
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Logs instead of throwing; a null event raises NullReferenceException, which this catch
        /// handles as well.
        /// </summary>
        private void DisposeEventIfPossible(ManualResetEventSlim mres)
        {
            try
            {
                mres.Dispose();
            }
            catch (Exception eX)
            {
                Cfw.Log.Verbose("Failed to dispose the event. Reason: {0}", eX);
            }
        }

        private void SetEventIfPossible(ManualResetEventSlim mres)
        {
            try
            {
                mres.Set();
            }
            catch (Exception eX)
            {
                Cfw.Log.Verbose("Failed to set the event state. Reason: {0}", eX);
            }
        }
    }
}
