using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  /// <summary>
  /// Represents the SessionDataIntegrityStatusGet stored procedure execution context object.
  /// </summary>
  public class SessionDataIntegrityStatusGet : GatewayStoredProcedure<SessionDataIntegrityStatusGet, SessionDataIntegrityStatusGet.Input, SessionDataIntegrityStatusGet.Output, SessionDataIntegrityStatusGet.Variables>
  {
    /// <summary>
    /// Executes the actions defined by the GatewayDatabase.SessionDataIntegrityStatusGet stored procedure.
    /// </summary>
    [StoredProcedure(
      ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
      ExecuteBy = "user"
    )]
    public static void StoredProcedure(
       string clientVersion
      ,int auditStoreDatabaseId
      ,[SqlFacet(IsNullable = true)] System.Guid sessionId
      ,out int status
      ,out string source
      )
    {
      // Only the version is checked here; no per-session or per-store permission check comes
      // before the query.
      CheckVersion(clientVersion);

      // These defaults are what the caller receives if the audit database call fails: a status of
      // -1 and a source of "AuditStoreDatabase".
      status = -1;
      source = "AuditStoreDatabase";

      try
      {
        string auditDbConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
        using (SqlConnection conn = new SqlConnection(auditDbConnectionString))
        {
        	conn.Open();
            using (SqlCommand cmd = CreateCommand(conn, "SessionDataIntegrityStatusGet", true))
            {
              // The Guid is passed without a SqlDbType, so its type is inferred from the value.
              cmd.Parameters.Add(new SqlParameter("@SessionId", sessionId));
              cmd.Parameters.Add(new SqlParameter("@Status", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });
              // Source is capped at 64 characters, matching the OutputMapping size on
              // Output.Source; a longer value from the database would be truncated.
              cmd.Parameters.Add(new SqlParameter("@Source", System.Data.SqlDbType.NVarChar, 64) { Direction = System.Data.ParameterDirection.Output });
              cmd.ExecuteNonQuery();

              // Status and Source are read only after ExecuteNonQuery, when output parameters have
              // been filled.
              SqlHelper.GetValue(cmd, Variables.Status, ref status);
              SqlHelper.GetValue(cmd, Variables.Source, ref source);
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
      /// Represents the input parameter 'AuditStoreDatabaseId'.
      /// </summary>
      [InputMapping( 0 )]
      public int AuditStoreDatabaseId;

      /// <summary>
      /// Represents the input parameter 'SessionId'.
      /// </summary>
      [InputMapping( 1 )]
      public System.Guid SessionId;


      /// <summary>
      /// Initializes a new instance of the Input struct.
      /// </summary>
      /// <param name="auditStoreDatabaseId">Initializer of the 'AuditStoreDatabaseId' input parameter.</param>
      /// <param name="sessionId">Initializer of the 'SessionId' input parameter.</param>
      public Input( int auditStoreDatabaseId, System.Guid sessionId )
      {
        AuditStoreDatabaseId = auditStoreDatabaseId;
        SessionId = sessionId;
      }
    }

    /// <summary>
    /// Represents the output parameter definition.
    /// </summary>
    public struct Output
    {
      /// <summary>
      /// Represents the output parameter 'Status'.
      /// </summary>
      [OutputMapping(2, System.Data.SqlDbType.Int)]
      public int Status;

      /// <summary>
      /// Represents the output parameter 'Source'.
      /// </summary>
      [OutputMapping(3, System.Data.SqlDbType.NVarChar, 64)]
      public string Source;
    }

    /// <summary>
    /// Represents the execution variable definitions.
    /// </summary>
    public enum Variables
    {
      /// <summary>
      /// Represents the 'AuditStoreDatabaseId' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      AuditStoreDatabaseId,

      /// <summary>
      /// Represents the 'SessionId' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      SessionId,

      /// <summary>
      /// Represents the 'Status' variable.
      /// </summary>
      [VariableAttribute(Direction.Output)]
      Status,

      /// <summary>
      /// Represents the 'Source' variable.
      /// </summary>
      [VariableAttribute(Direction.Output)]
      Source
    }
    }
}
