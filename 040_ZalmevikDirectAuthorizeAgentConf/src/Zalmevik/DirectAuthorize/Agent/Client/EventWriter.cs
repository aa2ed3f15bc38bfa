/*
 * Sends text written through a TextWriter to a callback: each WriteLine call passes its line to
 * the handler, so output can be raised as events instead of going to a stream.
 */
using System.IO;
using System.Text;

namespace Zalmevik.DirectAuthorize.Agent.Client
{
    public class EventWriter : TextWriter
    {
        private System.Action<string> m_handler;
        static private UnicodeEncoding m_encoding = new UnicodeEncoding(false, false);
        public EventWriter(System.Action<string> handler)
        {
            m_handler = handler;
        }

        public override Encoding Encoding
        { 
            get
            {
                return m_encoding;
            }
        }

        /// <summary>
        /// An empty line still reaches the handler, as an empty string.
        /// </summary>
        public override void WriteLine()
        {
            WriteLine(string.Empty);
        }

        public override void WriteLine(string line)
        {
            m_handler.Invoke(line);
        }
    }
}
