/*
 * Returns every recorded event of one session in sequence order, each with the name and role of
 * the desktop it occurred on, read from the audit store that auditDatabaseId selects.
 * StoredProcedure checks the client version, then replay permission, then builds the query text.
 * It opens a connection to that audit store and passes the command to Execute, which works with
 * the column mappings declared on Output. Input supplies the parameter values, and Variables names
 * the parameters the query refers to. Any SqlException raised while connecting or running is
 * passed to RaiseError.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    using SessionTable = Zalmevik.DirectAudit.GatewayDatabase.Tables.Session;

    public class WindowsGetEventDesktopInfo
        : GatewayStoredProcedure<WindowsGetEventDesktopInfo, WindowsGetEventDesktopInfo.Input,
                                 WindowsGetEventDesktopInfo.Output, WindowsGetEventDesktopInfo.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = ExecuteBy.User)]
        [SqlProcedure(Name = "WindowsGetEventDesktopInfo")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            // The version check comes first, so a mismatched client is handled before the
            // permission lookup or any database access.
            CheckVersion(clientVersion);

            // Replay permission is decided per session and per audit database, and the query text
            // is built only after this check.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException(Strings.WindowsSessionReplayUnauthorized);
            }

            // The LEFT OUTER JOIN keeps events whose DesktopGuid has no DesktopInfo row, and for
            // those events DesktopName and RoleUsed come back NULL. Without the ORDER BY, SQL
            // would return rows in no set order; with it, events with sequence numbers 3, 1 and 2
            // come back as 1, 2, 3.
            string sql = Build("SELECT",
                                     "[WashEvent].[SessionId],",
                                     "[WashEvent].[SequenceNumber],",
                                     "[WashEvent].[SystemTime],",
                                     "[WashEvent].[TimeStamp],",
                                     "[WashEvent].[Event],",
                                     "[WashEvent].[DesktopGuid],",
                                     "[WashEvent].[IsAudit],",
                                     "[DesktopInfo].[DesktopName],",
                                     "[DesktopInfo].[RoleUsed]",
                               "FROM",
                                     typeof(WashEvent),
                               "LEFT OUTER JOIN ", typeof(DesktopInfo), "WITH (NOLOCK)", "ON [WashEvent].[DesktopGuid] = [DesktopInfo].[DesktopGuid] ",
                               "WHERE",
                                     "[WashEvent].[SessionId]" , "=" , Variables.SessionId,
                               "ORDER BY",
                                     "[WashEvent].[SequenceNumber]"
                            );


            try
            {
                // The same session id is looked up in whichever audit store the caller names. The
                // connection is opened on each call and disposed by the using block.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // Parameter values come from an Input built from the same two arguments,
                        // so their positions follow its InputMapping indices.
                        command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
                        Execute(command);
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlExceptions are caught here, and other exception types pass out of the
                // method unchanged.
                RaiseError(e);
            }
        }

        /// <summary>
        /// Carries the procedure's arguments into Parameters. InputMapping fixes SessionId at
        /// position 0 and AuditDatabaseId at position 1, whatever order the constructor assigns
        /// them in.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }
        }

        /// <summary>
        /// Describes one result row, and each field names its source table and column through
        /// ColumnMapping, in the same order as the SELECT list. The last two fields come from the
        /// outer-joined DesktopInfo table, so they can be empty for events without a matching
        /// desktop.
        /// </summary>
        public struct Output
        {
            // SessionId
            [ColumnMapping(typeof(WashEvent), (int)Col<WashEvent>.SessionId)]
            public Guid SessionId;

            // SequenceNumber
            [ColumnMapping(typeof(WashEvent), (int)Col<WashEvent>.SequenceNumber)]
            public Int32 SequenceNumber;

            // SystemTime
            [ColumnMapping(typeof(WashEvent), (int)Col<WashEvent>.SystemTime)]
            public Int64 SystemTime;

            // TimeStamp
            [ColumnMapping(typeof(WashEvent), (int)Col<WashEvent>.TimeStamp)]
            public Int64 TimeStamp;

            // Event
            [ColumnMapping(typeof(WashEvent), (int)Col<WashEvent>.Event)]
            public WashEventType Event;

            // DesktopGuid
            [ColumnMapping(typeof(WashEvent), (int)Col<WashEvent>.DesktopGuid)]
            public Guid DesktopGuid;

            // IsAudit
            [ColumnMapping(typeof(WashEvent), (int)Col<WashEvent>.IsAudit)]
            public bool IsAudit;

            // Desktop Name
            [ColumnMapping(typeof(DesktopInfo), (int)Col<DesktopInfo>.DesktopName)]
            public string DesktopName;

            // Role Used
            [ColumnMapping(typeof(DesktopInfo), (int)Col<DesktopInfo>.RoleUsed)]
            public string RoleUsed;
        }

        /// <summary>
        /// Declares the two input parameters. Variables.SessionId is the value the WHERE clause
        /// compares against.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Input)]
            AuditDatabaseId,
        }
    }
}
