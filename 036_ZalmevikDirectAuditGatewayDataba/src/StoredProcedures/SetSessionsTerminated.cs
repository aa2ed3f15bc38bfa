/*
 * Passes a single sessionIds string to the audit store's SetSessionsTerminated procedure and
 * returns the @Count it reports. The string goes through unchanged as one parameter, so its format
 * is whatever that procedure parses; nothing here splits or checks it. The connection comes from
 * auditStoreDatabaseId, and a SqlException is passed to RaiseError.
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
  public class SetSessionsTerminated : GatewayStoredProcedure<
    SetSessionsTerminated, SetSessionsTerminated.Input, SetSessionsTerminated.Output, SetSessionsTerminated.Variables>
  {
    [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(
      string clientVersion,
      int auditStoreDatabaseId,
      string sessionIds,
      out int count
      )
    {
      // count is assigned before CheckVersion, so the out parameter has a value on every return
      // path, including when a SqlException is caught.
      count = 0;
      CheckVersion(clientVersion);

      try
      {
        using (SqlConnection connection =
          new SqlConnection(GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId)))
        {
          connection.Open();
          using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
            SetSessionsTerminated, Input, Output, Variables>
            .CreateCommand(connection, "SetSessionsTerminated", true))
          {
            // SqlParameter infers NVarChar from the string and takes the size from the string's
            // length.
            command.Parameters.Add(new SqlParameter("@SessionIds", sessionIds));
            SqlParameter param = new SqlParameter("@Count", System.Data.SqlDbType.Int) 
              { Direction = System.Data.ParameterDirection.Output};
            command.Parameters.Add(param);

            // @Count holds its value only after ExecuteNonQuery returns, so it is read afterward.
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
      AuditStoreDatabaseId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      SessionIds,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
      Count,
    }

    public struct Input
    {
      [InputMapping(0)]
      public int AuditStoreDatabaseId;
      [InputMapping(1)]
      public string SessionIds;

      public Input(
        int auditStoreDatabaseId,
        string sessionIds)
      {
        AuditStoreDatabaseId = auditStoreDatabaseId;
        SessionIds = sessionIds;
      }
    }

    public struct Output
    {
      /// <summary>
      /// Index 2 is Count's ordinal in Variables, after AuditStoreDatabaseId and SessionIds.
      /// </summary>
      [OutputMapping(2, System.Data.SqlDbType.Int)]
      public int Count;
    }
  }
}
