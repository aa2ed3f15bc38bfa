/*
 * Configures retries for SSH operations: the constructor passes the count and backoff bounds to
 * the base policy, turns on FastFirstRetry and logs each retry through a session-scoped logger.
 * The nested strategy decides what is retryable: an SshTransientException, or an
 * AggregateException whose first inner exception is an InvalidOperationException. Every other
 * exception is not retried.
 */
using System;
using System.Linq;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Interfaces;
using Zalmevik.Dravonex.Helpers.Log4net;
using log4net;

namespace Zalmevik.Server.SSH
{
    internal class SshRetryPolicy : RetryPolicy<SshRetryPolicy.SshTransientErrorDetectionStrategy>
    {
        internal SshRetryPolicy(int retryCount, TimeSpan minBackoff, TimeSpan maxBackoff, TimeSpan deltaBackoff,
            string sessionId) : base(retryCount, minBackoff, maxBackoff, deltaBackoff)
        {
            m_logger = SessionLogger.GetSessionLogger("SshRetryPolicy", sessionId);
            FastFirstRetry = true;
            RetryOccurred += OnRetryOccured;
        }

        private void OnRetryOccured(int retryCount, Exception lastException, TimeSpan delay)
        {
            // The delay is logged in milliseconds together with the full exception.
            m_logger.WarnFormat("SSH retry occurred. Retry count: {0}, delay: {1}, exception: {2}", retryCount,
                delay.TotalMilliseconds, lastException);
        }

        private readonly SessionLogger m_logger;
        /// <summary>
        /// Static because the nested strategy has no session id to build a session logger from.
        /// </summary>
        private static readonly ILog s_logger = LogManager.GetLogger("SshRetryPolicy");

        #region Nested type: SshTransientErrorDetectionStrategy

        internal class SshTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
        {
            #region ITransientErrorDetectionStrategy Members

            public bool IsTransient(Exception ex)
            {
                bool transient = false;
                if (ex is SshTransientException)
                {
                    transient = true;
                }
                else
                {
                    AggregateException aggregate = ex as AggregateException;
                    // Only the first inner exception is examined, so an InvalidOperationException
                    // later in the list does not make the error transient.
                    if (aggregate != null && aggregate.InnerExceptions.First() is InvalidOperationException)
                    {
                        transient = true;
                    }
                }

                if (transient)
                {
                    s_logger.DebugFormat("Detected transient exception: {0}", ex);
                }

                return transient;
            }

            #endregion
        }

        #endregion
    }
}
