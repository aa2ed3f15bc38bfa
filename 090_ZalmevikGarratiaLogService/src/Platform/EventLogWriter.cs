using System;
using System.Diagnostics;

namespace Zalmevik.Platform.Diagnostics
{
    /// <summary>
    /// Writes the service's own events (started, stopped, failures) to the Application event
    /// log under its source. Where the event log cannot be written the event is dropped.
    /// </summary>
    public class EventLogWriter
    {
        private readonly string m_source;

        public EventLogWriter(string source)
        {
            m_source = source;
        }

        public void Write(EventLogEntryType type, string format, params object[] args)
        {
            try
            {
                if (!EventLog.SourceExists(m_source))
                {
                    EventLog.CreateEventSource(m_source, "Application");
                }
                EventLog.WriteEntry(m_source, string.Format(format, args), type);
            }
            catch (Exception)
            {
                // No event log here, or no right to create the source.
            }
        }
    }
}
