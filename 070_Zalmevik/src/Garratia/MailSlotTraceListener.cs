using System;
using System.Diagnostics;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Sends each trace line, prefixed with the log name, to a mailslot read by the logger
    /// service. Lines written while the mailslot is missing are dropped.
    /// </summary>
    public class MailSlotTraceListener : TraceListener
    {
        private readonly string m_logName;
        private readonly MailSlotWriter m_writer;

        public MailSlotTraceListener(string logName, string mailSlotName)
            : base(logName)
        {
            m_logName = logName;
            m_writer = new MailSlotWriter(mailSlotName);
        }

        public string LogName
        {
            get { return m_logName; }
        }

        public override void Write(string message)
        {
            Send(message);
        }

        public override void WriteLine(string message)
        {
            Send(message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            Send(message);
        }

        private void Send(string message)
        {
            try
            {
                m_writer.Write(SafeFormat.Format("{0}: {1}", m_logName, message));
            }
            catch (Exception e)
            {
                // No reader (logger service stopped) or no mailslots on this system.
                ZalmevikException.RethrowTerminationException(e);
            }
        }
    }
}
