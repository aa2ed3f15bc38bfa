using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic.Properties;

namespace Zalmevik.DirectAudit.Common.Logic
{
    public class CollectorEventInfo
    {
        /// <summary>
        /// Collector's event id
        /// </summary>
        public const int EVENTID_COLLECTOR_BASE = 2000;

        /// <summary>
        /// Event "OptionalUpgrade" means current collector is ok, but there is newer collector available.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_OPTIONAL_UPGRADE = new EventStruct(EVENTID_COLLECTOR_BASE + 0, Resources.COLLECTOR_OPTIONAL_UPGRADE);
        /// <summary>
        /// Event "NeedsUpgrade" means current collector is too old to connect to auditstore, must upgrade.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_NEEDS_UPGRADE = new EventStruct(EVENTID_COLLECTOR_BASE + 1, Resources.COLLECTOR_NEEDS_UPGRADE);
        /// <summary>
        /// Event "UnsupportedDatabase" means current collector is too new for the auditstore, must use matching auditstore.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_UNSUPPORTED_DATABASE = new EventStruct(EVENTID_COLLECTOR_BASE + 2, Resources.COLLECTOR_UNSUPPORTED_DATABASE);
        /// <summary>
        /// Event "OldDatabase" means auditstore is too old, must upgrade auditstore to current version.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_OLD_BATABASE = new EventStruct(EVENTID_COLLECTOR_BASE + 3, Resources.COLLECTOR_OLD_BATABASE);
        /// <summary>
        /// Event "CollectorSendingData" means collector is connected to a matching auditstore, and is able to report events.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_SENDING_DATA = new EventStruct(EVENTID_COLLECTOR_BASE + 4, Resources.COLLECTOR_SENDING_DATA);
        /// <summary>
        /// Event "NoInstallation" means this machine does not have the collector installed, no further collector events will
        /// be reported from this machine.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_NO_INSTALLATION = new EventStruct(EVENTID_COLLECTOR_BASE + 5, Resources.COLLECTOR_NO_INSTALLATION);
        /// <summary>
        /// Event "InstallationInfo" means the collector has been installed for the first time.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_INSTALLATION_INFO = new EventStruct(EVENTID_COLLECTOR_BASE + 6, Resources.COLLECTOR_INSTALLATION_INFO);
        /// <summary>
        /// Event "NoAuditStore" means the collector has installed, but the auditstore is not installed or configured yet.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_NO_AUDIT_STORE = new EventStruct(EVENTID_COLLECTOR_BASE + 7, Resources.COLLECTOR_NO_AUDIT_STORE);
        /// <summary>
        /// Event "AuditStoreInfo" means the auditstore has been installed for the first time.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_AUDIT_STORE_INFO = new EventStruct(EVENTID_COLLECTOR_BASE + 8, Resources.COLLECTOR_AUDIT_STORE_INFO);
        /// <summary>
        /// Event "SevereError" means the collector encountered an truly unexpected error. These should not happen generally
        /// and should be reported if found. 
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_SEVERE_ERROR = new EventStruct(EVENTID_COLLECTOR_BASE + 9, Resources.COLLECTOR_SEVERE_ERROR);
        /// <summary>
        /// Offsets 10 to 12 have no summary. Their meaning comes only from the resource text each
        /// one refers to.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_NEED_RUNAS = new EventStruct(EVENTID_COLLECTOR_BASE + 10, Resources.COLLECTOR_NEED_RUNAS);
        public static EventStruct EVENT_COLLECTOR_CANNOT_START = new EventStruct(EVENTID_COLLECTOR_BASE + 11, Resources.COLLECTOR_CANNOT_START);
        public static EventStruct EVENT_COLLECTOR_CANNOT_STOP = new EventStruct(EVENTID_COLLECTOR_BASE + 12, Resources.COLLECTOR_CANNOT_STOP);
        /// <summary>
        /// Event "DiskLowAuditStore" means the disk space left for the auditstore to save the audit events is low.
        /// </summary>
        public static EventStruct EVENT_AUDITSTORE_DISK_SPACE_LOW = new EventStruct(EVENTID_COLLECTOR_BASE + 13, Resources.AUDITSTORE_DISK_SPACE_LOW);
        /// <summary>
        /// Event "AuditStoreDisconnected" means the connection to auditstore has been closed or never connected.
        /// </summary>
        public static EventStruct EVENT_LOSE_CONNECTION_TO_DB = new EventStruct(EVENTID_COLLECTOR_BASE + 14, Resources.AUDITSTORE_DISCONNECTED);
        /// <summary>
        /// Event "PortInUse" means the port needed by the collector is used by another process.
        /// </summary>
        public static EventStruct EVENT_COLLECTOR_PORT_INUSE = new EventStruct(EVENTID_COLLECTOR_BASE + 15, Resources.COLLECTOR_PORT_INUSE);
        /// <summary>
        /// Event "MatchingAuditStore" means the collector is connected to the matching version of the auditstore.
        /// </summary>
        public static EventStruct EVENT_MATCHING_DB_VERSION = new EventStruct(EVENTID_COLLECTOR_BASE + 16, Resources.MATCHING_DB_VERSION);
        /// <summary>
        /// Offsets 17 to 28 follow in sequence. Each ID is tied to the resource string next to it,
        /// so reordering these lines would change what an ID reports.
        /// </summary>
        public static EventStruct EVENT_AUDITSTORE_FULL = new EventStruct(EVENTID_COLLECTOR_BASE + 17, Resources.AUDITSTORE_FULL);
        public static EventStruct EVENT_COLLECTOR_STOPPED = new EventStruct(EVENTID_COLLECTOR_BASE + 18, Resources.COLLECTOR_STOPPED);
        public static EventStruct EVENT_COLLECTOR_RESOLVE_CLIENT_DNS = new EventStruct(EVENTID_COLLECTOR_BASE + 19, Resources.COLLECTOR_RESOLVE_CLIENT_DNS);
        public static EventStruct EVENT_COLLECTOR_PROCESS_PACKET_SQL_ERROR = new EventStruct(EVENTID_COLLECTOR_BASE + 20, Resources.COLLECTOR_PROCESS_PACKET_SQL_ERROR);
        public static EventStruct EVENT_COLLECTOR_PROCESS_PACKET_FAILED = new EventStruct(EVENTID_COLLECTOR_BASE + 21, Resources.COLLECTOR_PROCESS_PACKET_FAILED);
        public static EventStruct EVENT_COLLECTOR_INCOMING_PACKET_CORRUPTED = new EventStruct(EVENTID_COLLECTOR_BASE + 22, Resources.COLLECTOR_INCOMING_PACKET_CORRUPTED);
        public static EventStruct EVENT_COLLECTOR_UNABLE_PROCESS_INCOMING_DATA = new EventStruct(EVENTID_COLLECTOR_BASE + 23, Resources.COLLECTOR_UNABLE_PROCESS_INCOMING_DATA);
        public static EventStruct EVENT_COLLECTOR_UNABLE_PROCESS_INCOMING_DATA2 = new EventStruct(EVENTID_COLLECTOR_BASE + 24, Resources.COLLECTOR_UNABLE_PROCESS_INCOMING_DATA2);
        public static EventStruct EVENT_COLLECTOR_UNABLE_RESOLVE_HOST_NAME = new EventStruct(EVENTID_COLLECTOR_BASE + 25, Resources.COLLECTOR_UNABLE_RESOLVE_HOST_NAME);
        public static EventStruct EVENT_COLLECTOR_STARTED = new EventStruct(EVENTID_COLLECTOR_BASE + 26, Resources.COLLECTOR_STARTED);
        public static EventStruct EVENT_COLLECTOR_ANALYTICS_FILE_DELETE_SUCCEEDED = new EventStruct(EVENTID_COLLECTOR_BASE + 27, Resources.COLLECTOR_ANALYTICS_FILE_DELETE_SUCCEEDED);
        public static EventStruct EVENT_COLLECTOR_ANALYTICS_FILE_DELETE_FAILED = new EventStruct(EVENTID_COLLECTOR_BASE + 28, Resources.COLLECTOR_ANALYTICS_FILE_DELETE_FAILED);
    }
}
