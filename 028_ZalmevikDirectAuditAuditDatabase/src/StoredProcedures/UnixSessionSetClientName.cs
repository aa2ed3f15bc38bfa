/*
 * Sets a session's client name and, in the same UPDATE, stores a thumbprint recomputed for the new
 * name and clears the Signature. The thumbprint is computed in C# before the statement is built,
 * from the session id, the ClientName column and the new value. There is no output: an id that
 * matches no row updates nothing and raises no error.
 */
using System;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionSetClientName :
        AuditDatabaseStoredProcedure<UnixSessionSetClientName, UnixSessionSetClientName.Input,
            UnixSessionSetClientName.Output, UnixSessionSetClientName.Variables>
    {
        public struct Output { }
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId = 0,
            [Variable(Direction.Input)] ClientName = 1
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public string ClientName;

            public Input(Guid sessionId, string clientName)
            {
                SessionId = sessionId;
                ClientName = clientName;
            }
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")
        ]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            string clientName)
        {
            CheckVersion(clientVersion);

            // Computed before the UPDATE so that the thumbprint written matches the new client
            // name rather than the old one.
            string thumbprint = SessionDataIntegrityHelpers.RecomputeSessionThumbprint(sessionId,
                Session.ClientName,
                clientName);

            // Name, thumbprint and Signature change in one statement, so the row never holds the
            // new name with the old thumbprint.
            string sql =
                @" UPDATE
  [Session]  WITH (ROWLOCK) SET
  [Session].[ClientName]  =  @ClientName, [Session].[Thumbprint] = @Thumbprint, [Session].[Signature] = NULL
  WHERE
  [Session].[SessionId]  =  @SessionId ";

            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                        new[]
                        {
                            InputParameter("@SessionId", typeof (Guid), sessionId),
                            InputParameter("@ClientName", typeof (string), clientName),
                            InputParameter("@Thumbprint", typeof (string), thumbprint)
                        },
                        Variables.ClientName,
                        255));

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
    }
}
