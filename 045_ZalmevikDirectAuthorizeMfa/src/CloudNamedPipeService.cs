/*
 * Drives cloud authentication on behalf of a user by calling the agent client's
 * StartAuthentication and AdvanceAuthentication under the fixed name "DirectAuthorizeUser" and
 * identifier Id. Each worker call stores either the reply or the caught exception in shared fields
 * and then signals m_mres. The signal is raised in a finally block, so a waiter is released on
 * failure as well as on success. AdvanceAuthentication keeps re-sending while the cloud reports an
 * out-of-band step as pending, pausing CloudPollingInterval between attempts until the caller
 * cancels. The diagnostic members of ICisService throw NotSupportedException.
 */
using System;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using static Zalmevik.DirectAuthorize.Agent.Common.RestPost;
using Zalmevik.DirectAuthorize.Agent.Client;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    ///  Cloud named pipe service
    /// </summary>
    public partial class CloudNamedPipeService : ICisService, IDisposable
    {
        /// <summary>
        /// Identifies this authentication session to the agent on every start and advance call.
        /// </summary>
        private string Id;
        /// <summary>
        /// Serializes writes to the reply and exception fields, which are written by the worker
        /// delegates and read by the requester.
        /// </summary>
        private object m_lock = new object();
        private Response m_response;
        private ManualResetEventSlim m_mres;
        private Exception m_exception;

        private Response Response
        {
            get
            {
                return m_response;
            }
            set
            {
                lock (m_lock)
                {
                    m_response = value;
                }
            }
        }

        private Exception Exception
        {
            get
            {
                return m_exception;
            }
            set
            {
                lock (m_lock)
                {
                    m_exception = value;
                }
            }
        }

        /// <summary>
        /// Without an explicit source, polling intervals and other settings come from the
        /// agent-wide AgentCloudSettings.
        /// </summary>
        public CloudNamedPipeService(string id) : this(id, new AgentCloudSettings())
        {
        }

        public CloudNamedPipeService(string id, ICisSettingSource settingsSource)
        {
            Id = id;
            Settings = settingsSource;
        }

        private ICisSettingSource Settings;
        private bool m_disposed;

        ~CloudNamedPipeService()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by m_disposed so repeated Dispose calls are harmless. The event is released only
        /// on the explicit Dispose path, not from the finalizer, where it may already have been
        /// finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {

                    DisposeEventIfPossible(m_mres);
                    m_mres = null;
                }

                m_disposed = true;
            }
        }

        public Response StartChallenge(ICisUser user = null, CancellationTokenSource source = null)
        {
            // A cancellation source is required; calling without one throws instead of falling
            // back to a default.
            if (source == null) throw new NotImplementedException();
            return SendRequest<Response>(() => GetChallenge(), source);
        }

        private void GetChallenge()
        {
            try
            {
                Response = Agent.Client.Client.StartAuthentication(Id, "DirectAuthorizeUser");

            }
            catch (Exception ex)
            {
                Exception = ex;
            }
            finally
            {
                // Signalling in finally releases the waiter whether the reply or an exception was
                // stored.
                SetEventIfPossible(m_mres);
            }
        }

        private void AdvanceAuthentication(AdvanceAuthentication post, string mechanismName)
        {
            try

            {
                Response = Agent.Client.Client.AdvanceAuthentication(Id, mechanismName, post, "DirectAuthorizeUser");
                // The early return still runs the finally block, so the event is set on success
                // too.
                return;

            }
            catch (Exception ex)
            {
                Exception = ex;
            }
            finally
            {
                SetEventIfPossible(m_mres);
            }
        }

        /// <summary>
        /// Any failure, including a NullReferenceException when the event was never created, is
        /// logged and swallowed so Dispose cannot throw.
        /// </summary>
        private void DisposeEventIfPossible(ManualResetEventSlim mres)
        {
            try
            {
                mres.Dispose();
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to dispose the event. Reason: {0}", e);
            }
        }

        private void SetEventIfPossible(ManualResetEventSlim mres)
        {
            try
            {
                mres.Set();
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to set the event state. Reason: {0}", e);
            }
        }

        public Response AdvanceAuthentication(string mechanismName, AdvanceAuthentication post, CancellationTokenSource source = null)
        {
            // The source is mandatory because its token both interrupts the polling wait and
            // decides whether polling goes on.
            if (source == null) throw new NotImplementedException();
            Response response = null;
            bool stop = false;
            do
            {
                stop = false;
                response = SendRequest<Response>(() => AdvanceAuthentication(post, mechanismName), null);


                // Only a successful AuthenticationResponse whose summary is "OobPending" triggers
                // another round; any other reply, null or failure ends the loop and is returned as
                // is.
                if (response != null && response is AuthenticationResponse && ((AuthenticationResponse)response).Success && ((AuthenticationResponse)response).Result.Summary == "OobPending")
                {
                    // Later rounds send the same post object with its action switched to "Poll"
                    // instead of repeating the original action.
                    post.Action = "Poll";
                    source.Token.WaitHandle.WaitOne(this.Settings.CloudPollingInterval);
                    // The loop repeats while this flag is true, that is, while cancellation has
                    // not been requested. With a 3 s interval and cancellation at 7 s, the request
                    // is sent at 0, 3 and 6 s; the wait then returns at 7 s and the last
                    // "OobPending" reply is returned.
                    stop = !source.IsCancellationRequested;
                }

            } while (stop);

            return response;
        }

        /// <summary>
        /// These diagnostic checks are not available through this service; each one throws.
        /// </summary>
        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckIdentityCertificate(bool forceCheckConnector, bool ignoreIwaCertError, bool ignoreCloudCertError, ICisUser user)
        {
            throw new NotSupportedException("This API should not be called");
        }

        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckIdentityConnection(bool ignoreIwaCertError, ICisUser user)
        {
            throw new NotSupportedException("This API should not be called");
        }

        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckRolePermission(ICisUser user)
        {
            throw new NotSupportedException("This API should not be called");
        }

        public Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData.Response CheckConnector(string iwaHostName, ICisUser user)
        {
            throw new NotSupportedException("This API should not be called");
        }

    }
}
