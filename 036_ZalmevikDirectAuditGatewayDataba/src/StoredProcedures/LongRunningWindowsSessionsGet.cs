/*
 * Follows the same flow as LongRunningUnixSessionsGet: check the client version, resolve the audit
 * store connection string, open it, build the command with CreateCommand, add @Days and hand the
 * command to the inherited Execute. The procedure name given to CreateCommand is the only
 * difference. A SqlException from connecting or executing goes to RaiseError, and any other
 * exception propagates.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class LongRunningWindowsSessionsGet : GatewayStoredProcedure<
    LongRunningWindowsSessionsGet, LongRunningWindowsSessionsGet.Input, LongRunningWindowsSessionsGet.Output, LongRunningWindowsSessionsGet.Variables>
  {
    [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(
      string clientVersion,
      int auditStoreDatabaseId,
      int days
      )
    {
      CheckVersion(clientVersion);

      try
      {
        using (SqlConnection connection =
          new SqlConnection(GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId)))
        {
          connection.Open();
          // This name string is all that separates this class from LongRunningUnixSessionsGet.
          using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
            LongRunningWindowsSessionsGet, Input, Output, Variables>
            .CreateCommand(connection, "LongRunningWindowsSessionsGet", true))
          {
            // days is sent unchanged, and SqlParameter infers the Int type from the int value.
            command.Parameters.Add(new SqlParameter("@Days", days));

            Execute(command);
          }
        }
      }
      catch (SqlException ex)
      {
        RaiseError(ex);
      }
    }

    /// <summary>
    /// AuditStoreDatabaseId selects the connection and is not sent to the procedure; only Days is.
    /// </summary>
    public enum Variables
    {
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      AuditStoreDatabaseId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      Days,
    }

    public struct Input
    {
      [InputMapping(0)]
      public int AuditStoreDatabaseId;
      [InputMapping(1)]
      public int Days;

      public Input(
        int auditStoreDatabaseId,
        int days)
      {
        AuditStoreDatabaseId = auditStoreDatabaseId;
        Days = days;
      }
    }
    
    /// <summary>
    /// Holds one SessionId column, marked with ColumnMapping.
    /// </summary>
    public struct Output
    {
      [ColumnMapping]
      public Guid SessionId;
    }
  }
}
