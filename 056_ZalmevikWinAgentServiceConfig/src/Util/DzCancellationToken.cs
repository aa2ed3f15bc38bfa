using System;
using System.ComponentModel;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.WinAgent.ServiceConfig.Util
{
    /// <summary>
    /// Hands a background worker's cancel request on to the zone operations as a cancellation token.
    /// </summary>
    public class DzCancellationToken : ICancellationToken
    {
        private readonly BackgroundWorker m_worker;

        public DzCancellationToken(BackgroundWorker worker)
        {
            m_worker = worker;
        }

        public void ThrowIfCancellationRequested()
        {
            if (m_worker.CancellationPending)
            {
                throw new OperationCanceledException();
            }
        }
    }
}
