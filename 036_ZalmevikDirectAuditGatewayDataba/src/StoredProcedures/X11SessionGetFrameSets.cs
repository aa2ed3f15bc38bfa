/*
 * Returns a session's X11 frame sets from a requested time onward, starting one frame before that
 * time. One batch first finds the time stamp of the last frame earlier than StartFrom, then
 * selects every frame at or after that time stamp, in SequenceNumber order. Before connecting to
 * the audit store picked by auditDatabaseId, the procedure calls CheckVersion and
 * CanReplayAuditTrail, calling RaiseUnauthorizedException when replay is refused. A SqlException
 * is passed to RaiseError.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class X11SessionGetFrameSets : GatewayStoredProcedure<X11SessionGetFrameSets, X11SessionGetFrameSets.Input, X11SessionGetFrameSets.Output, X11SessionGetFrameSets.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public Int64 StartFrom;             // Timestamp

            public Input(Guid sessionId, int auditDatabaseId, Int64 startFrom)
            {
                this.SessionId = sessionId;
                this.AuditDatabaseId = auditDatabaseId;
                this.StartFrom = startFrom;
            }
        }


        public struct Output
        {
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
            [Variable(Direction.Input)]
            StartFrom,
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "X11SessionGetFrameSets")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, Int64 startFrom)
        {
            CheckVersion(clientVersion);

            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
                RaiseUnauthorizedException(@"You have no permission to replay this Linux Desktop session");

            // Example: frames with time stamps 100, 200 and 300 in sequence order, with StartFrom
            // 250, give @time 200, so the rows at 200 and 300 come back. With StartFrom 50 no
            // earlier frame exists, ISNULL sets @time to 50, and all three rows come back. With
            // StartFrom 400, @time is 300 and only the row at 300 comes back. The first SELECT
            // breaks ties with SequenceNumber DESC and then TimeStamp DESC.
            string query = $@" DECLARE @time BIGINT;  SELECT TOP(1)  @time=  [X11Data].[TimeStamp]  FROM  [X11Data]  WITH (NOLOCK)  WHERE  [X11Data].[SessionId]  =  @SessionId  AND  [X11Data].[TimeStamp]  <  @StartFrom  ORDER BY  [X11Data].[SequenceNumber]  DESC  ,  [X11Data].[TimeStamp]  DESC;  SET @time = ISNULL(@time,  @StartFrom  );  SELECT   [X11Data].[SystemTime] ,  [X11Data].[TimeStamp] ,  [X11Data].[Data] FROM  [X11Data]  WHERE  (  [X11Data].[SessionId]  =  @SessionId  AND  [X11Data].[TimeStamp]  >=@time)  ORDER BY  [X11Data].[SequenceNumber]  ,  [X11Data].[TimeStamp]  ASC ";

            try
            {
				string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

				using (SqlConnection innerConnection = new SqlConnection(connectionString))
                {
                    innerConnection.Open();

                    using (SqlCommand sqlCommand = CreateCommand(innerConnection, query))
                    {
                        // The parameter names must match @SessionId and @StartFrom as they appear
                        // in the batch text above.
                        sqlCommand.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter(@"@SessionId", typeof (System.Guid), sessionId),
                            InputParameter(@"@AuditDatabaseId", typeof (int), auditDatabaseId),
                            InputParameter(@"@StartFrom", typeof (Int64), startFrom),
                        });

                        Execute(sqlCommand);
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
