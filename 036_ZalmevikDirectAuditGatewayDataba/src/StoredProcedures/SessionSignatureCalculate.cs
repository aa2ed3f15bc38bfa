/*
 * Runs the audit store's SessionSignatureCalculate procedure and returns the @Count it reports.
 * The caller limits the batch with maximumSessionsToProcess and decides whether running sessions
 * are skipped; both values are sent as-is. After ExecuteNonQuery, the @Count output parameter is
 * copied into count with SqlHelper.GetValue. count is set to 0 first, so it has a value even when
 * a SqlException is handed to RaiseError.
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
  public class SessionSignatureCalculate : GatewayStoredProcedure<
    SessionSignatureCalculate, SessionSignatureCalculate.Input, SessionSignatureCalculate.Output, SessionSignatureCalculate.Variables>
  {
    [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(
      string clientVersion,
      int auditDatabaseId,
      short maximumSessionsToProcess,
      bool skipRunningSessions,
      out int count)
    {
      CheckVersion(clientVersion);

      // The out parameter must be assigned on every path. This 0 is returned if the try block
      // fails before GetValue runs.
      count = 0;

      try
      {
        string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        using (SqlConnection connection = new SqlConnection(connectionString))
        {
          connection.Open();
          using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
            SessionSignatureCalculate, Input, Output, Variables>
            .CreateCommand(connection, "SessionSignatureCalculate", true))
          {
            // SqlParameter infers SmallInt from the short value. So maximumSessionsToProcess can
            // only range from -32768 to 32767, and the procedure's handling of zero or negative
            // values decides what such input does.
            command.Parameters.Add(new SqlParameter("@MaximumSessionsToProcess", maximumSessionsToProcess));
            // SqlParameter infers Bit from the bool value.
            command.Parameters.Add(new SqlParameter("@SkipRunningSessions", skipRunningSessions));
            command.Parameters.Add(new SqlParameter("@Count", System.Data.SqlDbType.Int)
              { Direction = System.Data.ParameterDirection.Output });
            command.ExecuteNonQuery();

            // GetValue receives count by ref, so it can replace the initial 0 with the value read
            // from @Count.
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
      /// <summary>
      /// AuditDatabaseId is never sent to the procedure; it only selects the connection string.
      /// </summary>
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      AuditDatabaseId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      MaximumSessionsToProcess,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      SkipRunningSessions,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
      Count,
    }

    public struct Input
    {
      [InputMapping(0)]
      public int AuditDatabaseId;
      [InputMapping(1)]
      public short MaximumSessionsToProcess;
      [InputMapping(2)]
      public bool SkipRunningSessions;

      public Input(
        int auditDatabaseId,
        short maximumSessionsToProcess,
        bool skipRunningSessions)
      {
        AuditDatabaseId = auditDatabaseId;
        MaximumSessionsToProcess = maximumSessionsToProcess;
        SkipRunningSessions = skipRunningSessions;
      }
    }

    public struct Output
    {
      /// <summary>
      /// Index 3 is the ordinal of Count in Variables, placed after the three inputs at 0, 1 and 2.
      /// </summary>
      [OutputMapping(3, System.Data.SqlDbType.Int)]
      public int Count;
    }
  }
}
