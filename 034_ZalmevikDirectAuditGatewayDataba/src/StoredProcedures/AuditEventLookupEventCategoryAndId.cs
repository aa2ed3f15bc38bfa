namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics.CodeAnalysis;
    using Tables;
    using Common;

    /// <summary>
    /// Store procedure to check available event type.
    /// </summary>
    public class AuditEventLookupEventCategoryAndId : GatewayStoredProcedure<AuditEventLookupEventCategoryAndId, AuditEventLookupEventCategoryAndId.Input, AuditEventLookupEventCategoryAndId.Output, AuditEventLookupEventCategoryAndId.Variables>
    {
        #region Run stored procedure

        /// <summary>
        /// Run a Lookup event category and id of a specific event or all events defined in local database.
        /// If event type is null or empty string, look up all as all events defined in local database.
        /// </summary>
        /// <param name="clientVersion">The version (in %.%.% style) of the calling client. This is automatically populated per SqlClr conventions.</param>
        /// <param name="eventTypes">An array of type which be looked up in local database, for example:("2:3:-1:-3")</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventLookupEventCategoryAndId")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string eventTypes, string role, short level, int auditDatabaseId)
        {
            // The version check comes first, so an incompatible client never reaches the
            // permission lookup.
            CheckVersion(clientVersion);
            // The permission is checked for the calling session through the context connection.
            // Event data is then read from a separate connection to the audit store.
            AccessRight accRight = new AccessRight("context connection=true");
            if (!accRight.HasAuditEventPermission(auditDatabaseId, Zalmevik.DirectAudit.Common.WindowsIdentity.AuditTrailRight.Read))
            {
                byte eMsg = 127; //Error_Kind
                // Severity 16 is returned to the caller as a user error, with state 127.
                string strSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", eMsg);
                using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // The connection string is resolved per audit database, so each ID can point at a
            // different store.
            string connStr = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();
                // The SQL is rebuilt here from eventTypes and level. RunSql builds it the same
                // way, so both paths return the same rows for the same input.
                using (SqlCommand cmd = CreateCommand(conn, GetSql(eventTypes, level)))
                {
                    Execute(cmd);
                }
            }
        }
        
        /// <summary>
        /// Get sql string.
        /// </summary>
        /// <param name="eventTypes"> Channel Name.</param>
        /// <param name="level">query level</param>
        /// <returns>sql string</returns>
        public static string GetSql(string eventTypes, short level)
        {
            // The event type clause is built even when eventTypes is null or empty, but GetSql
            // only uses it when eventTypes has text. An empty value therefore returns the category
            // and ID pairs for every event group.
            string eventTypeWhereClause = AuditEventGetEvent.BuildAuditTrailEventGroupSql(eventTypes);

            // A level of -1 adds no level filter. Any other value is compared as quoted text; for
            // example, level 2 adds "AND (Level='2')".
            string sql = SqlHelper.Build(
                "SELECT DISTINCT",
                BaseAuditEventGroup.Category,
                ",",
                BaseAuditEventGroup.EventID,
                "FROM",
                typeof(BaseAuditEventGroup),
                "WHERE",
                "1=1",
                string.IsNullOrEmpty(eventTypes) ? string.Empty : eventTypeWhereClause,
                level == -1? string.Empty : SqlHelper.Build("AND (", BaseAuditEventGroup.Level, "=", string.Format("'{0}'", level), ")")
                );

            // DISTINCT stops a category and event ID pair that appears in several group rows from
            // being returned more than once.
            return sql;
        }

        /// <summary>
        /// Run sql expression on query database and get result enumerable.
        /// </summary>
        /// <param name="input">Input struct include audidatabaseid,eventTypes parameters used for assemble sql</param>
        /// <returns>output</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static IEnumerable<Output> RunSql(Input input)
        {
            //Get connection string of Audit Event Database from Audit Server
            string connectionString = GetAuditStoreDatabaseConnectionString(input.AuditDatabaseId);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // RunSql is an iterator, so the connection opens only when enumeration starts. It
                // closes when enumeration ends or the enumerator is disposed.
                SqlCommand command = new SqlCommand(GetSql(input.EventTypes, input.Level), connection);
                SqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // Columns are read by position: ordinal 0 is the category and ordinal 1 is the
                    // event ID. Both must match the SELECT order in GetSql.
                    yield return new Output()
                    {
                        Category = reader.GetString(0),
                        EventId = reader.GetInt32(1)
                    };
                }
            }
        }
        #endregion
            
        #region Parameter metadata

        /// <summary>
        /// Input struct.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Audit event types.
            /// </summary>
            [InputMapping((int)Variables.EventTypes)]
            public string EventTypes;

            /// <summary>
            /// Audit trail role concated with splitter ':'
            /// </summary>
            [InputMapping((int)Variables.Role)]
            public string Role;

            /// <summary>
            /// Query level.
            /// </summary>
            [InputMapping((int)Variables.Level)]
            public short Level;

            /// <summary>
            /// The ID of the audit database.
            /// </summary>
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="eventTypes">channelName</param>
            /// <param name="role">concat with :</param>
            /// <param name="level">field level</param>
            /// <param name="auditDatabaseId">The ID of the audit database.</param>
            public Input(string eventTypes, string role,short level, int auditDatabaseId)
            {
                this.EventTypes = eventTypes;
                this.Role = role;
                this.Level = level;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Output struct.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Event Category.
            /// </summary>
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.Category)]
            public string Category;

            /// <summary>
            /// Event Id.   
            /// </summary>
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.EventID)]
            public int EventId;
        }

        /// <summary>
        /// Variables enumeration.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Audit event types
            /// </summary>
            [Variable(Direction.Input)]
            EventTypes,
            /// <summary>
            /// Field concat with : ,column.
            /// </summary>
            [Variable(Direction.Input)]
            Role,

            /// <summary>
            /// Field level.
            /// </summary>
            [Variable(Direction.Input)]
            Level,
                
            /// <summary>
            /// GetAuditDatabaseId.   
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }
        #endregion
    }
}
