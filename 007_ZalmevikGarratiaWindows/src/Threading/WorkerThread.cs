using System.Threading;
using Zalmevik.Garratia;

namespace Zalmevik.Garratia.Windows.Threading
{
	/// <summary>
	/// Unstarted is 0, so a default-initialised status reads as not started.
	/// </summary>
	public enum WorkerThreadStatusCode
	{
		Unstarted = 0,		// Thread start not called
		Pending,			// Thread start called, but not yet started
		Start,				// Thread is processing its start callback
		Running,			// Thread is processing its run callback
		Stopped,			// Thread is stopped
		Aborted,			// Thread was aborted
		Finish,				// Thread is processing its finish callback
		Error,				// Thread ended with error
		Starting = Start,
		Loading = Running,
		Complete = Finish,
		Exception = Error,
	}

	/// <summary>
	/// Invoked with the new status on each state transition.
	/// </summary>
	public delegate void StatusCallback(WorkerThreadStatusCode status);

	/// <summary>
	/// A background job whose status goes to the listening controls: Pending when started, Start
	/// when its thread begins, Running while Run works, then Finish, or Error with the exception
	/// in Status.LastError, or Aborted when terminated.
	/// </summary>
	public abstract class WorkerThread
	{
		private readonly WorkerThreadStatus m_status = new WorkerThreadStatus();
		private readonly WorkerThreadListeners m_listeners = new WorkerThreadListeners();
		private Thread m_thread;
		private int m_lastNotify;

		public abstract string Name { get; }

		public abstract void Run();

		public WorkerThreadStatus Status
		{
			get { return m_status; }
		}

		public WorkerThreadListeners Listeners
		{
			get { return m_listeners; }
		}

		public void Start()
		{
			m_status.Code = WorkerThreadStatusCode.Pending;
			// The name prefix is what MessageBox uses to refuse dialogs on worker threads.
			m_thread = new Thread(ThreadProc) { Name = "Zalmevik worker thread: " + Name, IsBackground = true };
			m_thread.Start();
		}

		private void ThreadProc()
		{
			try
			{
				m_status.Code = WorkerThreadStatusCode.Start;
				FireStatusCallback();
				m_status.Code = WorkerThreadStatusCode.Running;
				Run();
				m_status.Code = WorkerThreadStatusCode.Finish;
			}
			catch (ThreadAbortException)
			{
				m_status.Code = WorkerThreadStatusCode.Aborted;
				Thread.ResetAbort();
			}
			catch (System.Exception e)
			{
				Log.Error("Worker thread '{0}' failed", Name, e);
				m_status.LastError = e;
				m_status.Code = WorkerThreadStatusCode.Error;
			}
			FireStatusCallback();
		}

		/// <summary>
		/// Posts the current status to the listeners.
		/// </summary>
		protected void FireStatusCallback()
		{
			m_lastNotify = System.Environment.TickCount;
			m_listeners.FireStatusCallback(m_status.Code);
		}

		/// <summary>
		/// Posts the current status unless one was posted less than interval milliseconds ago.
		/// </summary>
		protected void FireStatusCallback(int interval)
		{
			if (unchecked(System.Environment.TickCount - m_lastNotify) >= interval)
			{
				FireStatusCallback();
			}
		}

		public bool IsTerminated()
		{
			return m_thread == null || !m_thread.IsAlive;
		}

		/// <summary>
		/// Waits up to timeout milliseconds for the thread to end, then aborts it.
		/// </summary>
		public void Terminate(int timeout)
		{
			if (m_thread != null && !m_thread.Join(timeout))
			{
				m_thread.Abort();
				m_thread.Join(timeout);
			}
		}
	}
}
