/*
 * Returns, through a SQL CLR stored procedure, the bit that an audit store database's
 * IsV1DirectAuditDatabase procedure reports. The server and database arguments become a connection
 * string. The called procedure fills the bit output parameter @Result, and SqlHelper.GetValue
 * copies it into the out argument by way of Variables.Result. Output and Variables declare the
 * same bit slot for the GatewayStoredProcedure base.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class AuditStoreDatabaseIsV1DirectAuditDatabase
    : GatewayStoredProcedure< AuditStoreDatabaseIsV1DirectAuditDatabase,
                              AuditStoreDatabaseIsV1DirectAuditDatabase.Input,
                              AuditStoreDatabaseIsV1DirectAuditDatabase.Output,
                              AuditStoreDatabaseIsV1DirectAuditDatabase.Variables>
  {
    public struct Input
    {
      [InputMapping((int)Variables.ServerName)] public string ServerName;
      [InputMapping((int)Variables.DatabaseName)] public string DatabaseName;

      public Input(String server,
                   String database)
      {
        ServerName = server;
        DatabaseName = database;
      }
    }

    public struct Output
    {
      [OutputMapping((int)Variables.Result, SqlDbType.Bit)] public bool Result;
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName,
      [Variable(Direction.Output)] Result
    }

    [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
    public static void StoredProcedure(
      String server,
      String database,
      out bool result
    )
    {
      // Every return path must assign the out argument, so it is set before the try block. False
      // is what remains if the command never reaches GetValue and the method returns.
      result = false;

      try
      {
        string connectionString = AuditStoreDatabaseIsV1DirectAuditDatabase.GetAuditStoreDatabaseConnectionString(
          server,
          database
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          using (var command = CreateCommand(conn, "IsV1DirectAuditDatabase", true))
          {
            // SqlDbType.Bit corresponds to a .NET bool, which matches the out argument that
            // GetValue fills.
            SqlParameter outputResult = new SqlParameter
                                        {
                                          ParameterName = "@Result",
                                          SqlDbType = SqlDbType.Bit,
                                          Direction = ParameterDirection.Output
                                        };

            command.Parameters.Add(outputResult);

            command.ExecuteNonQuery();

            SqlHelper.GetValue(command, Variables.Result, ref result);
          }
        }
      }
      catch (SqlException se)
      {
        // Only SqlException is passed to RaiseError; failures of any other type propagate as they
        // are.
        AuditStoreDatabaseIsV1DirectAuditDatabase.RaiseError(se);
      }
    }
  }
}
