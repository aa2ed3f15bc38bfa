/*
 * Sets the comment of one session and reports how many rows changed. Build assembles the SQL from
 * tokens naming the USession table, its Comment and Id columns and the Variables entries, ending
 * by assigning @@rowcount to the Count output. Parameters are produced from an Input value, so the
 * Input fields and their InputMapping attributes decide which values are bound.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class Version1SessionUpdateComment : AuditDatabaseStoredProcedure<
        Version1SessionUpdateComment, Version1SessionUpdateComment.Input, Version1SessionUpdateComment.Output, Version1SessionUpdateComment.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            Comment,
            [Variable(Direction.Output)]
            Count,
        }

        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.Comment)]
            public string Comment;

            public Input(Guid sessionId, string comment)
            {
                SessionId = sessionId;
                Comment = comment;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

        [Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string comment, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;

            // Gives count 1 when a session has that id and 0 when none does. An UPDATE that
            // matches no row is not an error.
            string sql = Build("UPDATE", typeof(USession), "SET", USession.Comment, "=", Variables.Comment, "WHERE", USession.Id, "=", Variables.SessionId,
                ";", "SET", Variables.Count, "=@@rowcount");

            using (SqlCommand command = CreateCommand(sql))
            {
                // The comment parameter is tied to the USession.Comment column before the
                // parameters are added to the command.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(sessionId, comment)), Variables.Comment, USession.Comment));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Read after execution so that the output parameter holds the server's row count.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }
        }
    }
}
