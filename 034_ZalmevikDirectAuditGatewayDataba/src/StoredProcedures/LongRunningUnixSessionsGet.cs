using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  /// <summary>
  /// Represents the LongRunningUnixSessionsGet stored procedure execution context object.
  /// </summary>
  public class LongRunningUnixSessionsGet : GatewayStoredProcedure<LongRunningUnixSessionsGet, LongRunningUnixSessionsGet.Input, LongRunningUnixSessionsGet.Output, LongRunningUnixSessionsGet.Variables>
  {
    /// <summary>
    /// Executes the actions defined by the GatewayDatabase.LongRunningUnixSessionsGet stored procedure.
    /// </summary>
    [StoredProcedure(
      ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
      ExecuteBy = "user"
    )]
    public static void StoredProcedure(
       string clientVersion
      ,int auditStoreDatabaseId
      ,int days
      )
    {
      // No permission check follows the version check; any caller that passes it can list these
      // sessions.
      CheckVersion(clientVersion);

      try
      {
        string auditDbConnectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
        using (SqlConnection conn = new SqlConnection(auditDbConnectionString))
        {
        	conn.Open();
            using (SqlCommand cmd = CreateCommand(conn, "LongRunningUnixSessionsGet", true))
            {
              // Days is passed unchanged; what zero or a negative value means is decided by the
              // database procedure.
              cmd.Parameters.Add(new SqlParameter("@Days", days));
              // Execute is used rather than ExecuteNonQuery because results come back as rows
              // whose SessionId column maps to Output.SessionId.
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
      /// Represents the input parameter 'AuditStoreDatabaseId'.
      /// </summary>
      [InputMapping( 0 )]
      public int AuditStoreDatabaseId;

      /// <summary>
      /// Represents the input parameter 'Days'.
      /// </summary>
      [InputMapping( 1 )]
      public int Days;


      /// <summary>
      /// Initializes a new instance of the Input struct.
      /// </summary>
      /// <param name="auditStoreDatabaseId">Initializer of the 'AuditStoreDatabaseId' input parameter.</param>
      /// <param name="days">Initializer of the 'Days' input parameter.</param>
      public Input( int auditStoreDatabaseId, int days )
      {
        AuditStoreDatabaseId = auditStoreDatabaseId;
        Days = days;
      }
    }

    /// <summary>
    /// Represents the output parameter definition.
    /// </summary>
    public struct Output
    {
      /// <summary>
      /// Represents the output column 'SessionId'.
      /// </summary>
      [ColumnMapping]
      public System.Guid SessionId;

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
      /// Represents the 'Days' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      Days
    }
  }
}
