using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Zalmevik.Garratia.Logger;
using Zalmevik.Platform.Diagnostics;
using Zalmevik.Platform.Diagnostics.Logging;
using Zalmevik.Platform.IO;

namespace Zalmevik.Garratia.LogService
{
    /// <summary>
    /// The log collector: reads the trace lines the agent programs send to their mailslots
    /// (MailSlotTraceListener) and writes them to one log file. Start opens the file and one
    /// reader per mailslot; Stop ends the readers and closes the file.
    /// </summary>
    public class Logger
    {
        private const int READ_TIMEOUT = 500;
        private readonly LoggerSettings m_settings;
        private readonly EventLogWriter m_eventLog;
        private readonly string m_name;
        private readonly List<Thread> m_readers = new List<Thread>();
        private readonly object m_fileLock = new object();
        private LogFileWriter m_file;
        private volatile bool m_stopping;

        public Logger(string registryName, string eventSource)
        {
            m_name = registryName;
            m_settings = new LoggerSettings(registryName);
            m_eventLog = new EventLogWriter(eventSource);
        }

        public void Start()
        {
            m_stopping = false;
            m_file = new LogFileWriter(m_name, m_settings.LogDirectory, m_settings.MaxLogSize);
            Collect(m_name, SafeFormat.Format("{0} started", m_name));
            try
            {
                m_settings.LogFile = m_file.Path;
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Collect(m_name, SafeFormat.Format("Unable to record the log file in {0}: {1}", m_settings.KeyName, e.Message));
            }
            foreach (string mailSlot in m_settings.MailSlots)
            {
                Thread reader = new Thread(Read);
                reader.IsBackground = true;
                reader.Name = mailSlot;
                m_readers.Add(reader);
                reader.Start(mailSlot);
            }
            m_eventLog.Write(EventLogEntryType.Information, "{0} started, writing {1}", m_name, m_file.Path);
        }

        public void Stop()
        {
            m_stopping = true;
            foreach (Thread reader in m_readers)
            {
                reader.Join(READ_TIMEOUT * 4);
            }
            m_readers.Clear();
            Collect(m_name, SafeFormat.Format("{0} stopped", m_name));
            lock (m_fileLock)
            {
                m_file.Dispose();
                m_file = null;
            }
            m_eventLog.Write(EventLogEntryType.Information, "{0} stopped", m_name);
        }

        private void Read(object mailSlotName)
        {
            string name = (string)mailSlotName;
            MailSlotReader reader;
            try
            {
                reader = new MailSlotReader(name, READ_TIMEOUT);
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Collect(m_name, SafeFormat.Format("Unable to open mailslot {0}: {1}", name, e.Message));
                m_eventLog.Write(EventLogEntryType.Error, "Unable to open mailslot {0}: {1}", name, e.Message);
                return;
            }
            using (reader)
            {
                while (!m_stopping)
                {
                    try
                    {
                        byte[] message = reader.Read();
                        if (message != null && message.Length > 0)
                        {
                            Collect(name, Encoding.ASCII.GetString(message));
                        }
                    }
                    catch (Exception e)
                    {
                        ZalmevikException.RethrowTerminationException(e);
                        Collect(m_name, SafeFormat.Format("Reading mailslot {0} failed: {1}", name, e.Message));
                        Thread.Sleep(READ_TIMEOUT);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one received line, tagged with the mailslot it came from.
        /// </summary>
        private void Collect(string source, string line)
        {
            lock (m_fileLock)
            {
                if (m_file != null)
                {
                    m_file.WriteLine(SafeFormat.Format("[{0}] {1}", source, line.TrimEnd('\r', '\n')));
                }
            }
        }
    }
}
