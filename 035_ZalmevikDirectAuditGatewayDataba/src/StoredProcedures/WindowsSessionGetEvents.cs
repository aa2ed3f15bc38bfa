/*
 * Streams every recorded event row of one Windows session from its audit store database, ordered
 * by sequence number. The static StoredProcedure entry point first checks the client version and
 * the caller's permission to replay the session. It then builds the query with Build over the
 * WashEvent table and opens a connection to the store picked by auditDatabaseId. Finally it binds
 * the arguments through Input and Parameters and hands the command to Execute. Input describes the
 * arguments, Output describes the columns of each returned row, and Variables names the parameters
 * the query refers to.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Security.Principal;

    [Obsolete("19.35.0.0")]
    public class WindowsSessionGetEvents : GatewayStoredProcedure<WindowsSessionGetEvents, WindowsSessionGetEvents.Input, WindowsSessionGetEvents.Output, WindowsSessionGetEvents.Variables>
    {
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "WindowsSessionGetEvents")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // The version and permission checks come before the query is built or any connection
            // to the audit store is opened.
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Windows session");
            }

            // WITH (NOLOCK) lets the read proceed without taking shared locks, so rows not yet
            // committed can appear, and ORDER BY SequenceNumber returns the events in their
            // recorded order.
            string sql = Build(
                "SELECT", AllColumns,
                "FROM", typeof(Tables.WashEvent), "WITH (NOLOCK)",
                "WHERE", Tables.WashEvent.SessionId, "=", Variables.SessionId,
                "ORDER BY",    Tables.WashEvent.SequenceNumber);

            try
            {
                // Each audit store database has its own connection string, found from
                // auditDatabaseId, and a SqlException raised here, by Open or by Execute ends up
                // in the catch below.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    conn.Open();
                    // The nested using blocks dispose the command and then the connection, even
                    // when Execute throws.
                    using (var command = CreateCommand(conn, sql))
                    {
                        // Parameters turns the Input struct into the command's SQL parameters, and
                        // its fields carry InputMapping indexes 0 and 1.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException exp)
            {
                // Only SqlException is caught and passed to RaiseError, and any other exception
                // type propagates unchanged.
                RaiseError(exp);
            }
        }

        public struct Input
        {
            [Common.SqlClr.InputMapping(0)]
            public Guid SessionId;

            [Common.SqlClr.InputMapping(1)]
            public Int32 AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Each field maps one returned column to its WashEvent column number, from 1 for SessionId
        /// to 13 for Height.
        /// </summary>
        public struct Output
        {
            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 1)]
            public Guid SessionId;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 2)]
            public Int32 SequenceNumber;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 3)]
            public Int64 SystemTime;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 4)]
            public Int64 TimeStamp;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 5)]
            public WashEventType Event;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 6)]
            public Int32 Pid;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 7)]
            public Int64 WindowId;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 8)]
            public String Module;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 9)]
            public String Text;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 10)]
            public Int32 X;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 11)]
            public Int32 Y;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 12)]
            public Int32 Width;

            [Common.SqlClr.ColumnMapping(typeof(Tables.WashEvent), 13)]
            public Int32 Height;
        }

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            AuditDatabaseId
        }
    }
}
