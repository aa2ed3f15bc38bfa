using System;
using System.Collections.Generic;
using System.IO;

namespace Zalmevik.Garratia.Vegas.Common
{
    /// <summary>
    /// A first-in first-out queue of messages kept in a spool file, so they survive a restart.
    /// The file "&lt;session guid&gt;.dbq" holds: the offset of the head message (Int64), the
    /// descriptor (Int32 length and bytes), then each message (Int32 length and bytes).
    /// First mode takes new messages; ReadOnly only gives out the ones there are.
    /// </summary>
    public class DBQ_Manager : IDisposable
    {
        public const string FILE_EXTENSION = ".dbq";
        private const int HEAD_FIELD = sizeof(long);

        private readonly object m_lock = new object();
        private readonly string m_path;
        private readonly Guid m_sessionGuid;
        private FileStream m_file;
        private DBQ_FIFO_MODE m_mode;

        /// <summary>
        /// Opens (ReadOnly) or creates (First) the queue of the file set; the set holds one file
        /// name with its path.
        /// </summary>
        public DBQ_Manager(SortedList<string, string> spoolFileSet, DBQ_FIFO_MODE mode)
        {
            m_path = spoolFileSet.Values[0];
            m_sessionGuid = new Guid(Path.GetFileNameWithoutExtension(m_path));
            m_mode = mode;
            m_file = new FileStream(m_path, mode == DBQ_FIFO_MODE.First ? FileMode.OpenOrCreate : FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        /// <summary>
        /// The spool file sets found in the folder, one per queue.
        /// </summary>
        public static List<SortedList<string, string>> GetFiles(string directory)
        {
            List<SortedList<string, string>> sets = new List<SortedList<string, string>>();
            foreach (string path in Directory.GetFiles(directory, "*" + FILE_EXTENSION))
            {
                Guid guid;
                if (Guid.TryParse(Path.GetFileNameWithoutExtension(path), out guid))
                {
                    SortedList<string, string> set = new SortedList<string, string>();
                    set.Add(Path.GetFileName(path), path);
                    sets.Add(set);
                }
            }
            return sets;
        }

        public Guid SessionGuid
        {
            get { return m_sessionGuid; }
        }

        public DBQ_FIFO_MODE Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        private BinaryReader Reader
        {
            get { return new BinaryReader(m_file); }
        }

        private long Head
        {
            get
            {
                m_file.Position = 0;
                return Reader.ReadInt64();
            }
            set
            {
                m_file.Position = 0;
                m_file.Write(BitConverter.GetBytes(value), 0, HEAD_FIELD);
                m_file.Flush(true);
            }
        }

        public byte[] GetDescriptor()
        {
            lock (m_lock)
            {
                m_file.Position = HEAD_FIELD;
                return Reader.ReadBytes(Reader.ReadInt32());
            }
        }

        /// <summary>
        /// Writes the descriptor of a new, empty queue file.
        /// </summary>
        public void PutDescriptor(string fileName, byte[] descriptor)
        {
            lock (m_lock)
            {
                m_file.SetLength(0);
                m_file.Write(BitConverter.GetBytes((long)(HEAD_FIELD + sizeof(int) + descriptor.Length)), 0, HEAD_FIELD);
                m_file.Write(BitConverter.GetBytes(descriptor.Length), 0, sizeof(int));
                m_file.Write(descriptor, 0, descriptor.Length);
                m_file.Flush(true);
            }
        }

        /// <summary>
        /// Replaces the descriptor, keeping the queued messages.
        /// </summary>
        public void PutDescriptor(byte[] descriptor)
        {
            lock (m_lock)
            {
                long head = Head;
                m_file.Position = head;
                byte[] messages = new byte[m_file.Length - head];
                m_file.Read(messages, 0, messages.Length);
                PutDescriptor(Path.GetFileName(m_path), descriptor);
                m_file.Position = m_file.Length;
                m_file.Write(messages, 0, messages.Length);
                m_file.Flush(true);
            }
        }

        public bool IsEmpty
        {
            get
            {
                lock (m_lock)
                {
                    return Head >= m_file.Length;
                }
            }
        }

        public int Count
        {
            get
            {
                lock (m_lock)
                {
                    int count = 0;
                    long position = Head;
                    while (position + sizeof(int) <= m_file.Length)
                    {
                        m_file.Position = position;
                        position += sizeof(int) + Reader.ReadInt32();
                        count++;
                    }
                    return count;
                }
            }
        }

        public void Enqueue(byte[] message)
        {
            lock (m_lock)
            {
                if (m_mode == DBQ_FIFO_MODE.ReadOnly)
                {
                    throw new InvalidOperationException("The spool queue is read-only");
                }
                m_file.Position = m_file.Length;
                m_file.Write(BitConverter.GetBytes(message.Length), 0, sizeof(int));
                m_file.Write(message, 0, message.Length);
                m_file.Flush(true);
            }
        }

        /// <summary>
        /// The oldest message, left in the queue; null when the queue is empty.
        /// </summary>
        public byte[] GetHead()
        {
            lock (m_lock)
            {
                long head = Head;
                if (head >= m_file.Length)
                {
                    return null;
                }
                m_file.Position = head;
                int length = Reader.ReadInt32();
                if (length < 0 || head + sizeof(int) + length > m_file.Length)
                {
                    return new byte[0];
                }
                return Reader.ReadBytes(length);
            }
        }

        /// <summary>
        /// Removes the oldest message.
        /// </summary>
        public void Dequeue()
        {
            lock (m_lock)
            {
                long head = Head;
                if (head < m_file.Length)
                {
                    m_file.Position = head;
                    Head = Math.Min(m_file.Length, head + sizeof(int) + Reader.ReadInt32());
                }
            }
        }

        /// <summary>
        /// Drops the head message of a damaged file; when its length cannot be trusted, the rest
        /// of the file goes with it.
        /// </summary>
        public void DequeueCorruptOne()
        {
            lock (m_lock)
            {
                long head = Head;
                m_file.Position = head;
                int length = head + sizeof(int) <= m_file.Length ? Reader.ReadInt32() : -1;
                Head = (length <= 0 || head + sizeof(int) + length > m_file.Length) ? m_file.Length : head + sizeof(int) + length;
            }
        }

        /// <summary>
        /// Closes and removes the spool file.
        /// </summary>
        public void Delete()
        {
            lock (m_lock)
            {
                Dispose();
                File.Delete(m_path);
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                if (m_file != null)
                {
                    m_file.Dispose();
                    m_file = null;
                }
            }
        }
    }
}
