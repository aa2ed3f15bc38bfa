/*
 * Turns arbitrary text writes into whole-line messages for a shared memory channel named "DBWin".
 * Each write is split at '\n' characters, and each completed line is sent without its newline. Any
 * trailing text with no newline is kept in a pending buffer until a later write supplies one.
 */
using System;
using System.IO;
using System.Text;

namespace Zalmevik.Garratia
{
    public class GlobalDebugWriter : TextWriter
    {
        readonly SharedMemoryWriter m_sharedMemoryWriter = new SharedMemoryWriter("DBWin");
        readonly StringBuilder m_pendingText = new StringBuilder();

        public override void Write(String value)
        {
            // Locking on the pending buffer keeps concurrent writers from interleaving their
            // partial lines.
            lock (m_pendingText)
            {
                int offset = 0;
                do
                {
                    // For "ab\ncd" this sends "ab" and leaves "cd" pending. An empty value appends
                    // nothing and stops.
                    int lf = value.IndexOf('\n', offset);
                    if (lf < 0)
                    {
                        m_pendingText.Append(value.Substring(offset));
                        break;
                    }

                    m_pendingText.Append(value.Substring(offset, lf - offset));
                    m_sharedMemoryWriter.WriteDebugString(m_pendingText.ToString());
                    m_pendingText.Remove(0, m_pendingText.Length);
                    offset = lf + 1;
                } while (offset != value.Length);
            }
        }

        public override void WriteLine(String value)
        {
            Write(value + "\n");
        }

        public override System.Text.Encoding Encoding
        {
            get { return System.Text.Encoding.Unicode; }
        }

        public override void WriteLine()
        {
            Write("\n");
        }
    }
}
