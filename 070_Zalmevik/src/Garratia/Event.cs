using System;
using System.Diagnostics;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// An event id with its message format.
    /// </summary>
    public struct EventStruct
    {
        public EventStruct(int id, string format)
        {
            Id = id;
            EventMsg = format;
        }

        public int Id { get; private set; }
        public string EventMsg { get; private set; }
    }

    /// <summary>
    /// Writes to the Windows Application event log under EventSource, and traces the same
    /// text. An event log that cannot be written is traced and otherwise ignored.
    /// </summary>
    public static class Event
    {
        public static string EventSource { get; set; }

        public static void Information(string format, params object[] args)
        {
            Write(EventLogEntryType.Information, 0, format, args);
        }

        public static void Warning(string format, params object[] args)
        {
            Write(EventLogEntryType.Warning, 0, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write(EventLogEntryType.Error, 0, format, args);
        }

        public static void Information(EventStruct eventInfo, params object[] args)
        {
            Write(EventLogEntryType.Information, eventInfo.Id, eventInfo.EventMsg, args);
        }

        public static void Warning(EventStruct eventInfo, params object[] args)
        {
            Write(EventLogEntryType.Warning, eventInfo.Id, eventInfo.EventMsg, args);
        }

        public static void Error(EventStruct eventInfo, params object[] args)
        {
            Write(EventLogEntryType.Error, eventInfo.Id, eventInfo.EventMsg, args);
        }

        private static void Write(EventLogEntryType type, int id, string format, object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : SafeFormat.Format(format, args);
            switch (type)
            {
                case EventLogEntryType.Error: Log.Error("Event {0}: {1}", id, message); break;
                case EventLogEntryType.Warning: Log.Warning("Event {0}: {1}", id, message); break;
                default: Log.Information("Event {0}: {1}", id, message); break;
            }
            if (string.IsNullOrEmpty(EventSource))
            {
                return;
            }
            try
            {
                EventLog.WriteEntry(EventSource, message, type, id);
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Log.Warning("Unable to write to the event log as '{0}': {1}", EventSource, e.Message);
            }
        }
    }
}
