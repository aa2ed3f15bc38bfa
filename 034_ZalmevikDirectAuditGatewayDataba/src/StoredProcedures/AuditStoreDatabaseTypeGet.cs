/*
 * Fetches an integer code from an audit store database through a SQL CLR stored procedure. The
 * connection string comes from server and database, and DatabaseTypeGet writes the int output
 * parameter @Type. SqlHelper.GetValue then copies that value into the out argument type through
 * Variables.Type. The meaning of each code is decided by the called procedure, not here.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class AuditStoreDatabaseTypeGet
    : GatewayStoredProcedure< AuditStoreDatabaseTypeGet,
                              AuditStoreDatabaseTypeGet.Input,
                              AuditStoreDatabaseTypeGet.Output,
                              AuditStoreDatabaseTypeGet.Variables >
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
      [OutputMapping((int)Variables.Type, SqlDbType.Int)] public int Type;
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName,
      [Variable(Direction.Output)] Type
    }

    [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
    public static void StoredProcedure(
      String server,
      String database,
      out int type
    )
    {
      // The out argument must be set on every return path, so it is assigned -1 before the try
      // block. That -1 is what remains if GetValue is never reached and the method returns.
      type = -1;

      try
      {
        string connectionString = AuditStoreDatabaseTypeGet.GetAuditStoreDatabaseConnectionString(
          server,
          database
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          using (SqlCommand cmd = AuditStoreDatabaseTypeGet.CreateCommand(conn, "DatabaseTypeGet", true))
          {
            SqlParameter p = new SqlParameter
                             {
                               ParameterName = "@Type",
                               SqlDbType = SqlDbType.Int,
                               Direction = ParameterDirection.Output
                             };

            cmd.Parameters.Add(p);
            cmd.ExecuteNonQuery();

            // The output parameter is read only after ExecuteNonQuery has run, since that is when
            // ADO.NET fills output values.
            SqlHelper.GetValue(cmd, Variables.Type, ref type);
          }
        }
      }
      catch (SqlException se)
      {
        AuditStoreDatabaseTypeGet.RaiseError(se);
      }
    }
  }
}
