using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Represents one entry from the Zalmevik.Cloud.Logging.ProxyLog data table
    /// </summary>
    public class LogEntry
    {
        public LogEntry()
        {
        }

        /// <summary>
        /// An entry of the given level (its name is kept) written now.
        /// </summary>
        public LogEntry(Enum level, string message)
        {
            EntryDate = DateTime.UtcNow;
            Level = level.ToString();
            Message = message;
        }

        /// <summary>
        /// Time of the last modification to this row
        /// </summary>
        public System.DateTime EntryDate {
            // When the row was last changed.
            get;
            set;
        }

        /// <summary>
        /// The tenant associated with this entry
        /// </summary>
        public string TenantId {
            get;
            set;
        }

        /// <summary>
        /// The process that logged the entry
        /// </summary>
        public string Application {
            get;
            set;
        }

        /// <summary>
        /// The name of the log
        /// </summary>
        public string Name {
            get;
            set;
        }

        /// <summary>
        /// The log level associated with this entry
        /// </summary>
        public string Level {
            get;
            set;
        }

        /// <summary>
        /// Tracking Id associated with this log entry
        /// </summary>
        public uint TrackingId {
            // Unsigned tracking id.
            get;
            set;
        }

        /// <summary>
        /// The text of the log message
        /// </summary>
        public string Message {
            get;
            set;
        }

        /// <summary>
        /// Any exception loosely associated with the message field
        /// </summary>
        public string Exception {
            get;
            set; 
        }
    }
}
