namespace Zalmevik.DirectAudit.Common.Logic.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Zalmevik.DirectAudit.Common.Logic.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Access status details: {0}.
        /// </summary>
        internal static string ACCESS_STATUS_DETAILS {
            get { return ResourceManager.GetString("ACCESS_STATUS_DETAILS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Access status failed.
        /// </summary>
        internal static string ACCESS_STATUS_FAILED {
            get { return ResourceManager.GetString("ACCESS_STATUS_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Access status succeeded.
        /// </summary>
        internal static string ACCESS_STATUS_SUCCEEDED {
            get { return ResourceManager.GetString("ACCESS_STATUS_SUCCEEDED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Agent color 16bpp.
        /// </summary>
        internal static string AGENT_COLOR_16BPP {
            get { return ResourceManager.GetString("AGENT_COLOR_16BPP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Agent color 32bpp.
        /// </summary>
        internal static string AGENT_COLOR_32BPP {
            get { return ResourceManager.GetString("AGENT_COLOR_32BPP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Agent color 8bpp.
        /// </summary>
        internal static string AGENT_COLOR_8BPP {
            get { return ResourceManager.GetString("AGENT_COLOR_8BPP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Agent color native.
        /// </summary>
        internal static string AGENT_COLOR_NATIVE {
            get { return ResourceManager.GetString("AGENT_COLOR_NATIVE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auditstore disconnected.
        /// </summary>
        internal static string AUDITSTORE_DISCONNECTED {
            get { return ResourceManager.GetString("AUDITSTORE_DISCONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auditstore disk space low.
        /// </summary>
        internal static string AUDITSTORE_DISK_SPACE_LOW {
            get { return ResourceManager.GetString("AUDITSTORE_DISK_SPACE_LOW", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Auditstore full.
        /// </summary>
        internal static string AUDITSTORE_FULL {
            get { return ResourceManager.GetString("AUDITSTORE_FULL", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right change permission.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_CHANGE_PERMISSION {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_CHANGE_PERMISSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right manage audited machine.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_MANAGE_AUDITED_MACHINE {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_MANAGE_AUDITED_MACHINE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right manage collector.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_MANAGE_COLLECTOR {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_MANAGE_COLLECTOR", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right manage db.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_MANAGE_DB {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_MANAGE_DB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right manage login.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_MANAGE_LOGIN {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_MANAGE_LOGIN", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right manage site.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_MANAGE_SITE {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_MANAGE_SITE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right manage trace.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_MANAGE_TRACE {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_MANAGE_TRACE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store right modify name.
        /// </summary>
        internal static string AUDIT_STORE_RIGHT_MODIFY_NAME {
            get { return ResourceManager.GetString("AUDIT_STORE_RIGHT_MODIFY_NAME", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail delete.
        /// </summary>
        internal static string AUDIT_TRAIL_DELETE {
            get { return ResourceManager.GetString("AUDIT_TRAIL_DELETE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail delete desc.
        /// </summary>
        internal static string AUDIT_TRAIL_DELETE_DESC {
            get { return ResourceManager.GetString("AUDIT_TRAIL_DELETE_DESC", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail read.
        /// </summary>
        internal static string AUDIT_TRAIL_READ {
            get { return ResourceManager.GetString("AUDIT_TRAIL_READ", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail read desc.
        /// </summary>
        internal static string AUDIT_TRAIL_READ_DESC {
            get { return ResourceManager.GetString("AUDIT_TRAIL_READ_DESC", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail replay.
        /// </summary>
        internal static string AUDIT_TRAIL_REPLAY {
            get { return ResourceManager.GetString("AUDIT_TRAIL_REPLAY", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail replay desc.
        /// </summary>
        internal static string AUDIT_TRAIL_REPLAY_DESC {
            get { return ResourceManager.GetString("AUDIT_TRAIL_REPLAY_DESC", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail right update status desc.
        /// </summary>
        internal static string AUDIT_TRAIL_RIGHT_UPDATE_STATUS_DESC {
            get { return ResourceManager.GetString("AUDIT_TRAIL_RIGHT_UPDATE_STATUS_DESC", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit trail update status.
        /// </summary>
        internal static string AUDIT_TRAIL_UPDATE_STATUS {
            get { return ResourceManager.GetString("AUDIT_TRAIL_UPDATE_STATUS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Browse db result access denied.
        /// </summary>
        internal static string BROWSE_DB_RESULT_ACCESS_DENIED {
            get { return ResourceManager.GetString("BROWSE_DB_RESULT_ACCESS_DENIED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Browse db result already exists.
        /// </summary>
        internal static string BROWSE_DB_RESULT_ALREADY_EXISTS {
            get { return ResourceManager.GetString("BROWSE_DB_RESULT_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Browse db result invalid db type.
        /// </summary>
        internal static string BROWSE_DB_RESULT_INVALID_DB_TYPE {
            get { return ResourceManager.GetString("BROWSE_DB_RESULT_INVALID_DB_TYPE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Browse db result unknown.
        /// </summary>
        internal static string BROWSE_DB_RESULT_UNKNOWN {
            get { return ResourceManager.GetString("BROWSE_DB_RESULT_UNKNOWN", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Browse db result userd by another installation.
        /// </summary>
        internal static string BROWSE_DB_RESULT_USERD_BY_ANOTHER_INSTALLATION {
            get { return ResourceManager.GetString("BROWSE_DB_RESULT_USERD_BY_ANOTHER_INSTALLATION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Browse db result valid.
        /// </summary>
        internal static string BROWSE_DB_RESULT_VALID {
            get { return ResourceManager.GetString("BROWSE_DB_RESULT_VALID", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector analytics file delete failed.
        /// </summary>
        internal static string COLLECTOR_ANALYTICS_FILE_DELETE_FAILED {
            get { return ResourceManager.GetString("COLLECTOR_ANALYTICS_FILE_DELETE_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector analytics file delete succeeded.
        /// </summary>
        internal static string COLLECTOR_ANALYTICS_FILE_DELETE_SUCCEEDED {
            get { return ResourceManager.GetString("COLLECTOR_ANALYTICS_FILE_DELETE_SUCCEEDED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector audit store info.
        /// </summary>
        internal static string COLLECTOR_AUDIT_STORE_INFO {
            get { return ResourceManager.GetString("COLLECTOR_AUDIT_STORE_INFO", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector cannot start.
        /// </summary>
        internal static string COLLECTOR_CANNOT_START {
            get { return ResourceManager.GetString("COLLECTOR_CANNOT_START", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector cannot stop.
        /// </summary>
        internal static string COLLECTOR_CANNOT_STOP {
            get { return ResourceManager.GetString("COLLECTOR_CANNOT_STOP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector incoming packet corrupted.
        /// </summary>
        internal static string COLLECTOR_INCOMING_PACKET_CORRUPTED {
            get { return ResourceManager.GetString("COLLECTOR_INCOMING_PACKET_CORRUPTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector installation info.
        /// </summary>
        internal static string COLLECTOR_INSTALLATION_INFO {
            get { return ResourceManager.GetString("COLLECTOR_INSTALLATION_INFO", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector needs upgrade.
        /// </summary>
        internal static string COLLECTOR_NEEDS_UPGRADE {
            get { return ResourceManager.GetString("COLLECTOR_NEEDS_UPGRADE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector need runas.
        /// </summary>
        internal static string COLLECTOR_NEED_RUNAS {
            get { return ResourceManager.GetString("COLLECTOR_NEED_RUNAS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector no audit store.
        /// </summary>
        internal static string COLLECTOR_NO_AUDIT_STORE {
            get { return ResourceManager.GetString("COLLECTOR_NO_AUDIT_STORE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector no installation.
        /// </summary>
        internal static string COLLECTOR_NO_INSTALLATION {
            get { return ResourceManager.GetString("COLLECTOR_NO_INSTALLATION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector old batabase.
        /// </summary>
        internal static string COLLECTOR_OLD_BATABASE {
            get { return ResourceManager.GetString("COLLECTOR_OLD_BATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector optional upgrade.
        /// </summary>
        internal static string COLLECTOR_OPTIONAL_UPGRADE {
            get { return ResourceManager.GetString("COLLECTOR_OPTIONAL_UPGRADE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector port inuse.
        /// </summary>
        internal static string COLLECTOR_PORT_INUSE {
            get { return ResourceManager.GetString("COLLECTOR_PORT_INUSE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector process packet failed.
        /// </summary>
        internal static string COLLECTOR_PROCESS_PACKET_FAILED {
            get { return ResourceManager.GetString("COLLECTOR_PROCESS_PACKET_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector process packet sql error.
        /// </summary>
        internal static string COLLECTOR_PROCESS_PACKET_SQL_ERROR {
            get { return ResourceManager.GetString("COLLECTOR_PROCESS_PACKET_SQL_ERROR", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector resolve client dns.
        /// </summary>
        internal static string COLLECTOR_RESOLVE_CLIENT_DNS {
            get { return ResourceManager.GetString("COLLECTOR_RESOLVE_CLIENT_DNS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector sending data.
        /// </summary>
        internal static string COLLECTOR_SENDING_DATA {
            get { return ResourceManager.GetString("COLLECTOR_SENDING_DATA", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector severe error.
        /// </summary>
        internal static string COLLECTOR_SEVERE_ERROR {
            get { return ResourceManager.GetString("COLLECTOR_SEVERE_ERROR", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector started.
        /// </summary>
        internal static string COLLECTOR_STARTED {
            get { return ResourceManager.GetString("COLLECTOR_STARTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector status address in use.
        /// </summary>
        internal static string COLLECTOR_STATUS_ADDRESS_IN_USE {
            get { return ResourceManager.GetString("COLLECTOR_STATUS_ADDRESS_IN_USE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector status connected.
        /// </summary>
        internal static string COLLECTOR_STATUS_CONNECTED {
            get { return ResourceManager.GetString("COLLECTOR_STATUS_CONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector status disconnected.
        /// </summary>
        internal static string COLLECTOR_STATUS_DISCONNECTED {
            get { return ResourceManager.GetString("COLLECTOR_STATUS_DISCONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector stopped.
        /// </summary>
        internal static string COLLECTOR_STOPPED {
            get { return ResourceManager.GetString("COLLECTOR_STOPPED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector unable process incoming data.
        /// </summary>
        internal static string COLLECTOR_UNABLE_PROCESS_INCOMING_DATA {
            get { return ResourceManager.GetString("COLLECTOR_UNABLE_PROCESS_INCOMING_DATA", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector unable process incoming data2.
        /// </summary>
        internal static string COLLECTOR_UNABLE_PROCESS_INCOMING_DATA2 {
            get { return ResourceManager.GetString("COLLECTOR_UNABLE_PROCESS_INCOMING_DATA2", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector unable resolve host name.
        /// </summary>
        internal static string COLLECTOR_UNABLE_RESOLVE_HOST_NAME {
            get { return ResourceManager.GetString("COLLECTOR_UNABLE_RESOLVE_HOST_NAME", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector unsupported database.
        /// </summary>
        internal static string COLLECTOR_UNSUPPORTED_DATABASE {
            get { return ResourceManager.GetString("COLLECTOR_UNSUPPORTED_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Db status connected.
        /// </summary>
        internal static string DB_STATUS_CONNECTED {
            get { return ResourceManager.GetString("DB_STATUS_CONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Db status disconnected.
        /// </summary>
        internal static string DB_STATUS_DISCONNECTED {
            get { return ResourceManager.GetString("DB_STATUS_DISCONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Db status unknown.
        /// </summary>
        internal static string DB_STATUS_UNKNOWN {
            get { return ResourceManager.GetString("DB_STATUS_UNKNOWN", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Embedded error number: {0}.
        /// </summary>
        internal static string EMBEDDED_ERROR_NUMBER {
            get { return ResourceManager.GetString("EMBEDDED_ERROR_NUMBER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add license invalid key.
        /// </summary>
        internal static string ERROR_ADD_LICENSE_INVALID_KEY {
            get { return ResourceManager.GetString("ERROR_ADD_LICENSE_INVALID_KEY", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Add license invalid key fips enabled.
        /// </summary>
        internal static string ERROR_ADD_LICENSE_INVALID_KEY_FIPS_ENABLED {
            get { return ResourceManager.GetString("ERROR_ADD_LICENSE_INVALID_KEY_FIPS_ENABLED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Alert name too long.
        /// </summary>
        internal static string ERROR_ALERT_NAME_TOO_LONG {
            get { return ResourceManager.GetString("ERROR_ALERT_NAME_TOO_LONG", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Alert not found.
        /// </summary>
        internal static string ERROR_ALERT_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_ALERT_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Already exists.
        /// </summary>
        internal static string ERROR_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analytics event error exceed tolerance.
        /// </summary>
        internal static string ERROR_ANALYTICS_EVENT_ERROR_EXCEED_TOLERANCE {
            get { return ResourceManager.GetString("ERROR_ANALYTICS_EVENT_ERROR_EXCEED_TOLERANCE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Analytics event write: {0}.
        /// </summary>
        internal static string ERROR_ANALYTICS_EVENT_WRITE {
            get { return ResourceManager.GetString("ERROR_ANALYTICS_EVENT_WRITE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit database already exists.
        /// </summary>
        internal static string ERROR_AUDIT_DATABASE_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_AUDIT_DATABASE_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit role not found.
        /// </summary>
        internal static string ERROR_AUDIT_ROLE_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_AUDIT_ROLE_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit server is major newer than client.
        /// </summary>
        internal static string ERROR_AUDIT_SERVER_IS_MAJOR_NEWER_THAN_CLIENT {
            get { return ResourceManager.GetString("ERROR_AUDIT_SERVER_IS_MAJOR_NEWER_THAN_CLIENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit server is major older than client.
        /// </summary>
        internal static string ERROR_AUDIT_SERVER_IS_MAJOR_OLDER_THAN_CLIENT {
            get { return ResourceManager.GetString("ERROR_AUDIT_SERVER_IS_MAJOR_OLDER_THAN_CLIENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit server is minor older than client.
        /// </summary>
        internal static string ERROR_AUDIT_SERVER_IS_MINOR_OLDER_THAN_CLIENT {
            get { return ResourceManager.GetString("ERROR_AUDIT_SERVER_IS_MINOR_OLDER_THAN_CLIENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store db not found.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_DB_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_DB_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store is major diff with audit server.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_IS_MAJOR_DIFF_WITH_AUDIT_SERVER {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_IS_MAJOR_DIFF_WITH_AUDIT_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store is major newer than audit server.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_IS_MAJOR_NEWER_THAN_AUDIT_SERVER {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_IS_MAJOR_NEWER_THAN_AUDIT_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store is major newer than client.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_IS_MAJOR_NEWER_THAN_CLIENT {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_IS_MAJOR_NEWER_THAN_CLIENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store is major older than audit server.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_IS_MAJOR_OLDER_THAN_AUDIT_SERVER {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_IS_MAJOR_OLDER_THAN_AUDIT_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store is major older than client.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_IS_MAJOR_OLDER_THAN_CLIENT {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_IS_MAJOR_OLDER_THAN_CLIENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store is minor older than audit server.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_IS_MINOR_OLDER_THAN_AUDIT_SERVER {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_IS_MINOR_OLDER_THAN_AUDIT_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store is minor older than client.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_IS_MINOR_OLDER_THAN_CLIENT {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_IS_MINOR_OLDER_THAN_CLIENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Audit store not found.
        /// </summary>
        internal static string ERROR_AUDIT_STORE_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_AUDIT_STORE_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot obtain windows user info access denied.
        /// </summary>
        internal static string ERROR_CANNOT_OBTAIN_WINDOWS_USER_INFO_ACCESS_DENIED {
            get { return ResourceManager.GetString("ERROR_CANNOT_OBTAIN_WINDOWS_USER_INFO_ACCESS_DENIED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clr disabled require restart.
        /// </summary>
        internal static string ERROR_CLR_DISABLED_REQUIRE_RESTART {
            get { return ResourceManager.GetString("ERROR_CLR_DISABLED_REQUIRE_RESTART", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Collector not found.
        /// </summary>
        internal static string ERROR_COLLECTOR_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_COLLECTOR_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Create database on network.
        /// </summary>
        internal static string ERROR_CREATE_DATABASE_ON_NETWORK {
            get { return ResourceManager.GetString("ERROR_CREATE_DATABASE_ON_NETWORK", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database already exists.
        /// </summary>
        internal static string ERROR_DATABASE_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_DATABASE_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database internal error.
        /// </summary>
        internal static string ERROR_DATABASE_INTERNAL_ERROR {
            get { return ResourceManager.GetString("ERROR_DATABASE_INTERNAL_ERROR", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database is major diff with client.
        /// </summary>
        internal static string ERROR_DATABASE_IS_MAJOR_DIFF_WITH_CLIENT {
            get { return ResourceManager.GetString("ERROR_DATABASE_IS_MAJOR_DIFF_WITH_CLIENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database login database failed.
        /// </summary>
        internal static string ERROR_DATABASE_LOGIN_DATABASE_FAILED {
            get { return ResourceManager.GetString("ERROR_DATABASE_LOGIN_DATABASE_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database login server failed.
        /// </summary>
        internal static string ERROR_DATABASE_LOGIN_SERVER_FAILED {
            get { return ResourceManager.GetString("ERROR_DATABASE_LOGIN_SERVER_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database not found.
        /// </summary>
        internal static string ERROR_DATABASE_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_DATABASE_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database reset trustworthy failed.
        /// </summary>
        internal static string ERROR_DATABASE_RESET_TRUSTWORTHY_FAILED {
            get { return ResourceManager.GetString("ERROR_DATABASE_RESET_TRUSTWORTHY_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database server connection.
        /// </summary>
        internal static string ERROR_DATABASE_SERVER_CONNECTION {
            get { return ResourceManager.GetString("ERROR_DATABASE_SERVER_CONNECTION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database server connection sspi context.
        /// </summary>
        internal static string ERROR_DATABASE_SERVER_CONNECTION_SSPI_CONTEXT {
            get { return ResourceManager.GetString("ERROR_DATABASE_SERVER_CONNECTION_SSPI_CONTEXT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database unauthorized access.
        /// </summary>
        internal static string ERROR_DATABASE_UNAUTHORIZED_ACCESS {
            get { return ResourceManager.GetString("ERROR_DATABASE_UNAUTHORIZED_ACCESS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database version incompatible.
        /// </summary>
        internal static string ERROR_DATABASE_VERSION_INCOMPATIBLE {
            get { return ResourceManager.GetString("ERROR_DATABASE_VERSION_INCOMPATIBLE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Data file already exists.
        /// </summary>
        internal static string ERROR_DATA_FILE_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_DATA_FILE_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dbo authenticate server.
        /// </summary>
        internal static string ERROR_DBO_AUTHENTICATE_SERVER {
            get { return ResourceManager.GetString("ERROR_DBO_AUTHENTICATE_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Dbo external access assembly permission.
        /// </summary>
        internal static string ERROR_DBO_EXTERNAL_ACCESS_ASSEMBLY_PERMISSION {
            get { return ResourceManager.GetString("ERROR_DBO_EXTERNAL_ACCESS_ASSEMBLY_PERMISSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty name.
        /// </summary>
        internal static string ERROR_EMPTY_NAME {
            get { return ResourceManager.GetString("ERROR_EMPTY_NAME", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Empty query.
        /// </summary>
        internal static string ERROR_EMPTY_QUERY {
            get { return ResourceManager.GetString("ERROR_EMPTY_QUERY", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full text not installed.
        /// </summary>
        internal static string ERROR_FULL_TEXT_NOT_INSTALLED {
            get { return ResourceManager.GetString("ERROR_FULL_TEXT_NOT_INSTALLED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Generate sspi context.
        /// </summary>
        internal static string ERROR_GENERATE_SSPI_CONTEXT {
            get { return ResourceManager.GetString("ERROR_GENERATE_SSPI_CONTEXT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installation name already exists: {0}.
        /// </summary>
        internal static string ERROR_INSTALLATION_NAME_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_INSTALLATION_NAME_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installation name too long: {0}.
        /// </summary>
        internal static string ERROR_INSTALLATION_NAME_TOO_LONG {
            get { return ResourceManager.GetString("ERROR_INSTALLATION_NAME_TOO_LONG", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install not found.
        /// </summary>
        internal static string ERROR_INSTALL_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_INSTALL_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insufficient permission config agent.
        /// </summary>
        internal static string ERROR_INSUFFICIENT_PERMISSION_CONFIG_AGENT {
            get { return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_CONFIG_AGENT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insufficient permission config collector.
        /// </summary>
        internal static string ERROR_INSUFFICIENT_PERMISSION_CONFIG_COLLECTOR {
            get { return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_CONFIG_COLLECTOR", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insufficient permission on control database.
        /// </summary>
        internal static string ERROR_INSUFFICIENT_PERMISSION_ON_CONTROL_DATABASE {
            get { return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_ON_CONTROL_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insufficient permission on database.
        /// </summary>
        internal static string ERROR_INSUFFICIENT_PERMISSION_ON_DATABASE {
            get { return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_ON_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Insufficient permission on server.
        /// </summary>
        internal static string ERROR_INSUFFICIENT_PERMISSION_ON_SERVER {
            get { return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_ON_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid add audit store db.
        /// </summary>
        internal static string ERROR_INVALID_ADD_AUDIT_STORE_DB {
            get { return ResourceManager.GetString("ERROR_INVALID_ADD_AUDIT_STORE_DB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid alert placeholder: {0}.
        /// </summary>
        internal static string ERROR_INVALID_ALERT_PLACEHOLDER {
            get { return ResourceManager.GetString("ERROR_INVALID_ALERT_PLACEHOLDER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid alert processing interval.
        /// </summary>
        internal static string ERROR_INVALID_ALERT_PROCESSING_INTERVAL {
            get { return ResourceManager.GetString("ERROR_INVALID_ALERT_PROCESSING_INTERVAL", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid audit database.
        /// </summary>
        internal static string ERROR_INVALID_AUDIT_DATABASE {
            get { return ResourceManager.GetString("ERROR_INVALID_AUDIT_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid database file path.
        /// </summary>
        internal static string ERROR_INVALID_DATABASE_FILE_PATH {
            get { return ResourceManager.GetString("ERROR_INVALID_DATABASE_FILE_PATH", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid database name: {0}.
        /// </summary>
        internal static string ERROR_INVALID_DATABASE_NAME {
            get { return ResourceManager.GetString("ERROR_INVALID_DATABASE_NAME", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid fulltext path.
        /// </summary>
        internal static string ERROR_INVALID_FULLTEXT_PATH {
            get { return ResourceManager.GetString("ERROR_INVALID_FULLTEXT_PATH", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid ip format.
        /// </summary>
        internal static string ERROR_INVALID_IP_FORMAT {
            get { return ResourceManager.GetString("ERROR_INVALID_IP_FORMAT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid ip version.
        /// </summary>
        internal static string ERROR_INVALID_IP_VERSION {
            get { return ResourceManager.GetString("ERROR_INVALID_IP_VERSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid mask.
        /// </summary>
        internal static string ERROR_INVALID_MASK {
            get { return ResourceManager.GetString("ERROR_INVALID_MASK", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid mngt database.
        /// </summary>
        internal static string ERROR_INVALID_MNGT_DATABASE {
            get { return ResourceManager.GetString("ERROR_INVALID_MNGT_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid mngt database version.
        /// </summary>
        internal static string ERROR_INVALID_MNGT_DATABASE_VERSION {
            get { return ResourceManager.GetString("ERROR_INVALID_MNGT_DATABASE_VERSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid reporting database.
        /// </summary>
        internal static string ERROR_INVALID_REPORTING_DATABASE {
            get { return ResourceManager.GetString("ERROR_INVALID_REPORTING_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid server version.
        /// </summary>
        internal static string ERROR_INVALID_SERVER_VERSION {
            get { return ResourceManager.GetString("ERROR_INVALID_SERVER_VERSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid set active audit store db.
        /// </summary>
        internal static string ERROR_INVALID_SET_ACTIVE_AUDIT_STORE_DB {
            get { return ResourceManager.GetString("ERROR_INVALID_SET_ACTIVE_AUDIT_STORE_DB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Invalid user.
        /// </summary>
        internal static string ERROR_INVALID_USER {
            get { return ResourceManager.GetString("ERROR_INVALID_USER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to License key already exists.
        /// </summary>
        internal static string ERROR_LICENSE_KEY_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_LICENSE_KEY_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Login database failed.
        /// </summary>
        internal static string ERROR_LOGIN_DATABASE_FAILED {
            get { return ResourceManager.GetString("ERROR_LOGIN_DATABASE_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Login not found: {0}.
        /// </summary>
        internal static string ERROR_LOGIN_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_LOGIN_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Login server failed.
        /// </summary>
        internal static string ERROR_LOGIN_SERVER_FAILED {
            get { return ResourceManager.GetString("ERROR_LOGIN_SERVER_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Login server failed not trusted connection.
        /// </summary>
        internal static string ERROR_LOGIN_SERVER_FAILED_NOT_TRUSTED_CONNECTION {
            get { return ResourceManager.GetString("ERROR_LOGIN_SERVER_FAILED_NOT_TRUSTED_CONNECTION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Missing localsystem account.
        /// </summary>
        internal static string ERROR_MISSING_LOCALSYSTEM_ACCOUNT {
            get { return ResourceManager.GetString("ERROR_MISSING_LOCALSYSTEM_ACCOUNT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mngt database already assigned.
        /// </summary>
        internal static string ERROR_MNGT_DATABASE_ALREADY_ASSIGNED {
            get { return ResourceManager.GetString("ERROR_MNGT_DATABASE_ALREADY_ASSIGNED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mngt database already exists.
        /// </summary>
        internal static string ERROR_MNGT_DATABASE_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_MNGT_DATABASE_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Name already exists: {0}.
        /// </summary>
        internal static string ERROR_NAME_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_NAME_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Perform operation.
        /// </summary>
        internal static string ERROR_PERFORM_OPERATION {
            get { return ResourceManager.GetString("ERROR_PERFORM_OPERATION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Query not found.
        /// </summary>
        internal static string ERROR_QUERY_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_QUERY_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove agent settings.
        /// </summary>
        internal static string ERROR_REMOVE_AGENT_SETTINGS {
            get { return ResourceManager.GetString("ERROR_REMOVE_AGENT_SETTINGS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove collector settings.
        /// </summary>
        internal static string ERROR_REMOVE_COLLECTOR_SETTINGS {
            get { return ResourceManager.GetString("ERROR_REMOVE_COLLECTOR_SETTINGS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove database owner.
        /// </summary>
        internal static string ERROR_REMOVE_DATABASE_OWNER {
            get { return ResourceManager.GetString("ERROR_REMOVE_DATABASE_OWNER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reporting database already assigned.
        /// </summary>
        internal static string ERROR_REPORTING_DATABASE_ALREADY_ASSIGNED {
            get { return ResourceManager.GetString("ERROR_REPORTING_DATABASE_ALREADY_ASSIGNED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reporting not configured.
        /// </summary>
        internal static string ERROR_REPORTING_NOT_CONFIGURED {
            get { return ResourceManager.GetString("ERROR_REPORTING_NOT_CONFIGURED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Reserved ip.
        /// </summary>
        internal static string ERROR_RESERVED_IP {
            get { return ResourceManager.GetString("ERROR_RESERVED_IP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Server connection.
        /// </summary>
        internal static string ERROR_SERVER_CONNECTION {
            get { return ResourceManager.GetString("ERROR_SERVER_CONNECTION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session data integrity check failed.
        /// </summary>
        internal static string ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED {
            get { return ResourceManager.GetString("ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session data integrity check failed ic not enabled: {0}.
        /// </summary>
        internal static string ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_IC_NOT_ENABLED {
            get { return ResourceManager.GetString("ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_IC_NOT_ENABLED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session data integrity check failed invalid final thumbprint: {0}.
        /// </summary>
        internal static string ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_INVALID_FINAL_THUMBPRINT {
            get { return ResourceManager.GetString("ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_INVALID_FINAL_THUMBPRINT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session data integrity check failed invalid thumbprint: {0}, {1}.
        /// </summary>
        internal static string ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_INVALID_THUMBPRINT {
            get { return ResourceManager.GetString("ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_INVALID_THUMBPRINT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session data integrity check failed missing final thumbprint: {0}.
        /// </summary>
        internal static string ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_MISSING_FINAL_THUMBPRINT {
            get { return ResourceManager.GetString("ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_MISSING_FINAL_THUMBPRINT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session data integrity check failed missing thumbprint: {0}, {1}.
        /// </summary>
        internal static string ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_MISSING_THUMBPRINT {
            get { return ResourceManager.GetString("ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_MISSING_THUMBPRINT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session data integrity check failed session not found: {0}.
        /// </summary>
        internal static string ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_SESSION_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_SESSION_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Site already used in audit db: {0}.
        /// </summary>
        internal static string ERROR_SITE_ALREADY_USED_IN_AUDIT_DB {
            get { return ResourceManager.GetString("ERROR_SITE_ALREADY_USED_IN_AUDIT_DB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Site already used in mgnt db: {0}.
        /// </summary>
        internal static string ERROR_SITE_ALREADY_USED_IN_MGNT_DB {
            get { return ResourceManager.GetString("ERROR_SITE_ALREADY_USED_IN_MGNT_DB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sql password not meet password filter.
        /// </summary>
        internal static string ERROR_SQL_PASSWORD_NOT_MEET_PASSWORD_FILTER {
            get { return ResourceManager.GetString("ERROR_SQL_PASSWORD_NOT_MEET_PASSWORD_FILTER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sql password policy not complex.
        /// </summary>
        internal static string ERROR_SQL_PASSWORD_POLICY_NOT_COMPLEX {
            get { return ResourceManager.GetString("ERROR_SQL_PASSWORD_POLICY_NOT_COMPLEX", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sql password policy too long.
        /// </summary>
        internal static string ERROR_SQL_PASSWORD_POLICY_TOO_LONG {
            get { return ResourceManager.GetString("ERROR_SQL_PASSWORD_POLICY_TOO_LONG", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sql password policy too short.
        /// </summary>
        internal static string ERROR_SQL_PASSWORD_POLICY_TOO_SHORT {
            get { return ResourceManager.GetString("ERROR_SQL_PASSWORD_POLICY_TOO_SHORT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stored procedure not found.
        /// </summary>
        internal static string ERROR_STORED_PROCEDURE_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_STORED_PROCEDURE_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unauthorized access.
        /// </summary>
        internal static string ERROR_UNAUTHORIZED_ACCESS {
            get { return ResourceManager.GetString("ERROR_UNAUTHORIZED_ACCESS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to User not exists.
        /// </summary>
        internal static string ERROR_USER_NOT_EXISTS {
            get { return ResourceManager.GetString("ERROR_USER_NOT_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to V1 database already exists.
        /// </summary>
        internal static string ERROR_V1_DATABASE_ALREADY_EXISTS {
            get { return ResourceManager.GetString("ERROR_V1_DATABASE_ALREADY_EXISTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to V1 db not found.
        /// </summary>
        internal static string ERROR_V1_DB_NOT_FOUND {
            get { return ResourceManager.GetString("ERROR_V1_DB_NOT_FOUND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type activate.
        /// </summary>
        internal static string EVENT_TYPE_ACTIVATE {
            get { return ResourceManager.GetString("EVENT_TYPE_ACTIVATE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type clicktext.
        /// </summary>
        internal static string EVENT_TYPE_CLICKTEXT {
            get { return ResourceManager.GetString("EVENT_TYPE_CLICKTEXT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type consoletext.
        /// </summary>
        internal static string EVENT_TYPE_CONSOLETEXT {
            get { return ResourceManager.GetString("EVENT_TYPE_CONSOLETEXT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type create.
        /// </summary>
        internal static string EVENT_TYPE_CREATE {
            get { return ResourceManager.GetString("EVENT_TYPE_CREATE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type deactivate.
        /// </summary>
        internal static string EVENT_TYPE_DEACTIVATE {
            get { return ResourceManager.GetString("EVENT_TYPE_DEACTIVATE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type desktop.
        /// </summary>
        internal static string EVENT_TYPE_DESKTOP {
            get { return ResourceManager.GetString("EVENT_TYPE_DESKTOP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type destroy.
        /// </summary>
        internal static string EVENT_TYPE_DESTROY {
            get { return ResourceManager.GetString("EVENT_TYPE_DESTROY", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type maximize.
        /// </summary>
        internal static string EVENT_TYPE_MAXIMIZE {
            get { return ResourceManager.GetString("EVENT_TYPE_MAXIMIZE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type minimize.
        /// </summary>
        internal static string EVENT_TYPE_MINIMIZE {
            get { return ResourceManager.GetString("EVENT_TYPE_MINIMIZE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type rectanglechange.
        /// </summary>
        internal static string EVENT_TYPE_RECTANGLECHANGE {
            get { return ResourceManager.GetString("EVENT_TYPE_RECTANGLECHANGE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type restore.
        /// </summary>
        internal static string EVENT_TYPE_RESTORE {
            get { return ResourceManager.GetString("EVENT_TYPE_RESTORE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type settext.
        /// </summary>
        internal static string EVENT_TYPE_SETTEXT {
            get { return ResourceManager.GetString("EVENT_TYPE_SETTEXT", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Event type windowactivate.
        /// </summary>
        internal static string EVENT_TYPE_WINDOWACTIVATE {
            get { return ResourceManager.GetString("EVENT_TYPE_WINDOWACTIVATE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to File access type change attribute.
        /// </summary>
        internal static string FILE_ACCESS_TYPE_CHANGE_ATTRIBUTE {
            get { return ResourceManager.GetString("FILE_ACCESS_TYPE_CHANGE_ATTRIBUTE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to File access type execute.
        /// </summary>
        internal static string FILE_ACCESS_TYPE_EXECUTE {
            get { return ResourceManager.GetString("FILE_ACCESS_TYPE_EXECUTE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to File access type read.
        /// </summary>
        internal static string FILE_ACCESS_TYPE_READ {
            get { return ResourceManager.GetString("FILE_ACCESS_TYPE_READ", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to File access type write.
        /// </summary>
        internal static string FILE_ACCESS_TYPE_WRITE {
            get { return ResourceManager.GetString("FILE_ACCESS_TYPE_WRITE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to File console.
        /// </summary>
        internal static string FILE_CONSOLE {
            get { return ResourceManager.GetString("FILE_CONSOLE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right change permission.
        /// </summary>
        internal static string INSTALL_RIGHT_CHANGE_PERMISSION {
            get { return ResourceManager.GetString("INSTALL_RIGHT_CHANGE_PERMISSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage alerts.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_ALERTS {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_ALERTS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage audited machines.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_AUDITED_MACHINES {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_AUDITED_MACHINES", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage audit db list.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_AUDIT_DB_LIST {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_AUDIT_DB_LIST", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage audit role.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_AUDIT_ROLE {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_AUDIT_ROLE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage collector.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_COLLECTOR {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_COLLECTOR", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage license.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_LICENSE {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_LICENSE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage mgnt db list.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_MGNT_DB_LIST {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_MGNT_DB_LIST", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage publication.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_PUBLICATION {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_PUBLICATION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage query.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_QUERY {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_QUERY", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right manage reporting.
        /// </summary>
        internal static string INSTALL_RIGHT_MANAGE_REPORTING {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MANAGE_REPORTING", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right modify audit option.
        /// </summary>
        internal static string INSTALL_RIGHT_MODIFY_AUDIT_OPTION {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MODIFY_AUDIT_OPTION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right modify name.
        /// </summary>
        internal static string INSTALL_RIGHT_MODIFY_NAME {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MODIFY_NAME", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Install right modify popup.
        /// </summary>
        internal static string INSTALL_RIGHT_MODIFY_POPUP {
            get { return ResourceManager.GetString("INSTALL_RIGHT_MODIFY_POPUP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to License type evalution.
        /// </summary>
        internal static string LICENSE_TYPE_EVALUTION {
            get { return ResourceManager.GetString("LICENSE_TYPE_EVALUTION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to License type unix server.
        /// </summary>
        internal static string LICENSE_TYPE_UNIX_SERVER {
            get { return ResourceManager.GetString("LICENSE_TYPE_UNIX_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to License type unix workstation.
        /// </summary>
        internal static string LICENSE_TYPE_UNIX_WORKSTATION {
            get { return ResourceManager.GetString("LICENSE_TYPE_UNIX_WORKSTATION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to License type windows server.
        /// </summary>
        internal static string LICENSE_TYPE_WINDOWS_SERVER {
            get { return ResourceManager.GetString("LICENSE_TYPE_WINDOWS_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to License type windows workstation.
        /// </summary>
        internal static string LICENSE_TYPE_WINDOWS_WORKSTATION {
            get { return ResourceManager.GetString("LICENSE_TYPE_WINDOWS_WORKSTATION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Machine status connected.
        /// </summary>
        internal static string MACHINE_STATUS_CONNECTED {
            get { return ResourceManager.GetString("MACHINE_STATUS_CONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Machine status disconnected.
        /// </summary>
        internal static string MACHINE_STATUS_DISCONNECTED {
            get { return ResourceManager.GetString("MACHINE_STATUS_DISCONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Machine status spool partition full.
        /// </summary>
        internal static string MACHINE_STATUS_SPOOL_PARTITION_FULL {
            get { return ResourceManager.GetString("MACHINE_STATUS_SPOOL_PARTITION_FULL", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Matching db version.
        /// </summary>
        internal static string MATCHING_DB_VERSION {
            get { return ResourceManager.GetString("MATCHING_DB_VERSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mgnt db right change permission.
        /// </summary>
        internal static string MGNT_DB_RIGHT_CHANGE_PERMISSION {
            get { return ResourceManager.GetString("MGNT_DB_RIGHT_CHANGE_PERMISSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mgnt db right manage login.
        /// </summary>
        internal static string MGNT_DB_RIGHT_MANAGE_LOGIN {
            get { return ResourceManager.GetString("MGNT_DB_RIGHT_MANAGE_LOGIN", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mgnt db right manage site.
        /// </summary>
        internal static string MGNT_DB_RIGHT_MANAGE_SITE {
            get { return ResourceManager.GetString("MGNT_DB_RIGHT_MANAGE_SITE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mgnt db right manage trace.
        /// </summary>
        internal static string MGNT_DB_RIGHT_MANAGE_TRACE {
            get { return ResourceManager.GetString("MGNT_DB_RIGHT_MANAGE_TRACE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mgnt db right modify name.
        /// </summary>
        internal static string MGNT_DB_RIGHT_MODIFY_NAME {
            get { return ResourceManager.GetString("MGNT_DB_RIGHT_MODIFY_NAME", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mgnt db right remove database.
        /// </summary>
        internal static string MGNT_DB_RIGHT_REMOVE_DATABASE {
            get { return ResourceManager.GetString("MGNT_DB_RIGHT_REMOVE_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 1.
        /// </summary>
        internal static string POSIX_ERROR_1 {
            get { return ResourceManager.GetString("POSIX_ERROR_1", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 10.
        /// </summary>
        internal static string POSIX_ERROR_10 {
            get { return ResourceManager.GetString("POSIX_ERROR_10", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 100.
        /// </summary>
        internal static string POSIX_ERROR_100 {
            get { return ResourceManager.GetString("POSIX_ERROR_100", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 101.
        /// </summary>
        internal static string POSIX_ERROR_101 {
            get { return ResourceManager.GetString("POSIX_ERROR_101", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 102.
        /// </summary>
        internal static string POSIX_ERROR_102 {
            get { return ResourceManager.GetString("POSIX_ERROR_102", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 103.
        /// </summary>
        internal static string POSIX_ERROR_103 {
            get { return ResourceManager.GetString("POSIX_ERROR_103", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 104.
        /// </summary>
        internal static string POSIX_ERROR_104 {
            get { return ResourceManager.GetString("POSIX_ERROR_104", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 105.
        /// </summary>
        internal static string POSIX_ERROR_105 {
            get { return ResourceManager.GetString("POSIX_ERROR_105", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 106.
        /// </summary>
        internal static string POSIX_ERROR_106 {
            get { return ResourceManager.GetString("POSIX_ERROR_106", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 107.
        /// </summary>
        internal static string POSIX_ERROR_107 {
            get { return ResourceManager.GetString("POSIX_ERROR_107", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 108.
        /// </summary>
        internal static string POSIX_ERROR_108 {
            get { return ResourceManager.GetString("POSIX_ERROR_108", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 109.
        /// </summary>
        internal static string POSIX_ERROR_109 {
            get { return ResourceManager.GetString("POSIX_ERROR_109", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 11.
        /// </summary>
        internal static string POSIX_ERROR_11 {
            get { return ResourceManager.GetString("POSIX_ERROR_11", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 110.
        /// </summary>
        internal static string POSIX_ERROR_110 {
            get { return ResourceManager.GetString("POSIX_ERROR_110", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 111.
        /// </summary>
        internal static string POSIX_ERROR_111 {
            get { return ResourceManager.GetString("POSIX_ERROR_111", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 112.
        /// </summary>
        internal static string POSIX_ERROR_112 {
            get { return ResourceManager.GetString("POSIX_ERROR_112", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 113.
        /// </summary>
        internal static string POSIX_ERROR_113 {
            get { return ResourceManager.GetString("POSIX_ERROR_113", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 114.
        /// </summary>
        internal static string POSIX_ERROR_114 {
            get { return ResourceManager.GetString("POSIX_ERROR_114", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 115.
        /// </summary>
        internal static string POSIX_ERROR_115 {
            get { return ResourceManager.GetString("POSIX_ERROR_115", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 116.
        /// </summary>
        internal static string POSIX_ERROR_116 {
            get { return ResourceManager.GetString("POSIX_ERROR_116", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 117.
        /// </summary>
        internal static string POSIX_ERROR_117 {
            get { return ResourceManager.GetString("POSIX_ERROR_117", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 118.
        /// </summary>
        internal static string POSIX_ERROR_118 {
            get { return ResourceManager.GetString("POSIX_ERROR_118", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 119.
        /// </summary>
        internal static string POSIX_ERROR_119 {
            get { return ResourceManager.GetString("POSIX_ERROR_119", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 12.
        /// </summary>
        internal static string POSIX_ERROR_12 {
            get { return ResourceManager.GetString("POSIX_ERROR_12", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 120.
        /// </summary>
        internal static string POSIX_ERROR_120 {
            get { return ResourceManager.GetString("POSIX_ERROR_120", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 121.
        /// </summary>
        internal static string POSIX_ERROR_121 {
            get { return ResourceManager.GetString("POSIX_ERROR_121", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 122.
        /// </summary>
        internal static string POSIX_ERROR_122 {
            get { return ResourceManager.GetString("POSIX_ERROR_122", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 123.
        /// </summary>
        internal static string POSIX_ERROR_123 {
            get { return ResourceManager.GetString("POSIX_ERROR_123", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 124.
        /// </summary>
        internal static string POSIX_ERROR_124 {
            get { return ResourceManager.GetString("POSIX_ERROR_124", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 125.
        /// </summary>
        internal static string POSIX_ERROR_125 {
            get { return ResourceManager.GetString("POSIX_ERROR_125", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 126.
        /// </summary>
        internal static string POSIX_ERROR_126 {
            get { return ResourceManager.GetString("POSIX_ERROR_126", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 127.
        /// </summary>
        internal static string POSIX_ERROR_127 {
            get { return ResourceManager.GetString("POSIX_ERROR_127", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 128.
        /// </summary>
        internal static string POSIX_ERROR_128 {
            get { return ResourceManager.GetString("POSIX_ERROR_128", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 129.
        /// </summary>
        internal static string POSIX_ERROR_129 {
            get { return ResourceManager.GetString("POSIX_ERROR_129", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 13.
        /// </summary>
        internal static string POSIX_ERROR_13 {
            get { return ResourceManager.GetString("POSIX_ERROR_13", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 130.
        /// </summary>
        internal static string POSIX_ERROR_130 {
            get { return ResourceManager.GetString("POSIX_ERROR_130", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 131.
        /// </summary>
        internal static string POSIX_ERROR_131 {
            get { return ResourceManager.GetString("POSIX_ERROR_131", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 132.
        /// </summary>
        internal static string POSIX_ERROR_132 {
            get { return ResourceManager.GetString("POSIX_ERROR_132", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 14.
        /// </summary>
        internal static string POSIX_ERROR_14 {
            get { return ResourceManager.GetString("POSIX_ERROR_14", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 15.
        /// </summary>
        internal static string POSIX_ERROR_15 {
            get { return ResourceManager.GetString("POSIX_ERROR_15", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 16.
        /// </summary>
        internal static string POSIX_ERROR_16 {
            get { return ResourceManager.GetString("POSIX_ERROR_16", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 17.
        /// </summary>
        internal static string POSIX_ERROR_17 {
            get { return ResourceManager.GetString("POSIX_ERROR_17", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 18.
        /// </summary>
        internal static string POSIX_ERROR_18 {
            get { return ResourceManager.GetString("POSIX_ERROR_18", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 19.
        /// </summary>
        internal static string POSIX_ERROR_19 {
            get { return ResourceManager.GetString("POSIX_ERROR_19", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 2.
        /// </summary>
        internal static string POSIX_ERROR_2 {
            get { return ResourceManager.GetString("POSIX_ERROR_2", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 20.
        /// </summary>
        internal static string POSIX_ERROR_20 {
            get { return ResourceManager.GetString("POSIX_ERROR_20", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 21.
        /// </summary>
        internal static string POSIX_ERROR_21 {
            get { return ResourceManager.GetString("POSIX_ERROR_21", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 22.
        /// </summary>
        internal static string POSIX_ERROR_22 {
            get { return ResourceManager.GetString("POSIX_ERROR_22", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 23.
        /// </summary>
        internal static string POSIX_ERROR_23 {
            get { return ResourceManager.GetString("POSIX_ERROR_23", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 24.
        /// </summary>
        internal static string POSIX_ERROR_24 {
            get { return ResourceManager.GetString("POSIX_ERROR_24", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 25.
        /// </summary>
        internal static string POSIX_ERROR_25 {
            get { return ResourceManager.GetString("POSIX_ERROR_25", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 26.
        /// </summary>
        internal static string POSIX_ERROR_26 {
            get { return ResourceManager.GetString("POSIX_ERROR_26", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 27.
        /// </summary>
        internal static string POSIX_ERROR_27 {
            get { return ResourceManager.GetString("POSIX_ERROR_27", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 28.
        /// </summary>
        internal static string POSIX_ERROR_28 {
            get { return ResourceManager.GetString("POSIX_ERROR_28", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 29.
        /// </summary>
        internal static string POSIX_ERROR_29 {
            get { return ResourceManager.GetString("POSIX_ERROR_29", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 3.
        /// </summary>
        internal static string POSIX_ERROR_3 {
            get { return ResourceManager.GetString("POSIX_ERROR_3", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 30.
        /// </summary>
        internal static string POSIX_ERROR_30 {
            get { return ResourceManager.GetString("POSIX_ERROR_30", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 31.
        /// </summary>
        internal static string POSIX_ERROR_31 {
            get { return ResourceManager.GetString("POSIX_ERROR_31", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 32.
        /// </summary>
        internal static string POSIX_ERROR_32 {
            get { return ResourceManager.GetString("POSIX_ERROR_32", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 33.
        /// </summary>
        internal static string POSIX_ERROR_33 {
            get { return ResourceManager.GetString("POSIX_ERROR_33", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 34.
        /// </summary>
        internal static string POSIX_ERROR_34 {
            get { return ResourceManager.GetString("POSIX_ERROR_34", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 35.
        /// </summary>
        internal static string POSIX_ERROR_35 {
            get { return ResourceManager.GetString("POSIX_ERROR_35", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 36.
        /// </summary>
        internal static string POSIX_ERROR_36 {
            get { return ResourceManager.GetString("POSIX_ERROR_36", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 37.
        /// </summary>
        internal static string POSIX_ERROR_37 {
            get { return ResourceManager.GetString("POSIX_ERROR_37", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 38.
        /// </summary>
        internal static string POSIX_ERROR_38 {
            get { return ResourceManager.GetString("POSIX_ERROR_38", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 39.
        /// </summary>
        internal static string POSIX_ERROR_39 {
            get { return ResourceManager.GetString("POSIX_ERROR_39", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 4.
        /// </summary>
        internal static string POSIX_ERROR_4 {
            get { return ResourceManager.GetString("POSIX_ERROR_4", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 40.
        /// </summary>
        internal static string POSIX_ERROR_40 {
            get { return ResourceManager.GetString("POSIX_ERROR_40", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 41.
        /// </summary>
        internal static string POSIX_ERROR_41 {
            get { return ResourceManager.GetString("POSIX_ERROR_41", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 42.
        /// </summary>
        internal static string POSIX_ERROR_42 {
            get { return ResourceManager.GetString("POSIX_ERROR_42", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 43.
        /// </summary>
        internal static string POSIX_ERROR_43 {
            get { return ResourceManager.GetString("POSIX_ERROR_43", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 44.
        /// </summary>
        internal static string POSIX_ERROR_44 {
            get { return ResourceManager.GetString("POSIX_ERROR_44", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 45.
        /// </summary>
        internal static string POSIX_ERROR_45 {
            get { return ResourceManager.GetString("POSIX_ERROR_45", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 46.
        /// </summary>
        internal static string POSIX_ERROR_46 {
            get { return ResourceManager.GetString("POSIX_ERROR_46", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 47.
        /// </summary>
        internal static string POSIX_ERROR_47 {
            get { return ResourceManager.GetString("POSIX_ERROR_47", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 48.
        /// </summary>
        internal static string POSIX_ERROR_48 {
            get { return ResourceManager.GetString("POSIX_ERROR_48", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 49.
        /// </summary>
        internal static string POSIX_ERROR_49 {
            get { return ResourceManager.GetString("POSIX_ERROR_49", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 5.
        /// </summary>
        internal static string POSIX_ERROR_5 {
            get { return ResourceManager.GetString("POSIX_ERROR_5", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 50.
        /// </summary>
        internal static string POSIX_ERROR_50 {
            get { return ResourceManager.GetString("POSIX_ERROR_50", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 51.
        /// </summary>
        internal static string POSIX_ERROR_51 {
            get { return ResourceManager.GetString("POSIX_ERROR_51", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 52.
        /// </summary>
        internal static string POSIX_ERROR_52 {
            get { return ResourceManager.GetString("POSIX_ERROR_52", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 53.
        /// </summary>
        internal static string POSIX_ERROR_53 {
            get { return ResourceManager.GetString("POSIX_ERROR_53", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 54.
        /// </summary>
        internal static string POSIX_ERROR_54 {
            get { return ResourceManager.GetString("POSIX_ERROR_54", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 55.
        /// </summary>
        internal static string POSIX_ERROR_55 {
            get { return ResourceManager.GetString("POSIX_ERROR_55", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 56.
        /// </summary>
        internal static string POSIX_ERROR_56 {
            get { return ResourceManager.GetString("POSIX_ERROR_56", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 57.
        /// </summary>
        internal static string POSIX_ERROR_57 {
            get { return ResourceManager.GetString("POSIX_ERROR_57", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 59.
        /// </summary>
        internal static string POSIX_ERROR_59 {
            get { return ResourceManager.GetString("POSIX_ERROR_59", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 6.
        /// </summary>
        internal static string POSIX_ERROR_6 {
            get { return ResourceManager.GetString("POSIX_ERROR_6", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 60.
        /// </summary>
        internal static string POSIX_ERROR_60 {
            get { return ResourceManager.GetString("POSIX_ERROR_60", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 61.
        /// </summary>
        internal static string POSIX_ERROR_61 {
            get { return ResourceManager.GetString("POSIX_ERROR_61", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 62.
        /// </summary>
        internal static string POSIX_ERROR_62 {
            get { return ResourceManager.GetString("POSIX_ERROR_62", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 63.
        /// </summary>
        internal static string POSIX_ERROR_63 {
            get { return ResourceManager.GetString("POSIX_ERROR_63", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 64.
        /// </summary>
        internal static string POSIX_ERROR_64 {
            get { return ResourceManager.GetString("POSIX_ERROR_64", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 65.
        /// </summary>
        internal static string POSIX_ERROR_65 {
            get { return ResourceManager.GetString("POSIX_ERROR_65", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 66.
        /// </summary>
        internal static string POSIX_ERROR_66 {
            get { return ResourceManager.GetString("POSIX_ERROR_66", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 67.
        /// </summary>
        internal static string POSIX_ERROR_67 {
            get { return ResourceManager.GetString("POSIX_ERROR_67", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 68.
        /// </summary>
        internal static string POSIX_ERROR_68 {
            get { return ResourceManager.GetString("POSIX_ERROR_68", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 69.
        /// </summary>
        internal static string POSIX_ERROR_69 {
            get { return ResourceManager.GetString("POSIX_ERROR_69", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 7.
        /// </summary>
        internal static string POSIX_ERROR_7 {
            get { return ResourceManager.GetString("POSIX_ERROR_7", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 70.
        /// </summary>
        internal static string POSIX_ERROR_70 {
            get { return ResourceManager.GetString("POSIX_ERROR_70", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 71.
        /// </summary>
        internal static string POSIX_ERROR_71 {
            get { return ResourceManager.GetString("POSIX_ERROR_71", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 72.
        /// </summary>
        internal static string POSIX_ERROR_72 {
            get { return ResourceManager.GetString("POSIX_ERROR_72", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 73.
        /// </summary>
        internal static string POSIX_ERROR_73 {
            get { return ResourceManager.GetString("POSIX_ERROR_73", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 74.
        /// </summary>
        internal static string POSIX_ERROR_74 {
            get { return ResourceManager.GetString("POSIX_ERROR_74", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 75.
        /// </summary>
        internal static string POSIX_ERROR_75 {
            get { return ResourceManager.GetString("POSIX_ERROR_75", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 76.
        /// </summary>
        internal static string POSIX_ERROR_76 {
            get { return ResourceManager.GetString("POSIX_ERROR_76", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 77.
        /// </summary>
        internal static string POSIX_ERROR_77 {
            get { return ResourceManager.GetString("POSIX_ERROR_77", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 78.
        /// </summary>
        internal static string POSIX_ERROR_78 {
            get { return ResourceManager.GetString("POSIX_ERROR_78", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 79.
        /// </summary>
        internal static string POSIX_ERROR_79 {
            get { return ResourceManager.GetString("POSIX_ERROR_79", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 8.
        /// </summary>
        internal static string POSIX_ERROR_8 {
            get { return ResourceManager.GetString("POSIX_ERROR_8", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 80.
        /// </summary>
        internal static string POSIX_ERROR_80 {
            get { return ResourceManager.GetString("POSIX_ERROR_80", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 81.
        /// </summary>
        internal static string POSIX_ERROR_81 {
            get { return ResourceManager.GetString("POSIX_ERROR_81", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 82.
        /// </summary>
        internal static string POSIX_ERROR_82 {
            get { return ResourceManager.GetString("POSIX_ERROR_82", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 83.
        /// </summary>
        internal static string POSIX_ERROR_83 {
            get { return ResourceManager.GetString("POSIX_ERROR_83", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 84.
        /// </summary>
        internal static string POSIX_ERROR_84 {
            get { return ResourceManager.GetString("POSIX_ERROR_84", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 85.
        /// </summary>
        internal static string POSIX_ERROR_85 {
            get { return ResourceManager.GetString("POSIX_ERROR_85", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 86.
        /// </summary>
        internal static string POSIX_ERROR_86 {
            get { return ResourceManager.GetString("POSIX_ERROR_86", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 87.
        /// </summary>
        internal static string POSIX_ERROR_87 {
            get { return ResourceManager.GetString("POSIX_ERROR_87", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 88.
        /// </summary>
        internal static string POSIX_ERROR_88 {
            get { return ResourceManager.GetString("POSIX_ERROR_88", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 89.
        /// </summary>
        internal static string POSIX_ERROR_89 {
            get { return ResourceManager.GetString("POSIX_ERROR_89", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 9.
        /// </summary>
        internal static string POSIX_ERROR_9 {
            get { return ResourceManager.GetString("POSIX_ERROR_9", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 90.
        /// </summary>
        internal static string POSIX_ERROR_90 {
            get { return ResourceManager.GetString("POSIX_ERROR_90", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 91.
        /// </summary>
        internal static string POSIX_ERROR_91 {
            get { return ResourceManager.GetString("POSIX_ERROR_91", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 92.
        /// </summary>
        internal static string POSIX_ERROR_92 {
            get { return ResourceManager.GetString("POSIX_ERROR_92", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 93.
        /// </summary>
        internal static string POSIX_ERROR_93 {
            get { return ResourceManager.GetString("POSIX_ERROR_93", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 94.
        /// </summary>
        internal static string POSIX_ERROR_94 {
            get { return ResourceManager.GetString("POSIX_ERROR_94", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 95.
        /// </summary>
        internal static string POSIX_ERROR_95 {
            get { return ResourceManager.GetString("POSIX_ERROR_95", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 96.
        /// </summary>
        internal static string POSIX_ERROR_96 {
            get { return ResourceManager.GetString("POSIX_ERROR_96", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 97.
        /// </summary>
        internal static string POSIX_ERROR_97 {
            get { return ResourceManager.GetString("POSIX_ERROR_97", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 98.
        /// </summary>
        internal static string POSIX_ERROR_98 {
            get { return ResourceManager.GetString("POSIX_ERROR_98", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Posix error 99.
        /// </summary>
        internal static string POSIX_ERROR_99 {
            get { return ResourceManager.GetString("POSIX_ERROR_99", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Publication status non sync.
        /// </summary>
        internal static string PUBLICATION_STATUS_NON_SYNC {
            get { return ResourceManager.GetString("PUBLICATION_STATUS_NON_SYNC", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Publication status sync.
        /// </summary>
        internal static string PUBLICATION_STATUS_SYNC {
            get { return ResourceManager.GetString("PUBLICATION_STATUS_SYNC", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Query right change permission.
        /// </summary>
        internal static string QUERY_RIGHT_CHANGE_PERMISSION {
            get { return ResourceManager.GetString("QUERY_RIGHT_CHANGE_PERMISSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Query right delete.
        /// </summary>
        internal static string QUERY_RIGHT_DELETE {
            get { return ResourceManager.GetString("QUERY_RIGHT_DELETE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Query right modify.
        /// </summary>
        internal static string QUERY_RIGHT_MODIFY {
            get { return ResourceManager.GetString("QUERY_RIGHT_MODIFY", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Query right read.
        /// </summary>
        internal static string QUERY_RIGHT_READ {
            get { return ResourceManager.GetString("QUERY_RIGHT_READ", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Role right change definition.
        /// </summary>
        internal static string ROLE_RIGHT_CHANGE_DEFINITION {
            get { return ResourceManager.GetString("ROLE_RIGHT_CHANGE_DEFINITION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Role right change membership.
        /// </summary>
        internal static string ROLE_RIGHT_CHANGE_MEMBERSHIP {
            get { return ResourceManager.GetString("ROLE_RIGHT_CHANGE_MEMBERSHIP", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Role right change permission.
        /// </summary>
        internal static string ROLE_RIGHT_CHANGE_PERMISSION {
            get { return ResourceManager.GetString("ROLE_RIGHT_CHANGE_PERMISSION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session state completed.
        /// </summary>
        internal static string SESSION_STATE_COMPLETED {
            get { return ResourceManager.GetString("SESSION_STATE_COMPLETED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session state disconnected.
        /// </summary>
        internal static string SESSION_STATE_DISCONNECTED {
            get { return ResourceManager.GetString("SESSION_STATE_DISCONNECTED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session state inprogress.
        /// </summary>
        internal static string SESSION_STATE_INPROGRESS {
            get { return ResourceManager.GetString("SESSION_STATE_INPROGRESS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session state terminated.
        /// </summary>
        internal static string SESSION_STATE_TERMINATED {
            get { return ResourceManager.GetString("SESSION_STATE_TERMINATED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session state unknown.
        /// </summary>
        internal static string SESSION_STATE_UNKNOWN {
            get { return ResourceManager.GetString("SESSION_STATE_UNKNOWN", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session status keep forever.
        /// </summary>
        internal static string SESSION_STATUS_KEEP_FOREVER {
            get { return ResourceManager.GetString("SESSION_STATUS_KEEP_FOREVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session status none.
        /// </summary>
        internal static string SESSION_STATUS_NONE {
            get { return ResourceManager.GetString("SESSION_STATUS_NONE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session status pending for action.
        /// </summary>
        internal static string SESSION_STATUS_PENDING_FOR_ACTION {
            get { return ResourceManager.GetString("SESSION_STATUS_PENDING_FOR_ACTION", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session status reviewed.
        /// </summary>
        internal static string SESSION_STATUS_REVIEWED {
            get { return ResourceManager.GetString("SESSION_STATUS_REVIEWED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session status to be deleted.
        /// </summary>
        internal static string SESSION_STATUS_TO_BE_DELETED {
            get { return ResourceManager.GetString("SESSION_STATUS_TO_BE_DELETED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Session status to be reviewed.
        /// </summary>
        internal static string SESSION_STATUS_TO_BE_REVIEWED {
            get { return ResourceManager.GetString("SESSION_STATUS_TO_BE_REVIEWED", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Site type adsite.
        /// </summary>
        internal static string SITE_TYPE_ADSITE {
            get { return ResourceManager.GetString("SITE_TYPE_ADSITE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Site type subnet.
        /// </summary>
        internal static string SITE_TYPE_SUBNET {
            get { return ResourceManager.GetString("SITE_TYPE_SUBNET", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sql error identifier too long.
        /// </summary>
        internal static string SQL_ERROR_IDENTIFIER_TOO_LONG {
            get { return ResourceManager.GetString("SQL_ERROR_IDENTIFIER_TOO_LONG", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sql error invalid character.
        /// </summary>
        internal static string SQL_ERROR_INVALID_CHARACTER {
            get { return ResourceManager.GetString("SQL_ERROR_INVALID_CHARACTER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Day: {0}.
        /// </summary>
        internal static string TEXT_DAY {
            get { return ResourceManager.GetString("TEXT_DAY", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Days: {0}.
        /// </summary>
        internal static string TEXT_DAYS {
            get { return ResourceManager.GetString("TEXT_DAYS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Gb: {0}.
        /// </summary>
        internal static string TEXT_GB {
            get { return ResourceManager.GetString("TEXT_GB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hour: {0}.
        /// </summary>
        internal static string TEXT_HOUR {
            get { return ResourceManager.GetString("TEXT_HOUR", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hours: {0}.
        /// </summary>
        internal static string TEXT_HOURS {
            get { return ResourceManager.GetString("TEXT_HOURS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Kb: {0}.
        /// </summary>
        internal static string TEXT_KB {
            get { return ResourceManager.GetString("TEXT_KB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mb: {0}.
        /// </summary>
        internal static string TEXT_MB {
            get { return ResourceManager.GetString("TEXT_MB", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minute: {0}.
        /// </summary>
        internal static string TEXT_MINUTE {
            get { return ResourceManager.GetString("TEXT_MINUTE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Minutes: {0}.
        /// </summary>
        internal static string TEXT_MINUTES {
            get { return ResourceManager.GetString("TEXT_MINUTES", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Second: {0}.
        /// </summary>
        internal static string TEXT_SECOND {
            get { return ResourceManager.GetString("TEXT_SECOND", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Seconds: {0}.
        /// </summary>
        internal static string TEXT_SECONDS {
            get { return ResourceManager.GetString("TEXT_SECONDS", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Versiondatabasetype audit server.
        /// </summary>
        internal static string VERSIONDATABASETYPE_AUDIT_SERVER {
            get { return ResourceManager.GetString("VERSIONDATABASETYPE_AUDIT_SERVER", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Versiondatabasetype audit store database.
        /// </summary>
        internal static string VERSIONDATABASETYPE_AUDIT_STORE_DATABASE {
            get { return ResourceManager.GetString("VERSIONDATABASETYPE_AUDIT_STORE_DATABASE", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to Versiondatabasetype reporting database.
        /// </summary>
        internal static string VERSIONDATABASETYPE_REPORTING_DATABASE {
            get { return ResourceManager.GetString("VERSIONDATABASETYPE_REPORTING_DATABASE", resourceCulture); }
        }
    }
}
