using System;
using System.Diagnostics;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Writes debug strings the way OutputDebugString does: into the "&lt;name&gt;_BUFFER" shared
    /// memory, guarded by the "&lt;name&gt;_BUFFER_READY" and "&lt;name&gt;_DATA_READY" events. When no
    /// viewer has created them the string is dropped.
    /// </summary>
    public class SharedMemoryWriter
    {
        private const int BufferSize = 4096;
        private const int ReadyTimeout = 100;
        private readonly string m_name;
        private readonly object m_lock = new object();

        public SharedMemoryWriter(string name)
        {
            m_name = name;
        }

        public void WriteDebugString(string message)
        {
            lock (m_lock)
            {
                try
                {
                    using (EventWaitHandle bufferReady = EventWaitHandle.OpenExisting(m_name + "_BUFFER_READY"))
                    using (EventWaitHandle dataReady = EventWaitHandle.OpenExisting(m_name + "_DATA_READY"))
                    using (MemoryMappedFile buffer = MemoryMappedFile.OpenExisting(m_name + "_BUFFER", MemoryMappedFileRights.ReadWrite))
                    using (MemoryMappedViewAccessor view = buffer.CreateViewAccessor(0, BufferSize))
                    {
                        if (!bufferReady.WaitOne(ReadyTimeout))
                        {
                            return;
                        }
                        byte[] text = Encoding.Default.GetBytes(message ?? string.Empty);
                        int length = Math.Min(text.Length, BufferSize - sizeof(int) - 1);
                        view.Write(0, Process.GetCurrentProcess().Id);
                        view.WriteArray(sizeof(int), text, 0, length);
                        view.Write(sizeof(int) + length, (byte)0);
                        dataReady.Set();
                    }
                }
                catch (Exception e)
                {
                    // No debug viewer is running.
                    ZalmevikException.RethrowTerminationException(e);
                }
            }
        }
    }
}
