/*
 * Returns a result set of session ids for sessions that are still open (EndTime NULL and State 0)
 * and whose latest WashEvent row is at least a given number of days old. The procedure checks the
 * client version, binds the day count as @Days and streams the rows to the caller through the
 * SqlContext pipe. Input, Output and Variables describe that single parameter and column to the
 * generic base class.
 */
using System;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class LongRunningWindowsSessionsGet : AuditDatabaseStoredProcedure<LongRunningWindowsSessionsGet, LongRunningWindowsSessionsGet.Input, LongRunningWindowsSessionsGet.Output, LongRunningWindowsSessionsGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int days)
        {
            CheckVersion(clientVersion);

            // W1 picks each session's highest WashEvent.SequenceNumber, and the join on SessionId
            // plus SequenceNumber keeps only that last event. Sessions without WashEvent rows are
            // excluded. SystemTime is a bigint here, so it goes through
            // dbo.BigIntToDateTimeFunction before DATEDIFF(d) compares it with GETDATE(). DATEDIFF
            // counts day boundaries, not full 24-hour periods.
            string sql = "SELECT S.SessionId "
                        + "FROM Session(NOLOCK)S INNER JOIN WashEvent(NOLOCK)W ON S.SessionId = W.SessionId INNER JOIN "
                        + "(SELECT W.SessionId, max(W.SequenceNumber) AS SequenceNumber FROM WashEvent (NOLOCK) W GROUP BY W.SessionId ) W1 ON W1.SequenceNumber = W.SequenceNumber and W1.SessionId = W.SessionId "
                        + "WHERE S.EndTime IS NULL AND S.State = 0 and DATEDIFF(d, dbo.BigIntToDateTimeFunction(W.SystemTime), GETDATE())>= @Days";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new SqlParameter[]
                    {
						InputParameter("@Days", typeof(int), days),
                    });

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 Days;

            public Input(Int32 days)
            {
                this.Days = days;
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(Tables.Session), 5)]
            public Guid SessionId;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Days,
        }
    }
}
