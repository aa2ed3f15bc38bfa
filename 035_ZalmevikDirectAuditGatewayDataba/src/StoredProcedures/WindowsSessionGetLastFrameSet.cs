/*
 * Returns the latest stored frame set of one session, meaning the WashData row with the highest
 * SequenceNumber, with its SystemTime, TimeStamp and Data columns. That row comes from the audit
 * store that auditDatabaseId selects. After the version and replay checks, StoredProcedure builds
 * a TOP(1) query, binds the two inputs by name and runs it with sequential access. Output maps the
 * three returned columns, and any SqlException goes to RaiseError.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;

    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    public class WindowsSessionGetLastFrameSet
        : GatewayStoredProcedure<WindowsSessionGetLastFrameSet, WindowsSessionGetLastFrameSet.Input,
                                 WindowsSessionGetLastFrameSet.Output, WindowsSessionGetLastFrameSet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = ExecuteBy.User)]
        [SqlProcedure(Name = "WindowsSessionGetLastFrameSet")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException(Strings.WindowsSessionReplayUnauthorized);
            }

            // Descending order makes TOP(1) pick the last row: for sequence numbers 5, 6 and 9 it
            // returns row 9. A session with no WashData rows gives an empty result.
            string sql = Build
                (" SELECT TOP(1) ", Col<WashData>.SystemTime, ", ", Col<WashData>.TimeStamp, ", ", Col<WashData>.Data,
                 " FROM ", typeof (WashData), " WITH (NOLOCK) ",
                 " WHERE ", Col<WashData>.SessionId, "=", Variables.SessionId,
                 " ORDER BY ", Col<WashData>.SequenceNumber, " DESC ");

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, sql))
                    {
                        // The parameter names are written out here rather than taken from an
                        // Input, so they have to stay in step with the names the query text uses.
                        command.Parameters.AddRange(new SqlParameter[] 
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@AuditDatabaseId", typeof(Int32), auditDatabaseId), 
                        });
                        // With SequentialAccess the reader streams columns in SELECT order instead
                        // of buffering the whole row, which suits the Data column. The Output
                        // field order therefore has to match the SELECT list.
                        Execute(command, CommandBehavior.SequentialAccess);
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }

        /// <summary>
        /// Holds the same two arguments at positions 0 and 1.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public int AuditDatabaseId;

            public Input(Guid sessionId, int auditDatabaseId)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Field order matches the SELECT list, SystemTime then TimeStamp then Data. Data is
        /// SqlBytes so the frame can be read as a stream.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(WashData), (int)Col<WashData>.SystemTime)]
            public Int64 SystemTime;

            [ColumnMapping(typeof(WashData), (int)Col<WashData>.TimeStamp)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(WashData), (int)Col<WashData>.Data)]
            public SqlBytes Data;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,

            [Variable(Direction.Input)]
            AuditDatabaseId
        }
    }
}
