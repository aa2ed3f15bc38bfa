using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  /// <summary>
  /// Represents the SessionCommentGet stored procedure execution context object.
  /// </summary>
  public class SessionCommentGet : GatewayStoredProcedure<SessionCommentGet, SessionCommentGet.Input, SessionCommentGet.Output, SessionCommentGet.Variables>
  {
    /// <summary>
    /// Executes the actions defined by the GatewayDatabase.SessionCommentGet stored procedure.
    /// </summary>
    [StoredProcedure(
      ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
      ExecuteBy = "user"
    )]
    public static void StoredProcedure(
       string clientVersion
      ,int auditDatabaseId
      ,System.Guid sessionId
      )
    {
      CheckVersion(clientVersion);

      // Unlike most of these procedures, access is checked per session, so reading a comment needs
      // read rights on this session's audit trail in this database.
      if (!CanReadAuditTrail(sessionId, auditDatabaseId))
      {
        RaiseUnauthorizedException("You have no permission to read this session");
      }

      try
      {
        // The connection string is resolved only after the permission check passes, so an
        // unauthorized caller never reaches the audit database.
        string auditDbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        string storedProcedureName = "SessionCommentGet";
        using (SqlConnection conn = new SqlConnection(auditDbConnectionString))
        {
        	conn.Open();
            using (SqlCommand cmd = CreateCommand(conn, storedProcedureName, true))
            {
              cmd.Parameters.Add(new SqlParameter("@SessionId", sessionId));
              // Execute returns the rows to the caller; the Comment column maps to Output.Comment.
              Execute(cmd);
            }
        }
      }
      catch (SqlException sql)
      {
        RaiseError(sql);
      }
    }

    /// <summary>
    /// Represents the input parameter definition.
    /// </summary>
    public struct Input
    {
      /// <summary>
      /// Represents the input parameter 'AuditDatabaseId'.
      /// </summary>
      [InputMapping( 0 )]
      public int AuditDatabaseId;

      /// <summary>
      /// Represents the input parameter 'SessionId'.
      /// </summary>
      [InputMapping( 1 )]
      public System.Guid SessionId;


      /// <summary>
      /// Initializes a new instance of the Input struct.
      /// </summary>
      /// <param name="auditDatabaseId">Initializer of the 'AuditDatabaseId' input parameter.</param>
      /// <param name="sessionId">Initializer of the 'SessionId' input parameter.</param>
      public Input( int auditDatabaseId, System.Guid sessionId )
      {
        AuditDatabaseId = auditDatabaseId;
        SessionId = sessionId;
      }
    }

    /// <summary>
    /// Represents the output parameter definition.
    /// </summary>
    public struct Output
    {
      /// <summary>
      /// Represents the output column 'Comment'.
      /// </summary>
      [ColumnMapping]
      public string Comment;

    }

    /// <summary>
    /// Represents the execution variable definitions.
    /// </summary>
    public enum Variables
    {
      /// <summary>
      /// Represents the 'AuditDatabaseId' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      AuditDatabaseId,

      /// <summary>
      /// Represents the 'SessionId' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      SessionId
    }
  }
}
