/*
 * Reports, through a SQL CLR stored procedure, whether a database of a given name exists on a
 * server. It connects to the server without naming a database and runs a parameterized query
 * against sys.databases. The out argument exists becomes true only when a non-empty matching name
 * comes back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class DatabaseExists
    : GatewayStoredProcedure< DatabaseExists,
                              DatabaseExists.Input,
                              DatabaseExists.Output,
                              DatabaseExists.Variables>
  {
    public struct Input
    {
      [InputMapping((int)Variables.ServerName)] public string ServerName;
      [InputMapping((int)Variables.DatabaseName)] public string DatabaseName;

      public Input( String server,
                    String database)
      {
        ServerName = server;
        DatabaseName = database;
      }
    }

    public struct Output
    {
      [OutputMapping((int)Variables.Exists, SqlDbType.Bit)] public bool Exists;
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName,
      [Variable(Direction.Output)] Exists
    }

    [StoredProcedure( ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid )]
    public static void StoredProcedure(
      String clientVersion,
      String server,
      String database,
      out bool exists
    )
    {
      CheckVersion(clientVersion);

      exists = false;

      try
      {
        // Null is passed for the database, since the database being looked up may not exist.
        string connectionString = GetAuditStoreDatabaseConnectionString(
          server,
          null
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          using (var command = CreateCommand(
            connection: conn,
            commandText: "SELECT sys.databases.name FROM sys.databases WHERE sys.databases.name = @dbname"
          ))
          {
            command.Parameters.AddWithValue("@dbname", database);

            // ExecuteScalar returns null when no row matches, and the as cast turns any non-string
            // result into null, so both cases leave exists false. For example, looking up an
            // existing database returns its name, which is non-empty, so exists becomes true.
            var dbName = command.ExecuteScalar() as string;
            SqlTrace.Trace(conn,"DatabaseExists name: {0}",dbName);

            if (!string.IsNullOrEmpty(dbName))
              exists = true;
          }
        }
      }
      catch (SqlException se)
      {
        RaiseError(se);
      }
    }
  }
}
