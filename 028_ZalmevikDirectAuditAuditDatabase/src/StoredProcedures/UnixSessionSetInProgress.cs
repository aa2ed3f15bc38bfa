/*
 * Puts one session back into progress by writing State as 0 and clearing EndTime and Signature. A
 * session already in SessionState.InProgress is skipped by the WHERE clause, so a second call
 * leaves the row untouched, including its EndTime and Signature.
 */
using System;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionSetInProgress :
        AuditDatabaseStoredProcedure<UnixSessionSetInProgress, UnixSessionSetInProgress.Input,
            UnixSessionSetInProgress.Output, UnixSessionSetInProgress.Variables>
    {
        public struct Output { }
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId = 0
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")
        ]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId)
        {
            CheckVersion(clientVersion);

            // The guard state is formatted with "D" so that its integer value is written into the
            // SQL; only the session id is a parameter.
            string sql = string.Format(
                @"UPDATE
  [Session]  WITH (ROWLOCK) SET
  [Session].[State]  = 0 ,
  [Session].[EndTime]  = NULL,
  [Session].[Signature] = NULL
  WHERE
  [Session].[SessionId]  =  @SessionId
  AND
  [Session].[State]  <> {0}",
                ((int) SessionState.InProgress).ToString("D"));

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    new[]
                    {
                        InputParameter("@SessionId", typeof (Guid), sessionId)
                    }
                    );
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
