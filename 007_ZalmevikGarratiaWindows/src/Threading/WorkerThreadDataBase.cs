using System.Threading;

namespace Zalmevik.Garratia.Windows.Threading
{
	/// <summary>
	/// Base of the data shared between a worker thread and the UI thread: a reader/writer lock
	/// taken with "using (ReadLock)" / "using (WriteLock)". A lock not obtained within the
	/// timeout throws ApplicationException.
	/// </summary>
	public class WorkerThreadData
	{
		private const int LOCK_TIMEOUT = 10000;

		private readonly ReaderWriterLock m_rwl = new ReaderWriterLock();

		protected ReadLock ReadLock
		{
			get { return new ReadLock(m_rwl, LOCK_TIMEOUT); }
		}

		protected WriteLock WriteLock
		{
			get { return new WriteLock(m_rwl, LOCK_TIMEOUT); }
		}
	}
}
