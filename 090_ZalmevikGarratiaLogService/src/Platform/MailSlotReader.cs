using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Zalmevik.Platform.IO
{
    /// <summary>
    /// The reading end of a Win32 mailslot (\\.\mailslot\NAME): the slot exists while this
    /// object is open, and each Read returns one whole message.
    /// </summary>
    public sealed class MailSlotReader : IDisposable
    {
        private const int MAILSLOT_NO_MESSAGE = -1;
        private const int MAX_MESSAGE_SIZE = 0;
        private readonly SafeFileHandle m_handle;
        private readonly string m_name;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateMailslot(string name, int maxMessageSize, int readTimeout, IntPtr securityAttributes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetMailslotInfo(SafeFileHandle mailslot, IntPtr maxMessageSize, out int nextSize, out int messageCount, IntPtr readTimeout);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ReadFile(SafeFileHandle file, byte[] buffer, int toRead, out int read, IntPtr overlapped);

        /// <summary>
        /// Creates the mailslot; a Read waits at most readTimeout milliseconds for a message.
        /// </summary>
        public MailSlotReader(string name, int readTimeout)
        {
            m_name = name;
            m_handle = CreateMailslot(@"\\.\mailslot\" + name, MAX_MESSAGE_SIZE, readTimeout, IntPtr.Zero);
            if (m_handle.IsInvalid)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "CreateMailslot " + name);
            }
        }

        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// The next message, or null when none came within the read timeout.
        /// </summary>
        public byte[] Read()
        {
            int nextSize, count;
            if (!GetMailslotInfo(m_handle, IntPtr.Zero, out nextSize, out count, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "GetMailslotInfo " + m_name);
            }
            if (nextSize == MAILSLOT_NO_MESSAGE)
            {
                // Block for the read timeout until one arrives.
                byte[] probe = new byte[0x10000];
                int read;
                if (!ReadFile(m_handle, probe, probe.Length, out read, IntPtr.Zero))
                {
                    return null;
                }
                Array.Resize(ref probe, read);
                return probe;
            }
            byte[] message = new byte[nextSize];
            int bytes;
            if (!ReadFile(m_handle, message, nextSize, out bytes, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "ReadFile " + m_name);
            }
            return message;
        }

        public void Dispose()
        {
            m_handle.Dispose();
        }
    }
}
