using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;

namespace Zalmevik.DirectAuthorize.Mfa
{
    internal partial class CloudWebLoginService
    {
        /// <summary>
        /// Runs the request on a worker thread; the request leaves its answer in Response. Waits
        /// until it ends, or until the source is cancelled (OperationCanceledException). An
        /// exception of the request is rethrown here.
        /// </summary>
        private T SendRequest<T>(Action request, CancellationTokenSource source) where T : Response
        {
            ManualResetEventSlim mres;
            lock (m_lock)
            {
                if (m_mres != null)
                    DisposeEventIfPossible(m_mres);
                m_mres = mres = new ManualResetEventSlim(false);
                m_response = null;
                m_exception = null;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    request();
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
                finally
                {
                    SetEventIfPossible(mres);
                }
            });

            if (source == null)
                mres.Wait();
            else if (WaitHandle.WaitAny(new[] { mres.WaitHandle, source.Token.WaitHandle }) != 0 && !mres.IsSet)
                throw new OperationCanceledException(source.Token);

            if (Exception != null)
                ExceptionDispatchInfo.Capture(Exception).Throw();
            return Response as T;
        }
    }
}
