using System;
using System.IO;
using System.Text;
using log4net;

namespace Zalmevik.Dravonex.Helpers.Log4net
{
    /// <summary>
    /// A TextWriter (e.g. a library's trace writer) whose lines go to a log4net logger at DEBUG.
    /// </summary>
    public class Log4NetStreamWriter : TextWriter
    {
        private readonly ILog m_logger;
        private readonly StringBuilder m_line = new StringBuilder();

        public Log4NetStreamWriter(ILog logger)
        {
            m_logger = logger;
        }

        public override Encoding Encoding => Encoding.UTF8;

        public override void Write(char value)
        {
            lock (m_line)
            {
                if (value == '\n')
                {
                    FlushLine();
                }
                else if (value != '\r')
                {
                    m_line.Append(value);
                }
            }
        }

        public override void Flush()
        {
            lock (m_line)
            {
                if (m_line.Length > 0)
                    FlushLine();
            }
        }

        private void FlushLine()
        {
            m_logger.Debug(m_line.ToString());
            m_line.Clear();
        }
    }
}
