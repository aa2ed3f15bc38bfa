/*
 * Declares the handler signature for events that report progress through ProgressEventArgs.
 */
using System.Windows.Forms;
using Zalmevik.Garratia.Windows.Threading;

namespace Zalmevik.Garratia.Windows.Wizard
{
	public delegate void ProgressEventHandler(object sender, ProgressEventArgs args);
}
