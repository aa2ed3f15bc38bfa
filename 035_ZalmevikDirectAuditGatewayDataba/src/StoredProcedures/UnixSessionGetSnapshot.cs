/*
 * Returns the single snapshot of a Unix session with the highest Sequence among those stamped at
 * or before a target timestamp. A replay client can use it as the starting screen for a seek. The
 * procedure first checks the client version, then checks that the caller may replay the session in
 * the given audit database. It then opens a connection to that audit store, binds three named
 * parameters and executes a TOP(1) query. A SqlException during the lookup or query is passed to
 * RaiseError.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;
    using Zalmevik.DirectAudit.GatewayDatabase.Tables;

    using Microsoft.SqlServer.Server;

    using RawDataTable = Zalmevik.DirectAudit.GatewayDatabase.Tables.RawData;

    public class UnixSessionGetSnapshot : GatewayStoredProcedure<UnixSessionGetSnapshot, UnixSessionGetSnapshot.Input, UnixSessionGetSnapshot.Output, UnixSessionGetSnapshot.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            Session_Id,

            [Variable(Direction.Input)]
            AuditDatabaseId,

            [Variable(Direction.Input)]
            TargetTimeStamp
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int AuditDatabaseId;
            [InputMapping(2)]
            public long TargetTimeStamp;

            public Input(Guid sessionId, int auditDatabaseId, long targetTimeStamp)
            {
                SessionId = sessionId;
                AuditDatabaseId = auditDatabaseId;
                TargetTimeStamp = targetTimeStamp;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Field order matches the SELECT list: Sequence, CapturedTime, TimeStamp, then
            /// TerminalData, which is exposed as Snapshot.
            /// </summary>
            [ColumnMapping(typeof(RawDataTable), RawData.Sequence)]
            public int Sequence;

            [ColumnMapping(typeof(RawDataTable), RawData.CapturedTime)]
            public DateTime CapturedTime;

            [ColumnMapping(typeof(RawDataTable), RawData.TimeStamp)]
            public Int64 TimeStamp;

            [ColumnMapping(typeof(RawDataTable), RawData.TerminalData)]
            public byte[] Snapshot;
        }

        [SqlProcedure(Name = "UnixSessionGetSnapshot")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId, Int64 targetTimeStamp)
        {
            // check version compability
            CheckVersion(clientVersion);

            // No connection to the audit store is made until this permission check has been
            // evaluated.
            if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to replay this Unix session");
            }

            try
            {
                // Resolved inside the try, so a SqlException here is also routed to RaiseError.
                var connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);

                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    // Rows are filtered by timestamp, then the highest Sequence wins. With
                    // snapshots (seq 3, ts 100), (seq 4, ts 200) and (seq 5, ts 300), a target of
                    // 250 returns seq 4, and a target of 50 returns no row. If Sequence and
                    // TimeStamp disagree, Sequence decides.
                    string sql = " SELECT TOP(1)   [Snapshot].[Sequence] ,  [Snapshot].[CapturedTime] ,  [Snapshot].[TimeStamp] ,  [Snapshot].[TerminalData]   FROM  [Snapshot]  WITH (NOLOCK)  WHERE  [Snapshot].[SessionId]  =   @Session_Id  AND  [Snapshot].[TimeStamp]  <=  @TargetTimeStamp  ORDER BY  [Snapshot].[Sequence]  DESC ";

                    using (var command = CreateCommand(connection, sql))
                    {
                        // The parameter names must match the @Session_Id and @TargetTimeStamp
                        // placeholders in the SQL text.
                        command.Parameters.AddRange(
                            new[] {
                                InputParameter("@Session_Id", typeof(Guid), sessionId), 
                                InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId), 
                                InputParameter("@TargetTimeStamp", typeof(long), targetTimeStamp)
                            });

                        Execute(command);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Exceptions other than SqlException are not caught here.
                RaiseError(ex);
            }
        }
    }
}
