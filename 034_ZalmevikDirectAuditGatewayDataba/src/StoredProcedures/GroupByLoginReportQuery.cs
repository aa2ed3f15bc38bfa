/*
 * Produces the distinct user names or machine names, chosen by groupBy, of Zalmevik Suite events
 * that match the given event ids, user, machine and time filter. The server half, StoredProcedure,
 * checks the client version and assembles one SELECT from the inputs. It runs that SELECT against
 * the audit store database resolved from auditDatabaseId and streams rows back through
 * SqlContext.Pipe. GetColumns supplies both the streamed record layout and the ordinal map that
 * Execute uses. Execute confirms through two lookup procedures that the audit database and store
 * exist, calls the procedure by name, and converts each row with that map.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Report;
using Zalmevik.DirectAudit.GatewayDatabase.Report.Contracts;
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
  [Obsolete("19.73.0.0")]
  [ContainsStoredProcedure]
  public class GroupByLoginReportQuery {
    /// <summary>
    /// These category names are quoted into the WHERE clause. The DirectAudit category is included
    /// only when category_DAWin is true.
    /// </summary>
    private const string ZALMEVIK_SUITE_PRODUCTNAME = @"Zalmevik Suite";
    private const string DZWIN_CATEGORY = @"DirectAuthorize - Windows";
    private const string DAWIN_CATEGORY = @"DirectAudit - Windows";
    #region SqlClrStoredProcedure 

    /// <summary>
    /// Gets the group by login report items. The items will depend on user's access rights.
    /// </summary>
    /// <param name="clientVersion"> Client assembly version to check backend compatibility. </param>
    /// <param name="user">The user name </param> 
    /// <param name="machine">The machine name </param> 
    /// <param name="timeSql">The sql string for time </param> 
    /// <param name="eventIds_DZWin">The segment sql string for Event Ids of the DZ Win Category</param>     
    /// <param name="category_DAWin">The segment sql string for Category</param> 
    /// <param name="eventIds_DAWin">The segment sql string for Event Ids of the DA Win Category</param> 
    /// <param name="groupBy">The groupBy</param> 
    /// <param name="auditStoreId">Audit store id.</param>
    /// <param name="auditDatabaseId">Audit database id.</param>
    [SqlProcedure(Name = "GroupByLoginReportQuery")]
    [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(string clientVersion, string user, string machine, string eventIds_DZWin, bool category_DAWin, string eventIds_DAWin, string timeSql, string groupBy, int auditStoreId, int auditDatabaseId) {
      // The version check runs before any query text is built or any connection is opened.
      StoredProcedureHelper.CheckVersion(clientVersion);
      var access = new AccessRight("context connection=true");
      // Any groupBy other than the exact, case-sensitive "Username" selects Machine. GetColumns
      // applies the same test, so the record's single column matches. The DirectAuthorize category
      // is always filtered by eventIds_DZWin, and the DirectAudit branch is ORed in only when
      // category_DAWin is true. User and machine go through EscapeNormalString inside N''
      // literals. Only the first SQL string from timeSql is appended, via GetFirstSQLString.
      var strSql = SqlHelper.Build(
      "(SELECT DISTINCT",
      groupBy == "Username" ? SqlHelper.Build(Tables.AuditTrailEvent.Username) : SqlHelper.Build(Tables.AuditTrailEvent.Machine),
      "FROM",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailEvent),
      "INNER JOIN",
      typeof(Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent),
      "ON",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent.Id,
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
      "(",
      "(",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailCategory.Category,
      "=",
      string.Format("'{0}'",DZWIN_CATEGORY),
      "AND",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent.EventID,
      "IN",
      "(",
      ToIdList(eventIds_DZWin),
      ")",
      ")",
      category_DAWin ?
       SqlHelper.Build("OR",
      "(",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.AuditTrailCategory.Category,
      "=",
      string.Format("'{0}'", DAWIN_CATEGORY),
      "AND",
      Zalmevik.DirectAudit.GatewayDatabase.Tables.BaseAuditTrailEvent.EventID,
      "IN",
      "(",
      ToIdList(eventIds_DAWin),
      ")",
      ")")
      : SqlHelper.Build(string.Empty)      ,
      ")",
      string.IsNullOrEmpty(user) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Tables.AuditTrailEvent.Username, "=", @"N'" + StringPredicate.EscapeNormalString(user) + @"'"),
      string.IsNullOrEmpty(machine) ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", Tables.AuditTrailEvent.Machine, "=", @"N'" + StringPredicate.EscapeNormalString(machine) + @"'"),
      string.IsNullOrEmpty(timeSql) ? SqlHelper.Build(string.Empty):SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSql)),
      ")");

      SqlConnection connection = null;
      // Set when an exception propagates, so the finally block leaves an aborted result set
      // unended.
      bool cancel = false;
      // The layout depends on groupBy and must match the column chosen in the SELECT above.
      var record = CreateDataRecord(groupBy);

      try {
        // The data is read from the audit store database, whose connection string is looked up by
        // id over the context connection.
        connection = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
        connection.Open();
        // Records the generated SQL text on the open connection.
        SqlTrace.Trace(connection, "strSql = {0}", strSql);

        // send result records back
        SqlContext.Pipe.SendResultsStart(record);
        using (var command = SqlHelper.CreateCommand(connection, strSql)) {
          SqlDataReader reader = command.ExecuteReader();
          try {
            while (reader.Read()) {
              // One record instance is refilled for every row before it is sent.
              PublishDataRecord(reader, record);
              SqlContext.Pipe.SendResultsRow(record);
            }
          } catch (Exception) {
            // Cancelling before the reader closes stops the server from sending the remaining
            // rows.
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
          // Once results have started, the exception is rethrown to SQL Server as is. Earlier SQL
          // errors become a RAISERROR carrying "number - message".
          cancel = true;
          // let Sql Server handle this exception
          throw;
        }
        // raise error otherwise
        RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
      } catch (Exception) {
        // Non-SQL exceptions propagate unchanged and also suppress SendResultsEnd.
        cancel = true;
        // let Sql Server handle this exception
        throw;
      } finally {
        if (connection != null) {
          connection.Close();
        }
        // close sqlpipe if it's still active
        if (SqlContext.Pipe.IsSendingResults && !cancel) {
          // Ends the result set only on normal completion.
          SqlContext.Pipe.SendResultsEnd();
        }
      }
    }

    #endregion

    #region helpers

    /// <summary>
    /// Each comma-separated id is trimmed, parsed as a long with an optional sign in the invariant
    /// culture, and written back out. For example, " 4624, -7" becomes "4624,-7". Any token that is
    /// not a number throws FormatException before the query is built. A null or empty input is
    /// returned unchanged.
    /// </summary>
    private static string ToIdList(string ids) {
      if (string.IsNullOrEmpty(ids)) {
        return ids;
      }
      return string.Join(",", ids.Split(',')
        .Select(id => long.Parse(id.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture))
        .ToArray());
    }

    /// <summary>
    /// Raises a severity-16 error whose state is the ErrorState byte; doubling the single quotes
    /// keeps the message inside its SQL literal.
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
    /// Reads each column's ColumnAttribute through its enum field. Decimal columns use MaxLength as
    /// precision with scale 0. Other types include MaxLength only when it has a value. Columns
    /// without the attribute are left out.
    /// </summary>
    private static SqlDataRecord CreateDataRecord(string groupBy) {
      var metadata = new List<SqlMetaData>();
      var columns = GetColumns(groupBy);
      foreach (var column in columns) {
        var info = column.GetType().GetField(column.ToString());
        var attribute = Attribute.GetCustomAttribute(info, typeof(ColumnAttribute)) as ColumnAttribute;
        if (attribute != null) {
          /// MaxLength is required for decimal/numeric
          if (attribute.Type == System.Data.SqlDbType.Decimal) {
            metadata.Add(
              new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, (byte)(attribute.MaxLength.Value), (byte)0)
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
    /// Values are copied by position, so the reader's column order must match the record's.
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
    private static Enum[] GetColumns(string groupBy) {
      // The comparison is exact and case-sensitive; every other value, including null, falls
      // through to Machine.
      if (groupBy == "Username") {
        return new Enum[] {
        Tables.AuditTrailEvent.Username,
      };
      }

      return new Enum[] {
        Tables.AuditTrailEvent.Machine,
      };
    }

    /// <summary>
    /// Maps each result ordinal to its column enum; for either groupBy value, this is the single
    /// entry 0 for Username or for Machine.
    /// </summary>
    private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy) {
      var map = new Dictionary<int, Enum>();
      var columns = GetColumns(groupBy);
      for (int i = 0, len = columns.Length; i < len; ++i) {
        map[i] = columns[i];
      }
      return map;
    }

    #endregion

    #region IDBCalled interface

    /// <summary> DbCall for GroupBy login name or computer</summary>
    public struct Input {
      public string User;
      public string Machine;
      public string TimeSql;
      public string EventIds_DZWin;
      public bool Category_DAWin;
      public string EventIds_DAWin;
      public string GroupBy;
      public int AuditDatabaseId;


      /// <summary>
      /// The parameter order differs from the field order: timeSql comes after eventIds_DAWin here.
      /// </summary>
      public Input(string user,
        string machine,
        string eventIds_DZWin,
        bool category_DAWin,
        string eventIds_DAWin,
        string timeSql,
        string groupBy,
        int auditDatabaseId) {
        User = user;
        Machine = machine;
        TimeSql = timeSql;
        EventIds_DZWin = eventIds_DZWin;
        Category_DAWin = category_DAWin;
        EventIds_DAWin = eventIds_DAWin;
        GroupBy = groupBy;
        AuditDatabaseId = auditDatabaseId;
      }
    }

    /// <summary>Executes this Stored Procedure</summary>
    public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input) {
      // Stays -1 until both lookups below succeed.
      int auditStoreId = -1;
      int auditDatabaseId = input.AuditDatabaseId;

      // The map is built from the same GetColumns call as the server record, so the ordinals line
      // up with the returned column.
      Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap(input.GroupBy);
      #region get audit store
      // Because Execute is an iterator, these lookups and their exceptions happen on the first
      // MoveNext, not when Execute is called.
      var dbOutput = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
        .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(auditDatabaseId));
      // A count of zero means no audit database has this id.
      if (dbOutput.Count <= 0) {
        var msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
        throw new Exception(msg);
      }

      // Only the Count is read; the call confirms that the audit store exists.
      var output = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
        .ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(dbOutput.AuditStoreId));
      if (output.Count <= 0) {
        var msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", dbOutput.AuditStoreId);
        throw new Exception(msg);
      }

      auditStoreId = dbOutput.AuditStoreId;
      #endregion

      #region get query results
      // The using blocks inside the iterator close the connection when enumeration completes or
      // the enumerator is disposed.
      using (var connection = new SqlConnection(connectionString)) {
        connection.Open();
        using (var command = SqlHelper.CreateCommand(connection, "GroupByLoginReportQuery", true)) {
          // This command must be executed as a procedure
          command.CommandType = System.Data.CommandType.StoredProcedure;

          // Add the parameters
          command.Parameters.AddWithValue("@user", input.User);
          // Each value is sent as a parameter; StoredProcedure re-validates the ids and escapes
          // user and machine when it builds its SQL.
          command.Parameters.AddWithValue("@machine", input.Machine);
          command.Parameters.AddWithValue("@eventIds_DZWin", input.EventIds_DZWin);
          command.Parameters.AddWithValue("@category_DAWin", input.Category_DAWin);
          command.Parameters.AddWithValue("@eventIds_DAWin", input.EventIds_DAWin);
          command.Parameters.AddWithValue("@timeSql", input.TimeSql);
          command.Parameters.AddWithValue("@groupby", input.GroupBy);
          command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
          command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

          var reader = command.ExecuteReader();
          try {
            while (reader.Read()) {
              // Each row is converted through the ordinal-to-column map; null results are skipped.
              var row = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
              if (row != null) {
                yield return row;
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
