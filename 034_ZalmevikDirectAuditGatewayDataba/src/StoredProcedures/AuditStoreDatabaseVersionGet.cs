/*
 * Reads a version string from an audit store database through a SQL CLR stored procedure. After
 * CheckVersion is called with clientVersion, a connection string is built from server and
 * database. The VersionGet procedure fills an NVarChar output parameter @Version of size 10, and
 * SqlHelper.GetValue copies it into the out argument. AuditStoreDatabaseDatabaseVersionGet streams
 * a result set instead, while this procedure returns the value as an output parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class AuditStoreDatabaseVersionGet
    : GatewayStoredProcedure< AuditStoreDatabaseVersionGet,
                              AuditStoreDatabaseVersionGet.Input,
                              AuditStoreDatabaseVersionGet.Output,
                              AuditStoreDatabaseVersionGet.Variables >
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
      [OutputMapping((int)Variables.Version, SqlDbType.NVarChar, 10)] public string Version;
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName,
      [Variable(Direction.Output)] Version
    }

    [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
    public static void StoredProcedure(
      String clientVersion,
      String server,
      String database,
      out String version
    )
    {
      // This call runs outside the try block and before the out argument is set, so anything
      // CheckVersion throws bypasses RaiseError.
      AuditStoreDatabaseVersionGet.CheckVersion(clientVersion);

      version = String.Empty;

      try
      {
        string connectionString = AuditStoreDatabaseVersionGet.GetAuditStoreDatabaseConnectionString(
          server,
          database
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          using (var command = CreateCommand(conn, "VersionGet", true))
          {
            // Size 10 must match the length in the OutputMapping attribute on Output.Version.
            // ADO.NET cuts a returned string longer than 10 characters to that length.
            SqlParameter outputVersion = new SqlParameter
            {
              ParameterName = "@Version",
              SqlDbType = SqlDbType.NVarChar,
              Size = 10,
              Direction = ParameterDirection.Output
            };

            command.Parameters.Add(outputVersion);

            command.ExecuteNonQuery();

            SqlHelper.GetValue(command, Variables.Version, ref version);
          }
        }
      }
      catch (SqlException se)
      {
        AuditStoreDatabaseVersionGet.RaiseError(se);
      }
    }
  }
}
