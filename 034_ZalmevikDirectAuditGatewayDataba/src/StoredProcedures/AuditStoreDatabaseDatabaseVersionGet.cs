/*
 * Exposes a SQL CLR stored procedure that connects to the audit store database given by server and
 * database, then streams back the result set of its DatabaseVersionGet procedure. The Input struct
 * and the Variables enum map the two string arguments by enum position. Output maps its Version
 * field to column 0 of DatabaseVersionGetResultset.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.DatabaseVersion;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class AuditStoreDatabaseDatabaseVersionGet
    : GatewayStoredProcedure< AuditStoreDatabaseDatabaseVersionGet,
                              AuditStoreDatabaseDatabaseVersionGet.Input,
                              AuditStoreDatabaseDatabaseVersionGet.Output,
                              AuditStoreDatabaseDatabaseVersionGet.Variables >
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
      [ColumnMapping(typeof(DatabaseVersionGetResultset), 0)]
      public string Version;
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName
    }

    [StoredProcedure( ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid )]
    public static void StoredProcedure(
      String server,
      String database
    )
    {
      try
      {
        string connectionString = AuditStoreDatabaseDatabaseVersionGet.GetAuditStoreDatabaseConnectionString(
          server,
          database
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          using (var command = CreateCommand(conn, "DatabaseVersionGet", true))
          {
            // The reader goes straight through SqlContext.Pipe to the caller of this CLR
            // procedure, so no rows are read or changed here. The reader is disposed only after
            // Send returns.
            using (var reader = command.ExecuteReader())
              SqlContext.Pipe.Send(reader);
          }
        }
      }
      catch (SqlException ex)
      {
        // Only SqlException is caught and passed to RaiseError; exceptions of any other type leave
        // the method unchanged.
        AuditStoreDatabaseDatabaseVersionGet.RaiseError(ex);
      }
    }
  }
}
