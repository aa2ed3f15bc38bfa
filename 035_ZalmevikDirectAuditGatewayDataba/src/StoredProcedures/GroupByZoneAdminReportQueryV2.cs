/*
 * Produces a report of the distinct user names or machine names found in audit trail events that
 * match user, machine, time and event-group filters. The SQL CLR stored procedure first checks the
 * caller's audit rights. It then builds a SELECT DISTINCT over the audit event tables, limited to
 * trails the caller may read, runs it on the audit store database and streams each row through the
 * context pipe. Execute is the client side: it resolves the audit store database and its store,
 * calls the procedure by name and yields one output per row. Both sides pick the single result
 * column from groupBy through GetColumns, so the record schema, the query's select list and the
 * ordinal map stay aligned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Exceptions;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{

    [ContainsStoredProcedure]
    public class GroupByZoneAdminReportQueryV2
    {
        /// <summary>
        /// Bundles the arguments Execute forwards to the stored procedure; AuditDatabaseId is also
        /// used to look up the owning audit store before the call.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            /// <summary>
            /// Raw time condition text; it goes to the time condition builder without being added
            /// to the parameter list.
            /// </summary>
            public string TimeSql;
            public string EventType;
            public string GroupBy;
            public int    AuditDatabaseId;

            public Input(string user, string machine, string timeSql, string eventType, string groupBy, int auditDatabaseId)
            {
                User            = user;
                Machine         = machine;
                TimeSql         = timeSql;
                EventType       = eventType;
                GroupBy         = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Maps the grouping choice to the one column that is reported. Only the exact,
        /// case-sensitive "User" selects Username; null or any other value falls to the default, so
        /// "user" in lower case yields the Machine column.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            switch (groupBy)
            {
                case "User":
                    return
                        new Enum[] { AuditTrailEvent.Username };
                default:
                    return
                        new Enum[] { AuditTrailEvent.Machine };
            }
        }

        /// <summary>
        /// Entry point executed inside SQL Server; results and errors go back to the caller through
        /// SqlContext.Pipe rather than as a return value.
        /// </summary>
        [SqlProcedure(Name="GroupByZoneAdminReportQueryV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string
            timeSql, string eventType, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // Check version
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Check access rights
            AccessRight accessRight =
                new AccessRight("context connection=true");
            // Callers holding neither the audit right nor the audit-role management right get a
            // severity 16 error with state 127 and no result set; the procedure returns before any
            // query is built.
            if (!accessRight.CanPerformAudit && !accessRight.CanManageAuditRole)
            {
                const int accesserror = 127;
                string raiseError = string.Format("RAISERROR('{0}',16,{1})", "Access denied.", accesserror );
                using (SqlCommand cmd = SqlHelper.CreateCommand(raiseError))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // Generate where clause
            string windowsClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            string unixClause    = accessRight.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // An event is visible if the caller may read it through either a Windows or a Unix
            // audit trail; the parentheses keep the OR from binding to the search conditions
            // appended after it.
            string auditTrailWhereClause = "(" + windowsClause + "OR" + unixClause + ")";

            // Search conditions
            List<SqlParameter> parameters = new List<SqlParameter>();
            // User, machine and event-group conditions add their values to the shared parameters
            // list, which is attached to the command before execution; the time condition is built
            // from timeSql alone and adds no parameters.
            string userClause = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Username, user, "username", ref parameters, true);
            string machineClause = SearchHelper.BuildSearchConditionSql(AuditTrailEvent.Machine, machine, "machine", ref parameters, true);
            string timeWhereClause = SearchHelper.BuildTimeSearchConiditionSql(AuditTrailEvent.EventTime, timeSql, false);
            string eventTypeWhereClause = SearchHelper.BuildMultiSearchConditionalSql(BaseAuditEventGroup.EventGroup, eventType, "eventgroup", ref parameters, true);

            // The select list repeats the GetColumns choice, so the single returned column matches
            // the record built by CreateDataRecord. The joins link each event to its base row by
            // Id, then to its category, then to the event group by category plus event ID, which
            // lets the eventgroup condition filter on it. DISTINCT reduces the output to one row
            // per user name or machine.
            string strSql =
                SqlHelper.Build(
                    @"(SELECT", @"DISTINCT", ((groupBy == "User") ?
                    SqlHelper.Build(AuditTrailEvent.Username) :
                    SqlHelper.Build(AuditTrailEvent.Machine)),
                    @"FROM", typeof(AuditTrailEvent),
                    @"INNER JOIN", typeof(BaseAuditTrailEvent), @"ON", BaseAuditTrailEvent.Id, @"=", AuditTrailEvent.Id,
                    @"INNER JOIN", typeof(AuditTrailCategory), @"ON", AuditTrailCategory.UniqueID, @"=", BaseAuditTrailEvent.CategoryID,
                    @"INNER JOIN", typeof(BaseAuditEventGroup), @"ON (", BaseAuditEventGroup.Category, @"=", AuditTrailCategory.Category,
                        @"AND", BaseAuditEventGroup.EventID, @"=", BaseAuditTrailEvent.EventID, @")",
                    @"WHERE", auditTrailWhereClause, userClause, machineClause, timeWhereClause, eventTypeWhereClause, ")");

            SqlConnection conn = null;
            // Set on every rethrow path so the finally block skips SendResultsEnd; the result set
            // is ended there only when no exception escapes.
            bool isSendingResultsStarted = false;

            // Created once and reused for every row; PublishDataRecord overwrites its values
            // before each send.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // The report query runs on a separate connection to the audit store database
                // chosen by auditDatabaseId, not on the context connection used for the rights
                // check.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                // Trace
                SqlTrace.Trace(conn, @"strSql = {0}", strSql);

                // The result set is started before the command runs, so when nothing matches the
                // caller still receives the column metadata with zero rows.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());

                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, conn);

                            // Fill the record to the pipe
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before rethrowing stops the server from producing the
                        // remaining rows, so closing the reader in finally does not have to drain
                        // them.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException e)
            {
                // A SqlException after SendResultsStart is rethrown as is, since the result set is
                // already open. Before that point, as when Open fails, it is turned into a
                // RAISERROR whose text is the error number, a dash and the message.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    isSendingResultsStarted = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception)
            {
                // Any other exception is rethrown unchanged; the flag stops the finally block from
                // ending the result set.
                isSendingResultsStarted = true;
                throw;
            }
            finally
            {
                // The connection is not in a using block, so it is closed here on every path once
                // it was created.
                if (conn != null)
                {
                    conn.Close();
                }
                if (SqlContext.Pipe.IsSendingResults && !isSendingResultsStarted)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends a severity 16 RAISERROR whose state is the numeric value of error. Single quotes
        /// are doubled so the message stays one T-SQL string literal: it's becomes 'it''s'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string stateString = ((int) error).ToString();
            string quotedMsg = string.Format(@"'{0}'", msg.Replace("'", "''"));

            string raiseErrorCmd =
                SqlHelper.Build(@"RAISERROR (", quotedMsg, @",16,", stateString, @")");

            using (SqlCommand cmd = SqlHelper.CreateCommand(raiseErrorCmd))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Builds the record schema from the ColumnAttribute on each enum field chosen by
        /// GetColumns. Each column is named by its SQL text with surrounding spaces trimmed, and
        /// fields without the attribute are skipped.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaDataList = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);

            foreach (Enum column in columns)
            {
                FieldInfo fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute))
                    as ColumnAttribute;

                if (columnAttr == null)
                {
                    continue;
                }

                // A Decimal column uses MaxLength as its precision with scale 0, and is left out
                // entirely when MaxLength is absent.
                if (columnAttr.Type == SqlDbType.Decimal)
                {
                    if (columnAttr.MaxLength != null)
                    {
                        metaDataList.Add(new SqlMetaData(
                            SqlHelper.Build(column).Trim(),
                            columnAttr.Type, (byte) columnAttr.MaxLength.Value, (byte) 0));
                    }
                }
                else
                {
                    // Other types take MaxLength as the size when it is set, otherwise only the
                    // name and type.
                    metaDataList.Add((columnAttr.MaxLength == null) ?
                        new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type) :
                        new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttr.Type, columnAttr.MaxLength.Value)
                            );
                }
            }

            return new SqlDataRecord(metaDataList.ToArray());
        }


        /// <summary>
        /// Copies the reader's leading columns, by position, into the reused record, taking only as
        /// many as the record has fields; this relies on the query selecting columns in the same
        /// order as CreateDataRecord. Each value and its runtime type are traced.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, @"numRecordField = {0}", numRecordField);

            object[] values = new object[numRecordField];

            for (int iRecord = 0; iRecord < numRecordField; ++iRecord)
            {
                values[iRecord] = (reader[iRecord]);
                SqlTrace.Trace(conn, @"iRecord={0} value={1} type={2}",
                               iRecord, values[iRecord], values[iRecord].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Pairs each result ordinal with its column enum; for groupBy "User" the map is {0:
        /// Username}, otherwise {0: Machine}.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns(groupBy);

            for (int ix = 0, numColumns = columns.Length; ix < numColumns; ++ix)
            {
                map[ix] = columns[ix];
            }

            return map;
        }

        /// <summary>
        /// Because this is an iterator, the lookups, connection and query start only when
        /// enumeration begins. The connection and reader are released when enumeration ends or the
        /// enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            // ordinal column to enum map.
            Dictionary<int, Enum> map = GetOrdinalToColumnMap(input.GroupBy);

            // query audit database data
            AuditStoreDatabaseGetByIdV1.Output resultStoreDatabase =
                AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // A missing audit store database stops the call with an exception naming the id,
            // before any connection for the report is opened.
            if (resultStoreDatabase.Count <= 0)
            {
                string errorString = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(errorString);
            }

            // query audit store data
            AuditStoreGetByIdV3.Output resultStore =
                AuditStoreGetByIdV3.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(resultStoreDatabase.AuditStoreId));

            // The store referenced by that database must also exist; its id, taken from the
            // database record, is what the procedure receives as @AuditStoreId.
            if (resultStore.Count <= 0)
            {
                string errorString = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", resultStoreDatabase.AuditStoreId);
                throw new Exception(errorString);
            }

            // audit store id
            auditId = resultStoreDatabase.AuditStoreId;

            using (SqlConnection sqlConn = new SqlConnection(connectionString))
            {
                sqlConn.Open();

                // The command text is the procedure name, so it must match the SqlProcedure name
                // above; the parameters are bound by name.
                using (SqlCommand sqlCmd = SqlHelper.CreateCommand(
                    sqlConn,
                    "GroupByZoneAdminReportQueryV2",
                    true))
                {
                    sqlCmd.CommandType = CommandType.StoredProcedure;

                    sqlCmd.Parameters.AddWithValue(@"@user", input.User);
                    sqlCmd.Parameters.AddWithValue(@"@machine", input.Machine);
                    sqlCmd.Parameters.AddWithValue(@"@timeSql", input.TimeSql);
                    sqlCmd.Parameters.AddWithValue(@"@eventType", input.EventType);
                    sqlCmd.Parameters.AddWithValue(@"@groupby", input.GroupBy);
                    sqlCmd.Parameters.AddWithValue(@"@AuditStoreId", auditId);
                    sqlCmd.Parameters.AddWithValue(@"@auditDatabaseId",input.AuditDatabaseId);

                    using (SqlDataReader reader = sqlCmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted with the ordinal map built from the same
                            // GroupBy value the procedure received, so ordinal 0 maps to the
                            // reported column.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(map, reader);
                        }
                    }
                }
            }
        }
    }
}
