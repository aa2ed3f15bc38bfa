using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  /// <summary>
  /// Represents the SessionSizeCalculate stored procedure execution context object.
  /// </summary>
  public class SessionSizeCalculate : GatewayStoredProcedure<SessionSizeCalculate, SessionSizeCalculate.Input, SessionSizeCalculate.Output, SessionSizeCalculate.Variables>
  {
    /// <summary>
    /// Executes the actions defined by the GatewayDatabase.SessionSizeCalculate stored procedure.
    /// </summary>
    [StoredProcedure(
      ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
      ExecuteBy = "user"
    )]
    public static void StoredProcedure(
       string clientVersion
      ,int auditDatabaseId
      ,short maximumSessionsToProcess
      ,out int count
      )
    {
      // Only the version is checked; no permission check comes before the audit database is
      // called.
      CheckVersion(clientVersion);

      // Count must be assigned before the try block because it is an out parameter; 0 is what the
      // caller sees if the database call fails.
      count = 0;

      try
      {
        string auditDbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        using (SqlConnection conn = new SqlConnection(auditDbConnectionString))
        {
        	conn.Open();
            using (SqlCommand cmd = CreateCommand(conn, "SessionSizeCalculate", true))
            {
              // A short caps the batch at 32767 sessions per call.
              cmd.Parameters.Add(new SqlParameter("@MaximumSessionsToProcess", maximumSessionsToProcess));
              cmd.Parameters.Add(new SqlParameter("@Count", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });
              cmd.ExecuteNonQuery();

              // Count is read only after ExecuteNonQuery, once the output parameter holds its
              // value.
              SqlHelper.GetValue(cmd, Variables.Count, ref count);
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
      /// Represents the input parameter 'MaximumSessionsToProcess'.
      /// </summary>
      [InputMapping( 1 )]
      public short MaximumSessionsToProcess;


      /// <summary>
      /// Initializes a new instance of the Input struct.
      /// </summary>
      /// <param name="auditDatabaseId">Initializer of the 'AuditDatabaseId' input parameter.</param>
      /// <param name="maximumSessionsToProcess">Initializer of the 'MaximumSessionsToProcess' input parameter.</param>
      public Input( int auditDatabaseId, short maximumSessionsToProcess )
      {
        AuditDatabaseId = auditDatabaseId;
        MaximumSessionsToProcess = maximumSessionsToProcess;
      }
    }

    /// <summary>
    /// Represents the output parameter definition.
    /// </summary>
    public struct Output
    {
      /// <summary>
      /// Represents the output parameter 'Count'.
      /// </summary>
      [OutputMapping(2, System.Data.SqlDbType.Int)]
      public int Count;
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
      /// Represents the 'MaximumSessionsToProcess' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      MaximumSessionsToProcess,

      /// <summary>
      /// Represents the 'Count' variable.
      /// </summary>
      [VariableAttribute(Direction.Output)]
      Count
    }
    }
}
