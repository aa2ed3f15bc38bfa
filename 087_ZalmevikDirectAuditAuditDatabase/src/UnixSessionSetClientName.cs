/*
 * Writes a client name onto one session row found by its id. The stored procedure binds the id and
 * the name. It then passes the parameter array, together with Variables.ClientName and a length of
 * 255, through SqlHelper.DefineReferenceTableColumn. The update runs through the SQL pipe, and no
 * row count is reported.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionSetClientName : AuditDatabaseStoredProcedure<UnixSessionSetClientName, UnixSessionSetClientName.Input, UnixSessionSetClientName.Output, UnixSessionSetClientName.Variables>
    {
        #region StoredProcedure
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string clientName)
        {
            CheckVersion(clientVersion);

            // An unknown session id matches no row, so the update succeeds and changes nothing.
            string commandText = @" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[ClientName]  =  @ClientName  WHERE  [Session].[SessionId]  =  @SessionId ";

            using (var command = CreateCommand(commandText))
            {
                // The helper receives the whole parameter array, and the array it returns is what
                // gets added to the command.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(new SqlParameter[]
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@ClientName", typeof(string), clientName),
                }, Variables.ClientName, 255));
                
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        #endregion StoredProcedure

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public string ClientName;

            /// <summary>
            /// Input mirrors the two procedure arguments after clientVersion, in the same order as
            /// Variables.
            /// </summary>
            public Input(Guid sessionId, string clientName)
            {
                SessionId = sessionId;
                ClientName = clientName;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId = 0,

            [Variable(Direction.Input)]
            ClientName = 1,
        }
    }
}
