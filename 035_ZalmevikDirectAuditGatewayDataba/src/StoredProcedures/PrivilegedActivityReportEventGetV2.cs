/*
 * Streams privileged-activity rows to the caller through the SQL CLR pipe: sudo/dzdo Unix
 * commands, selected Windows session desktop events, and audit-trail events. The entry point
 * checks the client version and audit rights. It builds one three-branch UNION query whose search
 * conditions share a single SqlParameter list, runs it against the audit store database chosen by
 * id, and copies each row into a record shaped by GetColumns. Execute is the client-side wrapper.
 * It resolves the audit store, calls the procedure by name and maps result ordinals back to the
 * same column enums.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using System.Xml;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using QueryTables = Zalmevik.DirectAudit.GatewayDatabase.Tables;
using QueryTargetTypes = Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
#region Stored Procedure: PrivilegedActivityReportEventGetV2

    [ContainsStoredProcedure]
    public class PrivilegedActivityReportEventGetV2
    {

        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// The value carries its own single quotes, so it can be spliced straight into the SQL text
        /// as a T-SQL string literal.
        /// </summary>
        private const string defaultDesktop = "'Default'";
        
        /// <summary>
        /// Returns the eight columns of the Windows branch. RoleUsed is appended separately in the
        /// query, so this list holds seven of them. ActivityTime is converted from the stored
        /// big-integer SystemTime so it can be compared and sorted with the other branches' times.
        /// </summary>
        private static string GetWashEventSelectList()
        {
            string selectList = "Session.UserName,Session.MachineName, dbo.BigIntToDateTimeFunction(WashEvent.SystemTime) AS ActivityTime, WashEvent.Module, WashEvent.Text, WashEvent.Event, DesktopInfo.DesktopName";

            return selectList;
        }

        /// <summary>
        /// UNION matches columns by position, so these eight columns line up with the other
        /// branches. The literal '$unix-command$' in the fifth slot, where other branches put event
        /// text or a format string, lets command rows be told apart by value.
        /// </summary>
        private static string GetCommandSelectList()
        {
            string selectList = "Session.UserName,Session.MachineName, Command.Time AS ActivityTime, Command.Command, '$unix-command$' AS col1, Convert(tinyint, 0) AS col2, 'n/a' AS col3, 'n/a' AS col4";

            return selectList;
        }

        /// <summary>
        /// Audit-trail branch in the same eight positions. Parameters and FormatString take the
        /// fourth and fifth slots, a zero tinyint fills the Event slot, and '$desktop-name$' fills
        /// the desktop column.
        /// </summary>
        private static string GetAuditEventSelectList()
        {
            string selectList = "AuditTrailEvent.Username, AuditTrailEvent.Machine, AuditTrailEvent.EventTime AS ActivityTime, AuditTrailEvent.Parameters, AuditEventStrings.FormatString, Convert(tinyint, 0) AS col1, '$desktop-name$' AS col2, 'n/a' AS col3";

            return selectList;
        }

        [SqlProcedure(Name = "PrivilegedActivityReportEventGetV2")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,
            string timeSqlAuditEvent,
            string eventType,
            int auditStoreId,
            int auditDatabaseId)            
        {
            // Runs before any rights lookup or query building.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Rights are read over the in-process context connection, while the report query
            // itself later runs on a separate connection to the audit store database.
            AccessRight accessRight =
                new AccessRight("context connection=true");

            // Without audit permission the code sends a severity-16 RAISERROR with state 127
            // through the pipe.
            if (accessRight.CanPerformAudit == false)
            {
                // Used as the RAISERROR state argument, so it must fit a byte.
                byte accessDenied = 127;

                string strSqlRaiseError =
                    string.Format(
                        "RAISERROR('{0}',16,{1})",
                        "Access Denied",
                        accessDenied);

                using (SqlCommand commandRaiseError =
                    SqlHelper.CreateCommand(strSqlRaiseError))
                {
                    SqlContext.Pipe.ExecuteAndSend(commandRaiseError);
                }
            }

            // The Windows and Unix clauses without the final flag filter the command and wash
            // branches. The flagged variants filter the audit-event branch.
            String auditTrailWashWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(QueryTargetTypes.WindowsAudit), false);
            String auditTrailUnixWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(QueryTargetTypes.UnixAudit), false);
            String auditTrailWashWhereClauseAt = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(QueryTargetTypes.WindowsAudit), true);
            String auditTrailUnixWhereClauseAt = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(QueryTargetTypes.UnixAudit), true);
            // Combines both platform clauses with OR, so an audit-trail event qualifies if the
            // caller may read either trail type.
            String auditTrailWhereClauseAt = "("+auditTrailWashWhereClauseAt + "OR" + auditTrailUnixWhereClauseAt+")";

            // Every search helper below appends its SqlParameters here under its own name prefix
            // ("username", "eventusername" and so on). The prefixes keep names distinct, so the
            // whole list can be attached to one command.
            List<SqlParameter> lstParams = new List<SqlParameter>();        
            // The Session-based user and machine conditions are spliced into both the command and
            // the wash branches, so those parameters are referenced twice in the SQL but added
            // once.
            string userSearchCondition = SearchHelper.BuildSearchConditionSql(QueryTables.Session.UserName, user, "username", ref lstParams, true);
            string machineSearchCondition = SearchHelper.BuildSearchConditionSql(QueryTables.Session.MachineName, machine, "machine", ref lstParams, true);
            string timeSearchConditionCommand = SearchHelper.BuildTimeSearchConiditionSql(QueryTables.Command.Time, timeSqlCommand, false);
            // Only the wash time condition passes true, matching the fact that
            // WashEvent.SystemTime is a big integer rather than a datetime.
            string timeSearchConditionWash = SearchHelper.BuildTimeSearchConiditionSql(QueryTables.WashEvent.SystemTime, timeSqlWashEvent, true);
            string userSearchConditionEvent = SearchHelper.BuildSearchConditionSql(QueryTables.AuditTrailEvent.Username, user, "eventusername", ref lstParams, true);
            string machineSearchConditionEvent = SearchHelper.BuildSearchConditionSql(QueryTables.AuditTrailEvent.Machine, machine, "eventmachine", ref lstParams, true);
            string timeSearchConditionEvent = SearchHelper.BuildTimeSearchConiditionSql(QueryTables.AuditTrailEvent.EventTime, timeSqlAuditEvent, false);
            // The eventType filter applies to the audit-event branch only, through
            // BaseAuditEventGroup.EventGroup.
            string eventSearchCondition = SearchHelper.BuildMultiSearchConditionalSql(QueryTables.BaseAuditEventGroup.EventGroup, eventType, "eventgroup", ref lstParams, true);

            string washSelect = GetWashEventSelectList();
            string commandSelect = GetCommandSelectList();
            string auditSelect = GetAuditEventSelectList();

            // Each branch is capped at 65536 rows, and so is the outer select. UNION drops rows
            // that are identical across all eight columns. Column names come from the first
            // (command) branch, and ORDER BY ActivityTime refers to the alias all three branches
            // define. The command branch keeps only commands beginning "dzdo " or "sudo ". The
            // wash branch keeps events 1, 3, 4 and 12 on non-Default desktops. It left-joins audit
            // events whose parameter text equals the desktop GUID, and keeps rows where that match
            // is parameter position 4 or no event matched. RoleUsed is then read from position 0
            // of the matched event.
            string strSql =
            SqlHelper.Build(
                        "SELECT TOP(65536) * FROM (SELECT TOP (65536)",
                        commandSelect,
                        "FROM", typeof(QueryTables.Command),
                        "INNER JOIN", typeof(QueryTables.Session), "WITH (NOLOCK)", "ON",
                        QueryTables.Session.SessionId, "=", QueryTables.Command.SessionId,
                        "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                        "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                        "WHERE", auditTrailUnixWhereClause,
                        "AND (",QueryTables.Command.Command, "LIKE",  "N'dzdo %'", "OR" ,QueryTables.Command.Command, "LIKE", "N'sudo %')",
                        userSearchCondition,
                        machineSearchCondition,
                        timeSearchConditionCommand,
                        "UNION",
                        "SELECT TOP (65536)",
                        washSelect,
                        ",(SELECT", QueryTables.AuditTrailEventParameterValues.TextValue, "FROM", typeof(QueryTables.AuditTrailEventParameterValues), "WHERE", QueryTables.AuditTrailEventParameterValues.EventInstanceId, "=", QueryTables.AuditTrailEvent.UniqueId, "AND", QueryTables.AuditTrailEventParameterValues.ParameterPosition,"=",0,")", "AS", "RoleUsed",
                        "FROM", typeof(QueryTables.WashEvent),
                        "INNER JOIN", typeof(QueryTables.Session), "WITH (NOLOCK)", "ON",
                        QueryTables.Session.SessionId, "=", QueryTables.WashEvent.SessionId,
                        "INNER JOIN", typeof(QueryTables.DesktopInfo), "ON",
                        QueryTables.WashEvent.DesktopGuid, "=", QueryTables.DesktopInfo.DesktopGuid,
                        "LEFT JOIN", typeof(QueryTables.AuditTrailEventParameterValues), "ON",
                        "CONVERT(NVARCHAR(50)," , QueryTables.WashEvent.DesktopGuid , ")", "=" , QueryTables.AuditTrailEventParameterValues.TextValue,
                        "LEFT JOIN", typeof(QueryTables.AuditTrailEvent), "ON",
                        QueryTables.AuditTrailEventParameterValues.EventInstanceId, "=", QueryTables.AuditTrailEvent.UniqueId,
                        "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                        "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                        "WHERE", auditTrailWashWhereClause,
                        "AND", QueryTables.WashEvent.Event, "IN (1, 3, 4, 12)",
                        "AND", QueryTables.DesktopInfo.DesktopName, "<>", defaultDesktop,
                        userSearchCondition,
                        machineSearchCondition,
                        timeSearchConditionWash,
                        "AND", "(", QueryTables.AuditTrailEventParameterValues.ParameterPosition,"=",4, "OR", QueryTables.AuditTrailEvent.UniqueId, "IS NULL", ")",
                        "UNION",
                        "SELECT TOP (65536)",
                        auditSelect,
                        "FROM", typeof(QueryTables.AuditTrailEvent),
                        "INNER JOIN", typeof(QueryTables.BaseAuditTrailEvent), "ON",
                        QueryTables.BaseAuditTrailEvent.Id, "=", QueryTables.AuditTrailEvent.Id,
                        "INNER JOIN", typeof(QueryTables.AuditTrailCategory), "ON",
                        QueryTables.AuditTrailCategory.UniqueID, "=", QueryTables.BaseAuditTrailEvent.CategoryID,
                        "INNER JOIN", typeof(QueryTables.AuditEventStrings), "ON",
                        QueryTables.AuditEventStrings.Id, "=", QueryTables.BaseAuditTrailEvent.Id,
                        "INNER JOIN", typeof(QueryTables.BaseAuditEventGroup), "ON (",
                        QueryTables.BaseAuditEventGroup.Category, "=", QueryTables.AuditTrailCategory.Category, "AND",
                        QueryTables.BaseAuditEventGroup.EventID, "=", QueryTables.BaseAuditTrailEvent.EventID, ")",
                        "WHERE", auditTrailWhereClauseAt,
                        userSearchConditionEvent,
                        machineSearchConditionEvent,
                        timeSearchConditionEvent,
                        eventSearchCondition,
                        "ORDER BY",
                        "ActivityTime", "ASC) AS A");


                  // The flag records whether an exception is being rethrown after results started,
                  // so the finally block does not close the result set.
                  SqlConnection connection = null;
                  bool hadError = false;
                  // The record's metadata is built once and reused for every row sent.
                  SqlDataRecord record = CreateDataRecord();

                  try
                  {
                      // Audit data lives in the database identified by auditDatabaseId, reached
                      // through a connection string taken from the rights object.
                      connection = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));

                      connection.Open();

                      SqlTrace.Trace(connection, "strSql = {0}", strSql);

                      // From here on, SqlContext.Pipe.IsSendingResults is true, which decides how
                      // a SqlException is reported below.
                      SqlContext.Pipe.SendResultsStart(record);

                      using (SqlCommand command = SqlHelper.CreateCommand(connection, strSql))
                      {
                          // Attaches every parameter gathered while building the search
                          // conditions. The SQL text references them by the names the helpers
                          // generated.
                          command.Parameters.AddRange(lstParams.ToArray());

                          SqlDataReader reader = command.ExecuteReader();

                          try
                          {
                              while (reader.Read())
                              {
                                  // Each row overwrites the same record before it is sent.
                                  PublishDataRecord(reader, record);

                                  SqlContext.Pipe.SendResultsRow(record);
                              }
                          }
                          catch (Exception)
                          {
                              // Cancels the running command before the reader is closed and the
                              // exception propagates.
                              command.Cancel();
                              throw;
                          }
                          finally
                          {
                              reader.Close();
                          }
                      }
                  }
                  catch (SqlException exception)
                  {
                      // Once a result set is open, a RAISERROR cannot be sent through the pipe, so
                      // the exception is rethrown instead.
                      if (SqlContext.Pipe.IsSendingResults)
                      {
                          hadError = true;
                          throw;
                      }

                      // Before any results are sent, the SQL error number and message are turned
                      // into a RAISERROR carrying the EmbeddedError state.
                      RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", exception.Number, exception.Message));
                  }
                  catch (Exception)
                  {
                      hadError = true;
                      throw;
                  }
                  finally
                  {
                      // close the connection.
                      if (connection != null)
                      {
                          connection.Close();
                      }

                      // Ends the result set only on success. After a rethrown error, the exception
                      // itself ends the call.
                      if (SqlContext.Pipe.IsSendingResults && !hadError)
                      {
                          SqlContext.Pipe.SendResultsEnd();
                      }
                  }
        }  

        /// <summary>
        /// Sends a severity-16 RAISERROR whose state is the enum value cast to byte. The message is
        /// wrapped as a T-SQL literal with single quotes doubled, so "can't" becomes 'can''t'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int errorState = (byte)error;
            string errorStateString = errorState.ToString();

            string strMsgText = string.Format("'{0}'", msg.Replace("'", "''"));

            string raiserrorString =
                SqlHelper.Build("RAISERROR (", strMsgText, ",16,", errorStateString, ")");

            using (SqlCommand command = SqlHelper.CreateCommand(raiserrorString))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

       

        /// <summary>
        /// Builds the output record's column metadata from the ColumnAttribute on each enum field
        /// returned by GetColumns. Enum values with no attribute add no column. A Decimal column is
        /// added only when MaxLength is set, with MaxLength used as precision and scale 0. Other
        /// types use MaxLength as length when present. The column name is the enum rendered by
        /// SqlHelper.Build, trimmed.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            List<SqlMetaData> columns = new List<SqlMetaData>();

            Enum[] allColumns = GetColumns();

            foreach (Enum column in allColumns)
            {
                System.Reflection.FieldInfo field = column.GetType().GetField(column.ToString());
                ColumnAttribute attr = System.Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;

                if (attr != null)
                {
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (attr.MaxLength.HasValue)
                        {
                            columns.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, (byte)attr.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        columns.Add(attr.MaxLength.HasValue ?
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type, attr.MaxLength.Value) :
                            new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type));
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(columns.ToArray());

            return record;
        }

        /// <summary>
        /// Copies values by ordinal. Only the first FieldCount reader columns are read, so reader
        /// column i must match record column i in position and compatible type.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int columnCount = record.FieldCount;
            object[] columns = new object[columnCount];

            for (int i = 0; i < columnCount; i++)
            {
                columns[i] = reader[i];
            }

            record.SetValues(columns);
        }

       
        /// <summary>
        /// Defines the output columns in result order, with eight entries matching the eight
        /// columns of each UNION branch. Both CreateDataRecord and GetOrdinalToColumnMap depend on
        /// this order.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = 
            {
                QueryTables.Session.UserName,
                QueryTables.Session.MachineName,
                QueryTables.Command.Time,
                QueryTables.AuditTrailEvent.Parameters,
                QueryTables.WashEvent.Text,
                QueryTables.WashEvent.Event,
                QueryTables.DesktopInfo.DesktopName,                
                QueryTables.DesktopInfo.RoleUsed
            };

            return columns;
        }

        /// <summary>
        /// Maps each result ordinal to its column enum, for example 0 to Session.UserName and 7 to
        /// DesktopInfo.RoleUsed. Execute uses this map to interpret reader columns by position.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> ordinalColumnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();

            int columnCount = columns.Length;

            for (int i = 0; i < columnCount; ++i)
            {
                ordinalColumnMap[i] = columns[i];
            }

            return ordinalColumnMap;
        }

        /// <summary>
        /// This is an iterator method, so none of its body runs until enumeration starts. The
        /// lookups, the connection and the procedure call happen on the first MoveNext. The
        /// connection and reader are disposed when enumeration finishes or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int retvalue = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            var ordinalColumnMap = GetOrdinalToColumnMap();
            {
                // Obtain Audit Store Database information
                // The SP will use Audit Store information

                AuditStoreDatabaseGetByIdV1.Output result =
                    StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                        connectionString, 
                        new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

                // An empty lookup for the audit store database id stops the call with an exception
                // naming that id.
                if (!(result.Count > 0))
                {
                    string msgString = "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: " + auditDatabaseId;
                    throw new Exception(msgString);
                }
                
                // Obtain Audit Store information
                AuditStoreGetByIdV3.Output auditStoreResult =
                    StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(
                        connectionString, 
                        new AuditStoreGetByIdV3.Input(result.AuditStoreId));

                // The audit store found through the database record must also exist, or an
                // exception names the store id.
                if (!(auditStoreResult.Count > 0))
                {
                    string msgString = "Failed to get Audit Store information from Audit Server. The Audit Store id is: " + result.AuditStoreId;
                    throw new Exception(msgString);
                }
                // Only the store id from the database lookup is kept, and it is passed to the
                // procedure as @AuditStoreId.
                retvalue = result.AuditStoreId;
            }
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                
                // The parameters are bound by name, so their order here does not need to match the
                // procedure signature.
                using (var command = SqlHelper.CreateCommand(connection, "PrivilegedActivityReportEventGetV2", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                    command.Parameters.AddWithValue("@eventType", input.EventType);
                    command.Parameters.AddWithValue("@AuditStoreId", retvalue);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read()) yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalColumnMap, reader);
                    }
                }
            }
        }

        /// <summary>
        /// Carries the filter strings and the audit database id that Execute forwards to the
        /// procedure. The constructor assigns all seven fields.
        /// </summary>
        public struct Input
        {
            public Input(string user,
                         string machine,
                         string timeSqlWashEvent,
                         string timeSqlCommand,
                         string timeSqlAuditEvent,
                         string eventType,
                         int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                TimeSqlAuditEvent = timeSqlAuditEvent;
                EventType = eventType;
                AuditDatabaseId = auditDatabaseId;
            }

            public string User;

            public string Machine;

            public string TimeSqlWashEvent;

            public string TimeSqlCommand;

            public string TimeSqlAuditEvent;

            public string EventType;

            public int AuditDatabaseId; 
        }

    }

#endregion

}
