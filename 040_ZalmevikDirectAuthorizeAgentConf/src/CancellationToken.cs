/*
 * Adapts a BackgroundWorker to ICancellationToken, so code that polls the token sees the worker's
 * pending cancellation and can stop by throwing OperationCanceledException.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Config
{
    internal class CancellationToken: ICancellationToken
    {
        private readonly BackgroundWorker m_worker;
        public CancellationToken(BackgroundWorker worker)
        {
            m_worker = worker;
        }
        /// <summary>
        /// A null worker never reports cancellation, so the token can be built without one.
        /// </summary>
        public bool CancellationRequested => m_worker != null && m_worker.CancellationPending;

        public void ThrowIfCancellationRequested()
        {
            if (CancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }
    }
}
