/*
 * Returns the distinct role text values recorded for "DirectAuthorize - Windows" events of the
 * "Zalmevik Suite" product. The work is split into a server half and a client half.
 * StoredProcedure runs inside SQL Server: it builds a fixed join query, runs it against the audit
 * store database looked up from auditDatabaseId, and streams each row back through SqlContext.Pipe
 * in a one-column record built from column attributes. Execute runs on the client: it first
 * confirms through two lookup procedures that the audit database and its audit store exist, then
 * calls the same procedure by name and turns each row into a QueryRun.Output.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
  [Obsolete("19.73.0.0")]
  [ContainsStoredProcedure]
  public class GetDirectAuthorizeRole {
    /// <summary>
    /// The product name and category are matched by exact name; each is wrapped in single quotes
    /// and placed straight into the WHERE clause.
    /// </summary>
    private const string ZALMEVIK_SUITE_PRODUCTNAME = @"Zalmevik Suite";
    private const string DZWIN_CATEGORY = @"DirectAuthorize - Windows";

    #region SqlClrStoredProcedure 

    /// <summary>
    /// Gets the distinct roles of the "Zalmevik Suite" product.
    /// </summary>
    /// <param name="clientVersion"> Client assembly version to check backend compatibility. </param>
    /// <param name="auditStoreId">Audit store id.</param>
    /// <param name="auditDatabaseId">Audit database id.</param>
    [SqlProcedure(Name = "GetDirectAuthorizeRole")]
    [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(string clientVersion, int auditStoreId, int auditDatabaseId) {
      // AccessRight reads through the calling session's context connection; it is used here only
      // to resolve the audit store database's connection string.
      var access = new AccessRight("context connection=true");
      // The joins run from the event to its base event (shared Id), to its strings, and to its
      // parameter values (keyed by the event's UniqueId). They then reach the parameter
      // definitions (by event Id), the category and the product. The last condition keeps only the
      // value whose position equals the position of the parameter named Role. No caller input
      // enters this text.
      var strSql = SqlHelper.Build(
      "SELECT",
      "DISTINCT",
      Tables.AuditTrailEventParameterValues.TextValue,
      "FROM",

      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEvent),
      "INNER JOIN",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent),
      "ON",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEvent.Id,
      "=",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent.Id,
      "INNER JOIN",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditEventStrings),
      "ON",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditEventStrings.Id,
      "=",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent.Id,
      "INNER JOIN",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEventParameterValues),
      "ON",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEventParameterValues.EventInstanceId,
      "=",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEvent.UniqueId,
      "INNER JOIN",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditParameter),
      "ON",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditParameter.AuditEventID,
      "=",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEvent.Id,
      "INNER JOIN",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailCategory),
      "ON",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailCategory.UniqueID,
      "=",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent.CategoryID,
      "INNER JOIN",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailProduct),
      "ON",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailProduct.ProductID,
      "=",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailCategory.ProductID,
      "WHERE",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailProduct.Name,
      "=",
      string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
      "AND",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailCategory.Category,
      "=",
      string.Format("'{0}'",DZWIN_CATEGORY),
      "AND",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEventParameterValues.ParameterPosition,
      "=",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditParameter.Parameter,
      "AND",
          Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditParameter.Name,
          "=",
          "N'Role'");

      SqlConnection connection = null;
      // Set when an exception is leaving the method, so that the finally block does not close a
      // result set that is being aborted.
      bool cancel = false;
      // Built before the try so that its single column matches the single column selected above;
      // PublishDataRecord copies by ordinal.
      var record = CreateDataRecord();

      try {
        // A second connection is needed because the rows live in the audit store database, not in
        // the database that hosts the procedure.
        connection = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
        connection.Open();

        // send result records back
        SqlContext.Pipe.SendResultsStart(record);
        using (var command = SqlHelper.CreateCommand(connection, strSql)) {
          SqlDataReader reader = command.ExecuteReader();
          try {
            // The same record instance is refilled and sent for each row.
            while (reader.Read()) {
              PublishDataRecord(reader, record);
              SqlContext.Pipe.SendResultsRow(record);
            }
          } catch (Exception) {
            // Cancelling stops the server from producing more rows, so closing the reader does not
            // first read through the rest of the result.
            command.Cancel();
            throw;
          } finally {
            reader.Close();
          }
        }
      } catch (SqlException ex) {
        // handle exception, when error occured while sending recordset,
        // skip it and let exception flow back to client
        if (SqlContext.Pipe.IsSendingResults) {
          // If the result set has already started, the exception is rethrown and the result set is
          // left unended. An error before that point, such as a failed Open, is instead turned
          // into a RAISERROR that carries the SQL error number and message.
          cancel = true;
          // let Sql Server handle this exception
          throw;
        }
        // raise error otherwise
        RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
      } catch (Exception) {
        // Any other exception also skips SendResultsEnd and propagates unchanged.
        cancel = true;
        // let Sql Server handle this exception
        throw;
      } finally {
        if (connection != null) {
          connection.Close();
        }
        // close sqlpipe if it's still active
        if (SqlContext.Pipe.IsSendingResults && !cancel) {
          // Reached only when the result set was started and nothing failed, so the result set is
          // ended exactly once.
          SqlContext.Pipe.SendResultsEnd();
        }
      }
    }

    #endregion

    #region helpers

    /// <summary>
    /// Builds RAISERROR with severity 16 and the ErrorState byte as the state. Single quotes in the
    /// message are doubled before quoting, so "can't" becomes 'can''t'. The statement runs through
    /// the pipe so that the error reaches the caller.
    /// </summary>
    private static void RaiseError(ErrorState error, string msg) {
      var strErrorNo = ((byte)error).ToString();
      var strMsg = string.Format("'{0}'", msg.Replace("'", "''"));
      var str = SqlHelper.Build("RAISERROR (", strMsg, ",16,", strErrorNo, ")");
      using (var command = SqlHelper.CreateCommand(str)) {
        SqlContext.Pipe.ExecuteAndSend(command);
      }
    }

    /// <summary>
    /// Each column enum value is mapped to its enum field by reflection to read its
    /// ColumnAttribute, and the column name comes from SqlHelper.Build. Decimal columns use
    /// MaxLength as precision with scale 0. Other types pass MaxLength only when it is set. Columns
    /// without the attribute are skipped, which would shift the ordinals.
    /// </summary>
    private static SqlDataRecord CreateDataRecord() {
      var metadata = new List<SqlMetaData>();
      var columns = GetColumns();
      foreach (var column in columns) {
        var info = column.GetType().GetField(column.ToString());
        var attribute = Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) as ColumnAttribute;
        if (attribute != null) {
          /// MaxLength is required for decimal/numeric
          if (attribute.Type == System.Data.SqlDbType.Decimal) {
            metadata.Add(
              new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (byte)(attribute.MaxLength.Value), 0)
            );
          } else {
            metadata.Add(
                attribute.MaxLength.HasValue
              ? new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, attribute.MaxLength.Value)
              : new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type)
            );
          }
        }
      }
      return new SqlDataRecord(metadata.ToArray());
    }

    /// <summary>
    /// Copies the first FieldCount reader values by position; reader[i] yields DBNull for NULL
    /// values.
    /// </summary>
    private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record) {
      // publish data from reader
      var count = record.FieldCount;
      var values = new object[count];
      for (int i = 0; i < count; ++i) {
        values[i] = reader[i];
      }
      record.SetValues(values);
    }

    /// <summary>
    /// Enumerates the columns we need
    /// </summary>
    private static Enum[] GetColumns() {
      return new Enum[] {
        Tables.AuditTrailEventParameterValues.TextValue,
      };
    }

    #endregion

    #region IDBCalled interface

    /// <summary>
    /// Reads every column of the current row and stores each non-DBNull value under TextValue. With
    /// the one-column query, this gives the role text, or an Output with nothing set when the value
    /// is NULL.
    /// </summary>
    private static QueryRun.Output GetOutputFromResult(SqlDataReader reader) {
      var rv = new QueryRun.Output();
      var count = reader.FieldCount;
      var rows = new object[count];

      reader.GetValues(rows);

      for (var i = 0; i < count; ++i) {
        if (rows[i] is System.DBNull) {
          continue;
        }
        rv.SetValue(Tables.AuditTrailEventParameterValues.TextValue, rows[i]);
      }

      return rv;
    }

    /// <summary> Input of this Stored Procedure </summary>
    public struct Input {
      public int AuditDatabaseId;

      public Input(int auditDatabaseId) {
        AuditDatabaseId = auditDatabaseId;
      }
    }

    /// <summary>Executes this Stored Procedure</summary>
    public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input) {
      // Holds -1 until both lookups below succeed.
      int auditStoreId = -1;

      #region get audit store
      int auditDatabaseId = input.AuditDatabaseId;

      // Execute is an iterator, so this lookup and its exceptions run on the first MoveNext, not
      // when Execute is called.
      var dbOutput = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
        .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
      // A count of zero means the audit database id was not found.
      if (dbOutput.Count <= 0) {
        var msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
        throw new Exception(msg);
      }

      // Only the Count of this result is read; the call serves to confirm that the audit store
      // exists.
      var output = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
        .ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(dbOutput.AuditStoreId));
      if (output.Count <= 0) {
        var msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", dbOutput.AuditStoreId);
        throw new Exception(msg);
      }

      auditStoreId = dbOutput.AuditStoreId;
      #endregion

      #region get query results
      // Inside an iterator, the using blocks release the connection and command when enumeration
      // finishes or the enumerator is disposed.
      using (var connection = new SqlConnection(connectionString)) {
        connection.Open();
        using (var command = SqlHelper.CreateCommand(connection, "GetDirectAuthorizeRole", true)) 
        {
          // This command must be executed as a procedure
          command.CommandType = System.Data.CommandType.StoredProcedure;

          // Add the parameters
          command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
          // The names must match the SqlProcedure parameters of StoredProcedure above.
          command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

          var reader = command.ExecuteReader();
          try {
            while (reader.Read()) {
              var item = GetOutputFromResult(reader);
              if (item != null) {
                yield return item;
              }
            }
          } finally {
            reader.Close();
          }
        }
      }
      #endregion
    }
    #endregion
  }
}
