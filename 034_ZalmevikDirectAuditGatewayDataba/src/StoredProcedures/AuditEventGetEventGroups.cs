namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Tables;
    using AccessRight = Zalmevik.DirectAudit.GatewayDatabase.AccessRight;

    /// <summary>
    /// Store procedure to run Get Event Groups for a version 3.0 audit trail.
    /// </summary>
    public class AuditEventGetEventGroups : GatewayStoredProcedure<AuditEventGetEventGroups, AuditEventGetEventGroups.Input, AuditEventGetEventGroups.Output, AuditEventGetEventGroups.Variables>
    {
        #region Run stored procedure

        /// <summary>
        /// Run a Get Event Groups.
        /// </summary>
        /// <param name="clientVersion">The version (in %.%.% style) of the calling client. This is automatically populated per SqlClr conventions.</param>
        /// <param name="auditDatabaseId">The ID of the audit database.</param>
        /// <param name="allEventGroups">Boolean indicating whether should return all event groups or only visible event groups.</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditEventGetEventGroups")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditDatabaseId, bool allEventGroups)
        {
            // The client version is checked first, so an incompatible caller reaches neither the
            // permission lookup nor the audit store query.
            CheckVersion(clientVersion);
            // The context connection is the calling session's own connection, so the permission
            // check is made for the user who ran the procedure.
            AccessRight accRight = new AccessRight("context connection=true");
            if (!accRight.HasAuditEventPermission(auditDatabaseId, AuditTrailRight.Read))
            {
                byte eMsg = 127; //Error_Kind
                // Severity 16 makes RAISERROR a user error that reaches the caller, with state
                // 127.
                string strSql = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", eMsg);
                using (SqlCommand cmd = SqlHelper.CreateCommand(strSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
            }

            // The "1=1" condition lets the visibility filter be added as an " AND ..." clause
            // without knowing whether an earlier condition exists. When allEventGroups is false,
            // only groups whose Visible column equals the text N'True' are returned. Rows are
            // sorted by group name.
            string sql = Build(
                "SELECT",
                "DISTINCT",
                BaseAuditEventGroup.EventGroup,
                ",",
                BaseAuditEventGroup.EventGroupDescription,
                "FROM",
                typeof(BaseAuditEventGroup),
                "WHERE",
                "1=1",
                allEventGroups ? string.Empty : SqlHelper.Build(" AND " , BaseAuditEventGroup.Visible, " = ", "N'True'"),
                "ORDER BY",
                BaseAuditEventGroup.EventGroup,
                "ASC");

            //Get connection string of Audit Event Database from Audit Server
            string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
            // The query runs against the audit store database looked up by ID, not against the
            // context connection.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // The traced SQL is the full statement text, including the visibility filter when
                // one was added.
                SqlTrace.Trace(conn, "sql = {0}", sql);
                using (SqlCommand cmd = CreateCommand(conn, sql))
                {
                    // Execute sends the result rows to the caller in the column order of Output:
                    // group name, then description.
                    Execute(cmd);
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
            /// The ID of the audit database.
            /// </summary>
            [InputMapping((int)Variables.AuditDatabaseId)]
            public int AuditDatabaseId;

            /// <summary>
            /// Boolean indicating whether to return all event groups or only visible ones.
            /// </summary>
            [InputMapping((int)Variables.AllEventGroups)]
            public bool AllEventGroups;

            /// <summary>
            /// Initializes a new instance of the <see cref="Input"/> struct.
            /// </summary>
            /// <param name="auditDatabaseId">The ID of the audit database.</param>
            /// <param name="allEventGroups">Boolean indicating whether to return all event groups or only visible ones.</param>
            public Input(int auditDatabaseId, bool allEventGroups)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.AllEventGroups = allEventGroups;
            }
        }

        /// <summary>
        /// Output struct.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The event group.
            /// </summary>
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.EventGroup)]
            public string EventGroup;

            /// <summary>
            /// The description of the event group.
            /// </summary>
            [ColumnMapping(typeof(BaseAuditEventGroup), BaseAuditEventGroup.EventGroupDescription)]
            public string EventGroupDescription;
        }

        /// <summary>
        /// Variables enumeration.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// The ID of the audit database.
            /// </summary>
            [Variable(Direction.Input)]
            AuditDatabaseId,
            /// <summary>
            /// Boolean indicating whether to return all event groups or only visible ones.
            /// </summary>
            [Variable(Direction.Input)]
            AllEventGroups,
        }
        #endregion
    }
}
