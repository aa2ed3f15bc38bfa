/*
 * Reads the GUID of an audit store database through a SQL CLR stored procedure. It builds a
 * connection string from server and database and calls DatabaseGuidGet with a single output
 * parameter. SqlHelper.GetValue then copies that parameter into the out argument guid, keyed by
 * Variables.Guid. The Output struct and the Variables enum describe the same output slot for the
 * GatewayStoredProcedure base.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class AuditStoreDatabaseGuidGet
    : GatewayStoredProcedure< AuditStoreDatabaseGuidGet,
                              AuditStoreDatabaseGuidGet.Input,
                              AuditStoreDatabaseGuidGet.Output,
                              AuditStoreDatabaseGuidGet.Variables >
  {
    public struct Input
    {
      [InputMapping((int)Variables.ServerName)] public string ServerName;
      [InputMapping((int)Variables.DatabaseName)] public string DatabaseName;

      public Input( String server,
                    String database )
      {
        ServerName = server;
        DatabaseName = database;
      }
    }

    public struct Output
    {
      [OutputMapping((int)Variables.Guid, SqlDbType.UniqueIdentifier)] public Guid Guid;
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName,
      [Variable(Direction.Output)] Guid
    }

    [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
    public static void StoredProcedure(
      String server,
      String database,
      out Guid guid
    )
    {
      // C# requires an out argument to be assigned on every return path, including the one through
      // the catch block, so it is set first. Guid.Empty is what remains if GetValue is never
      // reached and the method returns.
      guid = Guid.Empty;

      try
      {
        string connectionString = AuditStoreDatabaseGuidGet.GetAuditStoreDatabaseConnectionString(
          server,
          database
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          using (var command = CreateCommand(conn, "DatabaseGuidGet", true))
          {
            SqlParameter outputGuid = new SqlParameter
            {
              ParameterName = "@Guid",
              SqlDbType = SqlDbType.UniqueIdentifier,
              Direction = ParameterDirection.Output
            };

            command.Parameters.Add(outputGuid);
            command.ExecuteNonQuery();

            // This runs only after ExecuteNonQuery, because ADO.NET fills output parameter values
            // once the command has executed.
            SqlHelper.GetValue(command, Variables.Guid, ref guid);
          }
        }
      }
      catch (SqlException se)
      {
        AuditStoreDatabaseGuidGet.RaiseError(se);
      }
    }
  }
}
