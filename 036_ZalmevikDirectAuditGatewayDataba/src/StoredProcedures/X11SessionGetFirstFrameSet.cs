/*
 * Returns the first recorded X11 frame set of a session. That is the single X11Data row with the
 * lowest SequenceNumber for the session, or an empty result if the session has no rows. The
 * procedure first passes the client version to CheckVersion and then asks CanReplayAuditTrail
 * about the session, calling RaiseUnauthorizedException when replay is refused. Only after these
 * checks does it connect to the audit store picked by auditDatabaseId and run the query. Rows are
 * read with sequential access, and a SqlException is passed to RaiseError.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System.Data;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class X11SessionGetFirstFrameSet : GatewayStoredProcedure<X11SessionGetFirstFrameSet, X11SessionGetFirstFrameSet.Input, X11SessionGetFirstFrameSet.Output, X11SessionGetFirstFrameSet.Variables>
    {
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


        public struct Output
        {
            /// <summary>
            /// Data is SqlBytes and comes last both in this struct and in the SELECT list, which
            /// suits the sequential read used below.
            /// </summary>
            [ColumnMapping(typeof(X11Data), 3)]
            public Int64 SystemTime;			// X11Data.SystemTime
            [ColumnMapping(typeof(X11Data), 4)]
            public Int64 TimeStamp;			// X11Data.TimeStamp
            [ColumnMapping(typeof(X11Data), 5)]
            public SqlBytes Data;			// X11Data.Data
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            AuditDatabaseId,
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "X11SessionGetFirstFrameSet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
        {
            CheckVersion(clientVersion);

            // The check uses the same session id and database id that later select the data, and
            // it runs before any connection to the audit store is opened.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
                RaiseUnauthorizedException(@"You have no permission to replay this Linux Desktop session");

            // TOP(1) with an ascending SequenceNumber picks the earliest frame set. NOLOCK reads
            // without waiting on locks, so rows that are still uncommitted can be returned.
            string query = @" SELECT TOP(1)   [X11Data].[SystemTime] ,  [X11Data].[TimeStamp] ,  [X11Data].[Data]   FROM  [X11Data]  WITH (NOLOCK)  WHERE  [X11Data].[SessionId]  =  @SessionId  ORDER BY  [X11Data].[SequenceNumber]  ASC ";

            try
            {
				string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

				using (SqlConnection innerConnection = new SqlConnection(connectionString))
                {
                    innerConnection.Open();

                    using (SqlCommand sqlCommand = CreateCommand(innerConnection, query))
                    {
                        sqlCommand.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter(@"@SessionId", typeof (System.Guid), sessionId),
                            InputParameter(@"@AuditDatabaseId", typeof (int), auditDatabaseId),
                        });
                        // SequentialAccess lets the reader stream the large Data column instead of
                        // buffering the whole row. In exchange, the columns must be read in SELECT
                        // order.
                        Execute(sqlCommand, CommandBehavior.SequentialAccess);
                    }
                }
            }
            catch (SqlException ex)
            {
                RaiseError(ex);
            }
        }
    }
}
