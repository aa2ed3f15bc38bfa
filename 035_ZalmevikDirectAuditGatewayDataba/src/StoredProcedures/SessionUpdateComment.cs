/*
 * Replaces the comment of one audited session and returns a count written by the audit store's
 * procedure of the same name. The entry point checks the client version and the caller's right to
 * update that session in that audit database. It then connects to the store selected by the id and
 * forwards the session id and the new comment. The count comes back through the @Count output
 * parameter.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.Common.SqlClr;

    public class SessionUpdateComment : GatewayStoredProcedure<
		SessionUpdateComment, SessionUpdateComment.Input, SessionUpdateComment.Output, SessionUpdateComment.Variables>
	{
        public struct Input
        {
            [InputMapping((int)Variables.AuditDatabaseId)]
            public Int32 AuditDatabaseId;

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            [InputMapping((int)Variables.Comment)]
            public String Comment;

            public Input(
                Int32 auditDatabaseId, 
                Guid sessionId, 
                String comment)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
                this.Comment = comment;
            }    
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// Numbered in the order the values follow clientVersion in StoredProcedure: three inputs,
        /// then the Count output.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId = 0,

            [Variable(Direction.Input)]
            SessionId = 1,

            [Variable(Direction.Input)]
            Comment = 2,

            [Variable(Direction.Output)]
            Count = 3,
        }        

        [StoredProcedure(
			ExecuteAs = WellKnownSidType.LocalSystemSid,
			ExecuteBy = "user")]
		public static void StoredProcedure(
            String clientVersion,
            Int32 auditDatabaseId, 
            Guid sessionId, 
            String comment, 
            out Int32 count)
		{
		    CheckVersion(clientVersion);

            // The update right is checked per session and audit database before the store
            // connection is opened.
            if (!CanUpdateAuditTrailStatus(sessionId, auditDatabaseId))
		    {
		        RaiseUnauthorizedException("You have no permission to update the comment of this session");
		    }

            // Set before the try so the out parameter is assigned even when the call fails and the
            // catch runs.
            count = 0;

            try
            {
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                string storedProcedureName = "SessionUpdateComment";

                using(var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using(var command = CreateCommand(connection, storedProcedureName, true))
                    {
                        command.Parameters.Add(new SqlParameter("@SessionId", sessionId));
                        // The comment is passed as given; a null string becomes a parameter with
                        // no value, which SQL Server treats as not supplied unless the procedure
                        // declares a default.
                        command.Parameters.Add(new SqlParameter("@Comment", comment));

                        var parameter = new SqlParameter("@Count", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Output
                        };

                        command.Parameters.Add(parameter);
                        command.ExecuteNonQuery();

                        // Read after ExecuteNonQuery, once the output parameter has been filled.
                        SqlHelper.GetValue(command, Variables.Count, ref count);
                    }
                }
            }
            catch (SqlException sl)
            {
                RaiseError(sl);
            }
		}
	}
}
