/*
 * Drives one interactive MFA exchange for a session through an AlternativeMfaSourceDialogProvider.
 * Initialize starts the exchange, and GetResponse is then called repeatedly until the server
 * reports Success or Failure. The provider and the authenticator share one
 * CancellationTokenSource, which the provider cancels when the user backs out. A null result from
 * either call is treated as cancellation.
 */
using Zalmevik.Garratia;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    /// <summary>
    /// This is base class for authenticator. User can use this to create different authenticator. User need to create
    /// uplevel authenticator based on this base class.
    /// </summary>
    public class AlternativeMFASourceAuthenticator : IDisposable
    {
        public AlternativeMfaSourceDialogProvider Provider { get; private set; }

        /// <summary>
        /// This source is passed into every provider call for the life of this object. A
        /// CancellationTokenSource cannot be reset, so once it is cancelled it stays cancelled for
        /// any later Authenticate call.
        /// </summary>
        CancellationTokenSource m_source = new CancellationTokenSource();

        bool m_disposed = false;

        public AlternativeMFASourceAuthenticator(AlternativeMfaSourceDialogProvider provider)
        {
            Provider = provider;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed) { return; }

            if (disposing)
            {
            }

            m_disposed = true;
        }

        /// <summary>
        /// Returns true on Success, and false on Failure after showing the error. On cancellation
        /// or any other exception it returns false, unless throwException is true, in which case
        /// the exception is rethrown.
        /// </summary>
        public bool Authenticate(string sessionId, bool throwException = true)
        {
            try
            {
                Log.Verbose("Authentication on session {0}", sessionId);

                AuthenticationResult result = Provider.Initialize(m_source, sessionId);

                while (true)
                {
                    if (result == null)
                    {
                        Log.Verbose("Authentication is cancelled on session {0}", sessionId);

                        throw new TaskCanceledException();
                    }
                    else if (result.Result == ChallengeResult.Success)
                    {
                        Log.Verbose("Authentication success on session {0}", sessionId);
                        return true;
                    }
                    else if(result.Result == ChallengeResult.Failure)
                    {
                        Log.Verbose("Authentication failure on session {0}", sessionId);
                        Provider.DisplayError(result.ErrorMessage);
                        return false;
                    }

                    // Any result other than Success or Failure means more challenges follow. A
                    // null from GetResponse ends the loop through the cancellation branch above.
                    result = Provider.GetResponse(m_source);
                }
            }
            catch (TaskCanceledException)
            {
                // Only logs the mismatch; the handling below is the same either way.
                if (m_source.IsCancellationRequested == false)
                {
                    Log.Verbose("Task cancelled exception caught, but source does not have cancellation requested in source.");
                }
                if (throwException)
                    throw;
            }
            catch (Exception)
            {
                if (throwException)
                    throw;
            }

            return false;
        }
    }
}
