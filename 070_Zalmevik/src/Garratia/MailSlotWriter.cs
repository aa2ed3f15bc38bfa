using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Text;

namespace Zalmevik.Garratia
{
	/// <summary>
	/// This is a helper class provides interface to write message to Mailslot.
	/// </summary>
	public class MailSlotWriter
	{
		private string m_mailSlotName;
		private object m_mutex = new object();	// To sync the action of write/Connect, it is possible that two threads work on this instance
		private System.IO.FileStream m_mailSlot;
		private bool m_connected;

		// Open and get the mailslot handle, it is the kernel32 API defined in win32.
		[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		static extern SafeFileHandle CreateFile
			(	string fileName,
				[MarshalAs(UnmanagedType.U4)] FileAccess fileAccess,
				[MarshalAs(UnmanagedType.U4)] FileShare fileShare,
				int securityAttributes,
				[MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
				int flags,
				IntPtr template
			);

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="mailSlotName">unique name identify the mailslot</param>
		public MailSlotWriter(string mailSlotName)
		{
			m_mailSlotName = mailSlotName;
		}

		#region Public Methods
		/// <summary>
		/// Write the message to mailslot
		/// </summary>
		/// <param name="message"></param>
		public void Write(string message)
		{
			// One byte per char, so output length equals message length; ASCII maps any non-ASCII
			// char to '?'. A null message throws before the lock is taken.
			byte[] output = new byte[message.Length];
			System.Text.Encoding.ASCII.GetBytes(message, 0, message.Length, output, 0);
			Write(output);
		}

		/// <summary>
		/// Write raw bytes to mailslot
		/// </summary>
		/// <param name="data"></param>
		public void Write(byte[] data)
		{
			// Connect replaces m_mailSlot, so a write on another thread must not run against the
			// stream being closed.
			lock (this.m_mutex)
			{
				// If connection not exist, then create a mailslot and get the file stream for writting
				if (!this.m_connected)
				{
					Connect();
				}
				// The mailslot may break during the below operations, so to have this class
				// as robust as possible, put some try/catch here and reconnect on failure
                try
                {
					m_mailSlot.Write(data, 0, data.Length);
                }
                catch ( System.IO.IOException )
                {
					// Client restart the mailslot connection then
					Connect();
					// Only one reconnect is tried; if it fails too, the exception propagates to
					// the caller.
					m_mailSlot.Write(data, 0, data.Length);
				}
                try
                {
					m_mailSlot.Flush();
                }
                catch ( System.IO.IOException )
                {
					// Client restart the mailslot connection then
					Connect();
					// The whole message is written again after reconnecting, since bytes buffered
					// in the broken stream are lost with it.
					m_mailSlot.Write(data, 0, data.Length);
					m_mailSlot.Flush();
                }
			}
		}
		#endregion

		#region Private Method
		/// <summary>
		/// Create the mailslot in windows term (which is even not existing after creation if nobody reads), then open
		/// it with file stream for writing.
		/// </summary>
		private void Connect()
		{
			// Cleared first so that if CreateFile fails below, the next Write tries Connect again
			// instead of using the closed stream.
			m_connected = false;

			// With above catch, it is possible that previous stream was broken, so close it first
			if (m_mailSlot != null)
			{
                // Close errors are swallowed because the old stream is being discarded anyway;
                // only opening the new handle may throw.
                try
                {
					m_mailSlot.Close();
                }
                catch 
                {
				}
			}

			string fileName = @"\\.\mailslot\" + m_mailSlotName;

			// Open the file for write only
			SafeFileHandle safeFileHandle = CreateFile(fileName, FileAccess.Write, FileShare.ReadWrite, 0, FileMode.Open, 0, IntPtr.Zero);
			// An invalid handle means nobody has created the slot on the reader side; the
			// IOException reaches the caller of Write.
			if (safeFileHandle.IsInvalid)
				throw new IOException(SafeFormat.Format("Mailslot '{0}' not found", new object[] { fileName }));

			m_mailSlot = new FileStream(safeFileHandle, FileAccess.Write);
			m_connected = true;
		}
		#endregion
	}
}
