using System.Threading;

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
	}

	/// <summary>
	/// Invoked with the new status on each state transition.
	/// </summary>
	public delegate void StatusCallback(WorkerThreadStatusCode status);
}
