/*
 * Adds one status record for a session to the [Status] table and reports how many rows the INSERT
 * affected. The INSERT and an assignment of @@rowcount to the @Count output parameter run as one
 * batch. After execution, that output value is copied into count. Output exposes the same count to
 * callers using the Input/Output mappings.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class SessionInsertStatus : AuditDatabaseStoredProcedure<
        SessionInsertStatus, SessionInsertStatus.Input, SessionInsertStatus.Output, SessionInsertStatus.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            Status,
            [Variable(Direction.Input)]
            Time,
            [Variable(Direction.Input)]
            AuditorSid,

            [Variable(Direction.Output)]
            Count,
        }

        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.Status)]
            public SessionStatus Status;
            [InputMapping((int)Variables.Time)]
            public DateTime Time;
            [InputMapping((int)Variables.AuditorSid)]
            public string AuditorSid;

            public Input(Guid sessionId, SessionStatus status, DateTime time, string auditorSid)
            {
                SessionId = sessionId;
                Status = status;
                Time = time;
                AuditorSid = auditorSid;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

        [Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, byte status, DateTime time, string auditorSid, out int count)
        {
            CheckVersion(clientVersion);
            // Gives the out parameter a value before the batch runs, as C# requires on every
            // return path.
            count = 0;

            // @@rowcount is read right after the INSERT in the same batch, so one successful
            // insert sets @Count to 1.
            string sql =
" INSERT INTO " +
" [Status] " +
" ( " +
" [Status].[SessionId], " +
" [Status].[Auditor], " +
" [Status].[State], " +
" [Status].[Time] " +
" ) " +
" VALUES ( " +
" @SessionId, " +
" @AuditorSid, " +
" @Status, " +
" @Time " +
" ); " +
" SET " +
" @Count " +
            " =@@rowcount ";

            using (SqlCommand command = CreateCommand(sql))
            {
                // The status arrives as a byte and is cast to SessionStatus for binding; the cast
                // does not check it against the named values. auditorSid is bound as a string and
                // stored in the Auditor column.
                command.Parameters.AddRange(new SqlParameter[] {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@Status", typeof(SessionStatus), (SessionStatus)status),
                    InputParameter("@Time", typeof(DateTime), time),
                    InputParameter("@AuditorSid", typeof(string), auditorSid),
                    OutputParameter("@Count", System.Data.SqlDbType.Int)});

                SqlContext.Pipe.ExecuteAndSend(command);
                // Must follow ExecuteAndSend, because the output parameter only holds the server's
                // value after execution.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }
        }
    }
}
