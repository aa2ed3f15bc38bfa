/*
 * Stores one snapshot of terminal data for a Unix session in the Snapshot table. The stored
 * procedure checks the client version and converts the nullable SqlBinary terminal data to a byte
 * array, or to null. It then inserts the session id, sequence, captured time, timestamp and data
 * with one parameterized INSERT on the context connection. SQL errors go to the shared session
 * error handler with the session id. Input and Variables hold the same five values in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionAddSnapshot : AuditDatabaseStoredProcedure<UnixSessionAddSnapshot, UnixSessionAddSnapshot.Input, UnixSessionAddSnapshot.Output, UnixSessionAddSnapshot.Variables>
    {        
        /// <summary>
        /// Only terminalData may be NULL. The session id, sequence, captured time and timestamp are
        /// value types that always carry a value.
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")] // Power by Unix Session Collector running as collector users
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            int sequence,
            DateTime capturedTime,
            long timeStamp,
            [SqlFacet(IsNullable = true)] SqlBinary terminalData)
        {
            // This runs before the try block, so a version failure is thrown directly to the
            // caller and no row is written.
            CheckVersion(clientVersion);
         
            // Only the table and column names come from the Snapshot metadata, and every value is
            // a parameter. The two lists must stay aligned by position.
            var sql =
@"INSERT INTO
  [" + Snapshot.Metadata.Name + @"]
  (
    [" + Snapshot.Metadata.Name + @"].[" + Snapshot.SessionId.ColumnName + @"],
    [" + Snapshot.Metadata.Name + @"].[" + Snapshot.Sequence.ColumnName + @"],
    [" + Snapshot.Metadata.Name + @"].[" + Snapshot.CapturedTime.ColumnName + @"],
    [" + Snapshot.Metadata.Name + @"].[" + Snapshot.TimeStamp.ColumnName + @"],
    [" + Snapshot.Metadata.Name + @"].[" + Snapshot.TerminalData.ColumnName + @"]
  )
VALUES
  (
    @SessionId,
    @Sequence,
    @CapturedTime,
    @TimeStamp,
    @TerminalData
  );
";
            try
            {
                // The context connection runs in the caller's SQL Server session and transaction.
                using (var connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (var command = CreateCommand(connection, sql))
                    {
                        command.Parameters.AddRange(new SqlParameter[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@Sequence", typeof(int), sequence),
                            InputParameter("@CapturedTime", typeof(DateTime), capturedTime),
                            InputParameter("@TimeStamp", typeof(long), timeStamp),
                            InputParameter("@TerminalData", typeof(byte[]), terminalData.IsNull ? default(byte[]) : terminalData.Value)
                        });

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught and handed over with the session id and the Unix
                // session type. Other exceptions propagate.
                HandleSessionOperationException(ex, sessionId, SessionType.Unix);
            }
        }

        /// <summary>
        /// The InputMapping positions 0 to 4 follow the stored procedure's arguments after
        /// clientVersion, with TerminalData as a plain byte array.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public int Sequence;
            [InputMapping(2)]
            public DateTime CapturedTime;
            [InputMapping(3)]
            public long TimeStamp;
            [InputMapping(4)]
            public byte[] TerminalData;

            public Input(
                Guid sessionId,
                int sequence,
                DateTime capturedTime,
                long timeStamp,
                byte[] terminalData)
            {
                this.SessionId = sessionId;
                this.Sequence = sequence;
                this.CapturedTime = capturedTime;
                this.TimeStamp = timeStamp;
                this.TerminalData = terminalData;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            Sequence,
            [Variable(Direction.Input)]
            CapturedTime,
            [Variable(Direction.Input)]
            TimeStamp,
            [Variable(Direction.Input)]
            TerminalData
        }
    }
}
