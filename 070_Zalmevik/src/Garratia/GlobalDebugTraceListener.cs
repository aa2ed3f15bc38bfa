using System;
using System.Diagnostics;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// .Net TraceListener class that outputs the tracelog to Windows GlobalDebug buffer.
    /// The debug messages can be observed using DebugView by SysInternals.
    /// </summary>
    public class GlobalDebugTraceListener : TraceListener
    {
        string m_name;
        SharedMemoryWriter m_globalDebugWriter;

        /// <summary>
        /// Name of listener
        /// </summary>
        public string LogName
        {
            get { return m_name; }
        }

        /// <summary>
        /// Constructor for GlobalDebugTraceListener object
        /// </summary>
        /// <param name="name">Name for the TraceListener</param>
        public GlobalDebugTraceListener(string name) : this(name, "DBWin")
        {
        }

        /// <summary>
        /// Constructor for GlobalDebugTraceListener object
        /// </summary>
        /// <param name="name">Name for the TraceListener</param>
        /// <param name="sharedMemoryName">Name of the shared memory file being used</param>
        public GlobalDebugTraceListener(string name, string sharedMemoryName)
        {
            m_name = name;
            m_globalDebugWriter = new SharedMemoryWriter(sharedMemoryName);
        }

        /// <summary>
        /// Writes an incomplete message to the GlobalDebug shared memory
        /// </summary>
        /// <param name="message">message to write to the GlobalDebug shared memory</param>
        public override void Write(String message)
        {
            m_globalDebugWriter.WriteDebugString(message);
        }

        /// <summary>
        /// Same as <see cref="Write(String)"/> but ends with a new line
        /// </summary>
        /// <param name="message">message to write to the GlobalDebug shared memory</param>
        public override void WriteLine(String message)
        {
            // A trailing "\n" is added so that debug viewers show each line as its own entry.
            m_globalDebugWriter.WriteDebugString(message + "\n");
        }

        /// <summary>
        /// Same as <see cref="WriteLine(String)"/> but also includes 
        /// line number and ID
        /// </summary>
        /// <param name="eventCache"></param>
        /// <param name="source"></param>
        /// <param name="eventType"></param>
        /// <param name="id"></param>
        /// <param name="message"></param>
        public override void TraceEvent(TraceEventCache eventCache,
                                        String source,
                                        TraceEventType eventType,
                                        int id,
                                        String message)
        {
            // Only the message is sent. The event type, source and id are dropped.
            m_globalDebugWriter.WriteDebugString(message + "\n");
        }
    }
}
