/*
 * Reads one SQL Server property through a SQL CLR stored procedure by running SELECT
 * SERVERPROPERTY(@propertyName) on the named server. After CheckVersion, a connection string is
 * built from the server alone. The scalar result is traced through SqlTrace and returned in the
 * out argument result, which maps to a sql_variant output.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class ServerPropertyGet
    : GatewayStoredProcedure< ServerPropertyGet,
                              ServerPropertyGet.Input,
                              ServerPropertyGet.Output,
                              ServerPropertyGet.Variables>
  {
    public struct Input
    {
      [InputMapping((int)Variables.ServerName)] public string ServerName;
      [InputMapping((int)Variables.PropertyName)] public string PropertyName;

      public Input(String server,
                   String propertyName)
      {
        ServerName = server;
        PropertyName = propertyName;
      }
    }

    public struct Output
    {
      [OutputMapping((int)Variables.Result, SqlDbType.Variant)] public Object Result;
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] PropertyName,
      [Variable(Direction.Output)] Result
    }

    //
    // Refer: https://docs.microsoft.com/en-us/sql/t-sql/functions/serverproperty-transact-sql?view=sql-server-2017
    //
    [StoredProcedure( ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid )]
    [SuppressMessage("Microsoft.Design", "CA1007:UseGenericsWhereAppropriate")]
    public static void StoredProcedure(
      String clientVersion,
      String server,
      String propertyName,
      out object result
    )
    {
      CheckVersion(clientVersion);

      // Null is the value the caller gets if the method returns before ExecuteScalar runs. Setting
      // it here also meets the rule that an out argument is assigned on every return path.
      result = null;

      try
      {
        string connectionString = ServerPropertyGet.GetAuditStoreDatabaseConnectionString(
          server
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          var commandText = "SELECT SERVERPROPERTY(@propertyName)";

          using (var command = CreateCommand(
            connection: conn,
            commandText: commandText
          ))
          {
            // A null property name is sent as DBNull, so the query runs as SERVERPROPERTY(NULL).
            command.Parameters.AddWithValue("@propertyName", (object)propertyName ?? DBNull.Value);

            // SERVERPROPERTY yields NULL for a name it does not recognize. Because a row is still
            // present, ExecuteScalar then returns DBNull.Value rather than null. A known name such
            // as ProductVersion returns a string.
            result = command.ExecuteScalar();
            SqlTrace.Trace(conn,"ServerPropertyGet result: {0}",result);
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
