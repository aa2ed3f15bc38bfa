/*
 * Reads the comment stored for one audited session. The entry point checks the client version and
 * the caller's read permission, then connects to the audit store database chosen by the id. It
 * runs that store's procedure of the same name with only the session id. The comment comes back as
 * a result column described by Output, not through an out parameter.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Microsoft.SqlServer.Server;

    using Zalmevik.DirectAudit.Common.SqlClr;

    public class SessionCommentGet : GatewayStoredProcedure<
        SessionCommentGet, SessionCommentGet.Input, SessionCommentGet.Output, SessionCommentGet.Variables>
	{
        public struct Input
        {
            /// <summary>
            /// Variables numbers the inputs in the order they follow clientVersion in
            /// StoredProcedure, and each Input field points at its entry by that index.
            /// </summary>
            [InputMapping((int)Variables.AuditDatabaseId)]
            public Int32 AuditDatabaseId;

            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;

            public Input(
                Int32 auditDatabaseId, 
                Guid sessionId)
            {
                this.AuditDatabaseId = auditDatabaseId;
                this.SessionId = sessionId;
            }    
        }

        public struct Output
        {
            [ColumnMapping]
            public String Comment;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditDatabaseId = 0,

            [Variable(Direction.Input)]
            SessionId = 1,
        }        

		[StoredProcedure(
			ExecuteAs = WellKnownSidType.LocalSystemSid,
			ExecuteBy = "user")]
		public static void StoredProcedure(
            String clientVersion,
            Int32 auditDatabaseId, 
            Guid sessionId)
		{
            CheckVersion(clientVersion);
 
            // Permission is checked against both the session and the audit database before any
            // store connection is opened.
            if (!CanReadAuditTrail(sessionId, auditDatabaseId))
            {
                RaiseUnauthorizedException("You have no permission to read this session");
            }

            try
            {
                // The database id only selects the connection string; it is not forwarded to the
                // inner procedure.
                string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                string storedProcedureName = "SessionCommentGet";

                using(var connection = new SqlConnection(connectionString))
                {
                    connection.Open();

                    using(var command = CreateCommand(connection, storedProcedureName, true))
                    {
                        command.Parameters.Add(new SqlParameter("@SessionId", sessionId));

                        // Execute is used rather than ExecuteNonQuery because the comment arrives
                        // as a result column.
                        Execute(command);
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
