/*
 * Sends a comment for one audited session to the audit store's SessionUpdateComment procedure and
 * returns the @Count that procedure reports. StoredProcedure checks the client version and then
 * whether the caller may update that session's audit trail status. Both checks run before count is
 * set or any connection is opened. It then sends @SessionId and @Comment, runs the procedure with
 * ExecuteNonQuery and reads @Count back through SqlHelper.GetValue.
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
  public class SessionUpdateComment : GatewayStoredProcedure<
    SessionUpdateComment, SessionUpdateComment.Input, SessionUpdateComment.Output, SessionUpdateComment.Variables>
  {
    [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(
      string clientVersion,
      int auditDatabaseId,
      Guid sessionId,
      string comment,
      out int count)
    {
      CheckVersion(clientVersion);

      // The permission check uses the same sessionId and auditDatabaseId that are later sent to
      // the store and used to connect. It sits outside the try block, so the SqlException catch
      // does not handle what it raises.
      if (!CanUpdateAuditTrailStatus(sessionId, auditDatabaseId))
      {
        RaiseUnauthorizedException("You have no permission to update the comment of this session");
      }
      
      // count is assigned after the permission check but before the try block. That way it is
      // defined on every path that reaches the end of the method, including when a SqlException
      // goes to RaiseError.
      count = 0;

      try
      {
        string dbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        string procedureName = "SessionUpdateComment";
        using (SqlConnection connection = new SqlConnection(dbConnectionString))
        {
          connection.Open();
          using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
            SessionUpdateComment, Input, Output, Variables>
            .CreateCommand(connection, procedureName, true))
          {
            command.Parameters.Add(new SqlParameter("@SessionId", sessionId));
            // SqlParameter infers NVarChar from the string value and takes the size from the
            // comment's length.
            command.Parameters.Add(new SqlParameter("@Comment", comment));
            SqlParameter param = new SqlParameter("@Count", System.Data.SqlDbType.Int)
              { Direction = System.Data.ParameterDirection.Output};
            command.Parameters.Add(param);

            // The count is readable only after the procedure has finished, which is why GetValue
            // follows ExecuteNonQuery.
            command.ExecuteNonQuery();
            SqlHelper.GetValue(command, Variables.Count, ref count);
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
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      Comment,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
      Count,
    }

    public struct Input
    {
      [InputMapping(0)]
      public int AuditDatabaseId;
      [InputMapping(1)]
      public Guid SessionId;
      /// <summary>
      /// Comment sits at index 2, matching its ordinal in Variables, and Output.Count follows at 3.
      /// </summary>
      [InputMapping(2)]
      public string Comment;

      public Input(
        int auditDatabaseId,
        Guid sessionId,
        string comment)
      {
        AuditDatabaseId = auditDatabaseId;
        SessionId = sessionId;
        Comment = comment;
      }
    }

    public struct Output
    {
      [OutputMapping(3, System.Data.SqlDbType.Int)]
      public int Count;
    }
  }
}
