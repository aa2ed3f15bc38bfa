/*
 * Returns the comment stored for one audited session, after checking that the caller may read that
 * session's audit trail. The same auditDatabaseId drives both the permission check and the choice
 * of connection string. The same sessionId is checked and then sent as @SessionId, so the check
 * and the query refer to the same session in the same store. Rows are handed back through the
 * inherited Execute, and Output declares a single Comment column.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class SessionCommentGet : GatewayStoredProcedure<
    SessionCommentGet, SessionCommentGet.Input, SessionCommentGet.Output, SessionCommentGet.Variables>
  {
    [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(
      string clientVersion,
      int auditDatabaseId,
      Guid sessionId)
    {
      CheckVersion(clientVersion);

      // The permission check runs before the try block, so the SqlException catch below does not
      // handle whatever RaiseUnauthorizedException raises.
      if (!CanReadAuditTrail(sessionId, auditDatabaseId))
      {
        RaiseUnauthorizedException("You have no permission to read this session");
      }
      
      try
      {
        string dbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        string procedureName = "SessionCommentGet";
        using (SqlConnection connection = new SqlConnection(dbConnectionString))
        {
          connection.Open();
          using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
            SessionCommentGet, Input, Output, Variables>
            .CreateCommand(connection, procedureName, true))
          {
            // With a Guid value, SqlParameter infers the UniqueIdentifier type.
            command.Parameters.Add(new SqlParameter("@SessionId", sessionId));
            Execute(command);
          }
        }
      }
      catch (SqlException ex)
      {
        RaiseError(ex);
      }
    }

    public enum Variables
    {
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      AuditDatabaseId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      SessionId,
    }

    public struct Input
    {
      [InputMapping(0)]
      public int AuditDatabaseId;
      [InputMapping(1)]
      public Guid SessionId;

      public Input(
        int auditDatabaseId,
        Guid sessionId)
      {
        AuditDatabaseId = auditDatabaseId;
        SessionId = sessionId;
      }
    }

    /// <summary>
    /// Holds one Comment column, marked with ColumnMapping.
    /// </summary>
    public struct Output
    {
      [ColumnMapping]
      public string Comment;
    }
  }
}
