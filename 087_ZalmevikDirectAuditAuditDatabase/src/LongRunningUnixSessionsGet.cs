/*
 * Returns a result set of session ids for sessions that are still open (EndTime NULL and State 0)
 * and whose most recent Command row is at least a given number of days old. The procedure checks
 * the client version first, binds the day count as @Days and sends the query's rows straight to
 * the caller through the SqlContext pipe. Input, Output and Variables describe that one parameter
 * and one result column to the generic base class.
 */
using System;
using System.Security.Principal;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class LongRunningUnixSessionsGet : AuditDatabaseStoredProcedure<LongRunningUnixSessionsGet, LongRunningUnixSessionsGet.Input, LongRunningUnixSessionsGet.Output, LongRunningUnixSessionsGet.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int days)
        {
            CheckVersion(clientVersion);

            // The derived table C1 finds each session's highest Command.Sequence. Joining back on
            // both SessionId and Sequence keeps only that last command, so age is measured from
            // the latest activity. Sessions with no Command rows drop out of the inner join.
            // DATEDIFF(d) counts calendar-day boundaries crossed, so with @Days = 1 a last command
            // at 23:59 yesterday already qualifies.
            string sql = "SELECT S.SessionId "
						 + "FROM Session (NOLOCK)S INNER JOIN Command (NOLOCK)C ON S.SessionId=C.SessionId INNER JOIN "
						 + "(SELECT W.SessionId,max(W.Sequence) AS Sequence FROM Command (NOLOCK) W  GROUP BY W.SessionId ) C1 ON C1.Sequence=C.Sequence and C1.SessionId=C.SessionId "
						 + "WHERE S.EndTime IS NULL AND S.State = 0 and DATEDIFF(d, C.Time, GETDATE())>= @Days";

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
