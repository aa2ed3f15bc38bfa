using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  /// <summary>
  /// Represents the SessionSignatureCalculate stored procedure execution context object.
  /// </summary>
  public class SessionSignatureCalculate : GatewayStoredProcedure<SessionSignatureCalculate, SessionSignatureCalculate.Input, SessionSignatureCalculate.Output, SessionSignatureCalculate.Variables>
  {
    /// <summary>
    /// Executes the actions defined by the GatewayDatabase.SessionSignatureCalculate stored procedure.
    /// </summary>
    [StoredProcedure(
      ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
      ExecuteBy = "user"
    )]
    public static void StoredProcedure(
       string clientVersion
      ,int auditDatabaseId
      ,short maximumSessionsToProcess
      ,bool skipRunningSessions
      ,out int count
      )
    {
      // This procedure checks the client version but makes no permission check before it reaches
      // the audit database.
      CheckVersion(clientVersion);

      // Count must be assigned before the try block because it is an out parameter and RaiseError
      // may return without setting it; 0 is what the caller sees after a failure.
      count = 0;

      try
      {
        string auditDbConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        using (SqlConnection conn = new SqlConnection(auditDbConnectionString))
        {
        	conn.Open();
            using (SqlCommand cmd = CreateCommand(conn, "SessionSignatureCalculate", true))
            {
              // A short holds at most 32767, which caps how many sessions one call can ask to be
              // processed.
              cmd.Parameters.Add(new SqlParameter("@MaximumSessionsToProcess", maximumSessionsToProcess));
              cmd.Parameters.Add(new SqlParameter("@SkipRunningSessions", skipRunningSessions));
              // The output parameter starts with no value and is filled only after ExecuteNonQuery
              // returns.
              cmd.Parameters.Add(new SqlParameter("@Count", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });
              cmd.ExecuteNonQuery();

              // Variables.Count names the output parameter, so this read depends on the enum
              // member matching the "@Count" name.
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
      /// Represents the input parameter 'SkipRunningSessions'.
      /// </summary>
      [InputMapping(2)]
      public bool SkipRunningSessions;


      /// <summary>
      /// Initializes a new instance of the Input struct.
      /// </summary>
      /// <param name="auditDatabaseId">Initializer of the 'AuditDatabaseId' input parameter.</param>
      /// <param name="maximumSessionsToProcess">Initializer of the 'MaximumSessionsToProcess' input parameter.</param>
      /// <param name="skipRunningSessions">Initializer of the 'SkipRunningSessions' input parameter.</param>
      public Input( int auditDatabaseId, short maximumSessionsToProcess, bool skipRunningSessions )
      {
        AuditDatabaseId = auditDatabaseId;
        MaximumSessionsToProcess = maximumSessionsToProcess;
        SkipRunningSessions = skipRunningSessions;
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
      [OutputMapping(3, System.Data.SqlDbType.Int)]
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
      /// Represents the 'SkipRunningSessions' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      SkipRunningSessions,

      /// <summary>
      /// Represents the 'Count' variable.
      /// </summary>
      [VariableAttribute(Direction.Output)]
      Count
    }
    }
}
