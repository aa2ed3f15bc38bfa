using System;

namespace Zalmevik.Proxy.NetIO
{
	/// <summary>
	/// The event arguments of FileTransferProgressEvent.
	/// </summary>
	public class FileProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Source file name.
		/// </summary>
		public string SourceFile;

		/// <summary>
		/// Destination file name.
		/// </summary>
		public string DestFile;

		/// <summary>
		/// The percentage of the progress
		/// </summary>
		public int Percent;
	}
}
