/*
 * Reads the data integrity status of one session from an audit store and returns it through two
 * out parameters instead of rows. StoredProcedure first assigns default output values. It then
 * runs the audit store procedure with one input and two output parameters through ExecuteNonQuery.
 * Finally it copies @Status and @Source back into status and source with SqlHelper.GetValue.
 * Output mirrors those two parameters with the same SQL types and size.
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
  public class SessionDataIntegrityStatusGet : GatewayStoredProcedure<
    SessionDataIntegrityStatusGet, SessionDataIntegrityStatusGet.Input, SessionDataIntegrityStatusGet.Output, SessionDataIntegrityStatusGet.Variables>
  {
    [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(
      string clientVersion,
      int auditStoreDatabaseId,
      [SqlFacet(IsNullable = true)] Guid sessionId,
      out int status,
      out string source)
    {
      CheckVersion(clientVersion);

      // Put initial values
      status = -1;
      // C# requires both out parameters to be assigned on every path. So status -1 and source
      // "AuditStoreDatabase" are what the caller receives when a SqlException is handed to
      // RaiseError, or when GetValue does not overwrite them.
      source = "AuditStoreDatabase";

      try
      {
        string connectionString = GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId);
        using (SqlConnection connection = new SqlConnection(connectionString))
        {
          connection.Open();
          using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
            SessionDataIntegrityStatusGet, Input, Output, Variables>
            .CreateCommand(connection, "SessionDataIntegrityStatusGet", true))
          {
            command.Parameters.Add(new SqlParameter("@SessionId", sessionId));
            // An Int output parameter has a fixed size, so only its direction has to be set.
            command.Parameters.Add(new SqlParameter("@Status", System.Data.SqlDbType.Int)
              { Direction = System.Data.ParameterDirection.Output });
            // SqlClient rejects a variable-length output parameter that has no size. This 64
            // matches the OutputMapping on Output.Source.
            command.Parameters.Add(new SqlParameter("@Source", System.Data.SqlDbType.NVarChar, 64)
              { Direction = System.Data.ParameterDirection.Output });
            // ExecuteNonQuery is enough here because the results arrive in output parameters.
            // Those parameters hold their values only after it returns.
            command.ExecuteNonQuery();

            // GetValue takes status and source by ref, so it can overwrite the defaults set above.
            SqlHelper.GetValue(command, Variables.Status, ref status);
            SqlHelper.GetValue(command, Variables.Source, ref source);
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
      SessionId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
      Status,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
      Source,
    }

    public struct Input
    {
      [InputMapping(0)]
      public int AuditStoreDatabaseId;
      [InputMapping(1)]
      public Guid SessionId;

      public Input(
        int auditStoreDatabaseId,
        Guid sessionId)
      {
        AuditStoreDatabaseId = auditStoreDatabaseId;
        SessionId = sessionId;
      }
    }

    public struct Output
    {
      /// <summary>
      /// Indexes 2 and 3 equal the ordinals of Status and Source in Variables, after the two inputs
      /// at 0 and 1.
      /// </summary>
      [OutputMapping(2, System.Data.SqlDbType.Int)]
      public int Status;
      [OutputMapping(3, System.Data.SqlDbType.NVarChar, 64)]
      public string Source;
    }
  }
}
