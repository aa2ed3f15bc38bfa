/*
 * Holds the callback and state object of an asynchronous operation behind IAsyncResult. The state,
 * the callback and the settable CompletedSynchronously flag work, but AsyncWaitHandle and
 * IsCompleted throw NotSupportedException, so completion cannot be waited on or polled through
 * this object.
 */
using System;
using System.Threading;

namespace Zalmevik.Garratia
{
	public class AsyncResult : IAsyncResult
	{
		bool m_completedSynchronously;
		object m_state;
		bool m_completedSync;
		AsyncCallback m_asyncCallback;
		
		public AsyncResult(AsyncCallback asyncCallback, object state)
		{
			m_state = state;
			m_asyncCallback = asyncCallback;
		}
		
		public object AsyncState
		{
			get { return m_state; }
		}
		public WaitHandle AsyncWaitHandle
		{
			get { throw new NotSupportedException(); }
		}
		public bool CompletedSynchronously
		{
			get { return m_completedSynchronously; }
			set { m_completedSynchronously = value; }
		}
		public bool IsCompleted
		{
			get { throw new NotSupportedException(); }
		}
		public AsyncCallback AsyncCallback
		{
			get { return m_asyncCallback; }
		}
	}
}
