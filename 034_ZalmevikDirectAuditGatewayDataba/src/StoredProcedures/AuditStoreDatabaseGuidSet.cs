/*
 * Provides two SQL CLR stored procedures that write a GUID into an audit store database by calling
 * its DatabaseGuidSet procedure with a single @Guid input. AuditStoreDatabaseGuidSet checks only
 * the client version. AuditStoreDatabaseGuidSetV2 takes an extra auditStoreId argument and calls
 * CanManageAuditStore before the connection string is built. In both, the steps run in this order:
 * version check, connection string, open connection, run command. A SqlException from the last
 * three steps goes to RaiseError. Each Input struct and Variables enum mirrors the procedure
 * arguments, and the position of an enum member is its mapping index.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  /// <summary>
  /// 19.83.0.0: Obsolete in favor of AuditStoreDatabaseGuidSetV2()
  /// </summary>
  [Obsolete("19.83.0.0")]
  public class AuditStoreDatabaseGuidSet
    : GatewayStoredProcedure< AuditStoreDatabaseGuidSet,
                              AuditStoreDatabaseGuidSet.Input,
                              AuditStoreDatabaseGuidSet.Output,
                              AuditStoreDatabaseGuidSet.Variables >
  {
    public struct Input
    {
      [InputMapping((int)Variables.ServerName)] public string ServerName;
      [InputMapping((int)Variables.DatabaseName)] public string DatabaseName;
      /// <summary>
      /// Variables.Guid is the third member, so this field maps to index 2 (ServerName 0,
      /// DatabaseName 1). The enum order and the InputMapping indexes must stay in step.
      /// </summary>
      [InputMapping((int)Variables.Guid)] public Guid Guid;

      public Input( String server,
                    String database,
                    Guid guid )
      {
        ServerName = server;
        DatabaseName = database;
        Guid = guid;
      }
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName,
      [Variable(Direction.Input)] Guid
    }

    [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
    public static void StoredProcedure(
      String clientVersion,
      String server,
      String database,
      Guid guid
    )
    {
      // The client version is checked outside the try block, so anything CheckVersion throws
      // bypasses RaiseError.
      AuditStoreDatabaseGuidSet.CheckVersion(clientVersion);

      try
      {
        string connectionString = AuditStoreDatabaseGuidSet.GetAuditStoreDatabaseConnectionString(
          server,
          database
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          using (var command = CreateCommand(conn, "DatabaseGuidSet", true))
          {
            SqlParameter inputGuid = new SqlParameter
                                     {
                                       ParameterName = "@Guid",
                                       SqlDbType = SqlDbType.UniqueIdentifier,
                                       Direction = ParameterDirection.Input,
                                       Value = guid
                                     };

            command.Parameters.Add(inputGuid);
            // ExecuteNonQuery fits because this method reads nothing back and has no out argument.
            command.ExecuteNonQuery();
          }
        }
      }
      catch (SqlException se)
      {
        AuditStoreDatabaseGuidSet.RaiseError(se);
      }
    }
  }

  /// <summary>
  /// 19.83.0.0: Revised to have AuditSetoreId for authorization of executing the stored procedure
  /// </summary>
  public class AuditStoreDatabaseGuidSetV2
    : GatewayStoredProcedure< AuditStoreDatabaseGuidSetV2,
                              AuditStoreDatabaseGuidSetV2.Input,
                              AuditStoreDatabaseGuidSetV2.Output,
                              AuditStoreDatabaseGuidSetV2.Variables >
  {
    public struct Input
    {
      [InputMapping((int) Variables.ServerName)] public string ServerName;
      [InputMapping((int) Variables.DatabaseName)] public string DatabaseName;
      [InputMapping((int) Variables.Guid)] public Guid Guid;
      /// <summary>
      /// AuditStoreId is the fourth Variables member, so it maps to index 3. It is used only for
      /// the permission check and is never passed to DatabaseGuidSet.
      /// </summary>
      [InputMapping((int) Variables.AuditStoreId)] public int AuditStoreId;

      public Input(string server,
        string database,
        Guid guid,
        int auditStoreId)
      {
        ServerName = server;
        DatabaseName = database;
        Guid = guid;
        AuditStoreId = auditStoreId;
      }
    }

    public enum Variables
    {
      [Variable(Direction.Input)] ServerName,
      [Variable(Direction.Input)] DatabaseName,
      [Variable(Direction.Input)] Guid,
      [Variable(Direction.Input)] AuditStoreId
    }

    [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
    public static void StoredProcedure(
      String clientVersion,
      String server,
      String database,
      Guid guid,
      int auditStoreId
    )
    {
      AuditStoreDatabaseGuidSetV2.CheckVersion(clientVersion);

      // This check runs after the version check and before the connection string is built.
      // CanManageAuditStore sees only auditStoreId, not server or database.
      if (!AuditStoreDatabaseGuidSetV2.CanManageAuditStore(auditStoreId))
        AuditStoreDatabaseGuidSetV2.RaiseUnauthorizedException(
          "You have no permission to execute AuditStoreDatabaseGuidSetV2 stored procedure.");

      try
      {
        string connectionString = AuditStoreDatabaseGuidSetV2.GetAuditStoreDatabaseConnectionString(
          server,
          database
        );

        using (var conn = new SqlConnection(connectionString))
        {
          conn.Open();

          // It calls the same DatabaseGuidSet procedure as the older class with the same single
          // @Guid parameter. V2 therefore differs only in the checks it makes before the call.
          using (var command = CreateCommand(conn, "DatabaseGuidSet", true))
          {
            SqlParameter inputGuid = new SqlParameter
            {
              ParameterName = "@Guid",
              SqlDbType = SqlDbType.UniqueIdentifier,
              Direction = ParameterDirection.Input,
              Value = guid
            };

            command.Parameters.Add(inputGuid);
            command.ExecuteNonQuery();
          }
        }
      }
      catch (SqlException se)
      {
        AuditStoreDatabaseGuidSetV2.RaiseError(se);
      }
    }
  }
}
