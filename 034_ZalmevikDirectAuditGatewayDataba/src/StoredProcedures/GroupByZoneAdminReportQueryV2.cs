using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;
using System.Transactions;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Reflection;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using SqlDataReader = System.Data.SqlClient.SqlDataReader;
using SqlConnection = System.Data.SqlClient.SqlConnection;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using static Zalmevik.DirectAudit.Common.SqlClr.SqlHelper;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    #region GroupByZoneAdminReportQueryV2

    /// <summary>
    /// Executes a MSSQL 2005 stored proc.
    /// Creates a record(s) and sends it back to the client.
    /// </summary>
    [ContainsStoredProcedure]
    public class GroupByZoneAdminReportQueryV2
    {
        /// <summary>
        ///     The input parameters of stored procedure
        /// </summary>
        public struct Input
        {
            /// <summary>
            ///     user
            /// </summary>
            public string User;

            /// <summary>
            ///     machine
            /// </summary>
            public string Machine;

            /// <summary>
            ///     one or more time filter sql string separated by space 
            /// </summary>
            public string TimeSql;

            /// <summary>
            ///     one or more event type filter sql string separated by space 
            /// </summary>
            public string EventType;

            /// <summary>
            ///     Group by column: User or Machine
            /// </summary>
            public string GroupBy;

            /// <summary>
            ///     The id of the target database
            /// </summary>
            public int AuditDatabaseId;


            /// <summary>
            ///     Instance creation
            /// </summary>
            /// <param name="user">User</param>
            /// <param name="machine">Machine</param>
            /// <param name="timeSql">The query date filter</param>
            /// <param name="eventType">The query event type filter</param>
            /// <param name="groupBy">The column to group the result by</param>
            /// <param name="auditDatabaseId">The id of the selected database</param>
            public Input(string user, string machine, string timeSql, string eventType, string groupBy, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSql = timeSql;
                EventType = eventType;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[]{
                    AuditTrailEvent.Username
                };
            }
            return new Enum[]{
                    AuditTrailEvent.Machine
                };
        }

        /// <summary>
        /// Given a time query string to filter the query and the user and machine
        /// and other stored from the query the list of AuditRecs found
        /// </summary>
        /// <param name="clientVersion">DA client version</param>
        /// <param name="user">the user</param>
        /// <param name="machine">the machine</param>
        /// <param name="timeSql">list of AND timeSql records and sql to filter</param>
        /// <param name="eventType">the event type</param>
        /// <param name="groupBy">the group to column to results by</param>
        /// <param name="auditStoreId">The id of the selected audit store</param>
        /// <param name="auditDatabaseId">The id of the selected database</param>
        [SqlProcedure(Name = "GroupByZoneAdminReportQueryV2")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid,
                         ExecuteBy = "user")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void StoredProcedure(string clientVersion,
                                            string user, string machine,
                                            string timeSql,
                                            string eventType,
                                            string groupBy,
                                            int auditStoreId, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            AccessRight access = new AccessRight("context connection=true");

            // The read permission is checked before any SQL is built or any connection is opened
            // to the audit store database.
            if (!access.HasAuditEventPermission(auditDatabaseId, AuditTrailRight.Read))
            {
                // Stop if the session does not have privilege to read audit trails in audit store.
                byte error = 127;
                // The message holds no single quote, so it is formatted into the literal without
                // escaping. Severity 16 with state 127 reaches the caller as an error.
                string sql = String.Format(
                                           "RAISERROR('{0}',16,{1})",
                                           "Access denied.",
                                           error);
                using (var cmd = SqlHelper.CreateCommand(sql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                // Returning before the try means no result set is started, so SendResultsEnd is
                // never needed on this path.
                return;
            }

            // Call helper method.
            var w = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), true);
            var u = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), true);
            // Wrapping both audit-trail clauses in parentheses keeps the AND filters that follow
            // applying to the whole OR, not just its right-hand side.
            var aw = "(" + w + "OR" + u + ")";

            // The event group clause is always built, but it is appended only when eventType is
            // non-empty.
            string clauseEventGroup = AuditEventGetEvent.BuildAuditTrailEventGroupSql(eventType);
            string strSql = Build("(SELECT",
                                    "DISTINCT",
                                    (groupBy == "User") ?
                                    Build(AuditTrailEvent.Username) :
                                    Build(AuditTrailEvent.Machine),
                                    "FROM",
                                    typeof(AuditTrailEvent), "INNER JOIN", typeof(BaseAuditTrailEvent), "ON",
                                    BaseAuditTrailEvent.Id, "=", AuditTrailEvent.Id,
                                    "INNER JOIN", typeof(AuditTrailCategory), "ON",
                                    AuditTrailCategory.UniqueID, "=", BaseAuditTrailEvent.CategoryID,
                                    "INNER JOIN", typeof(BaseAuditEventGroup), "ON (",
                                    BaseAuditEventGroup.Category, "=", AuditTrailCategory.Category, "AND",
                                    BaseAuditEventGroup.EventID, "=", BaseAuditTrailEvent.EventID,
                                    ")",
                                    "WHERE", aw,
                                    String.IsNullOrEmpty(user) ? Build(String.Empty) : Build("AND", AuditTrailEvent.Username, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                                    String.IsNullOrEmpty(machine) ? Build(String.Empty) : Build("AND", AuditTrailEvent.Machine, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                                    String.IsNullOrEmpty(timeSql) ? Build(String.Empty) : Build("AND", StringPredicate.GetFirstSQLString(timeSql)),
                                    string.IsNullOrEmpty(eventType) ? string.Empty: clauseEventGroup,
                                    ")");
            SqlConnection conn = null;
            // This flag records that an exception is leaving the method, so the finally block
            // skips SendResultsEnd on an abandoned result set.
            bool bException = false;
            // The record's metadata and the SELECT column both depend on the same exact "User"
            // test. If either changes alone, the single field no longer matches the column that
            // was read.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // If the connection string lookup or the constructor throws, conn stays null,
                // which the finally block checks.
                conn = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));

                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // The result set starts before the query runs, so zero matches still returns an
                // empty result set with metadata. It also sets IsSendingResults for the error
                // path.
                SqlContext.Pipe.SendResultsStart(record);

                using (var cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    var reader = cmd.ExecuteReader();
                    try
                    {
                        // One record instance is refilled and resent for each row.
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, conn);

                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        cmd.Cancel(); // kill the command so that the SqlConnection doesn't hang when closing
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                //
                // SqlContext.Pipe.ExecuteAndSend also calls SqlPipe.SendResultsStart, 
                // so if ExecuteAndSend raises another exception, it is impossible to call SqlPipe.SendResultsStart. 
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // After the result set has started, RaiseError cannot be used. The exception
                    // is rethrown, and the flag prevents the result set from being ended.
                    bException = true;
                    throw;
                }

                //
                // Format the error message is "ERROR#"+"Message"
                // 
                RaiseError(ErrorState.EmbeddedError, String.Format("{0} - {1}", e.Number, e.Message));
            }
            catch (Exception)
            {
                // Non-SQL exceptions are always rethrown unchanged.
                bException = true;
                throw;
            }
            finally
            {
                if (conn != null)
                    conn.Close();

                // SendResultsEnd runs only after a normal finish.
                if ((SqlContext.Pipe.IsSendingResults) &&
                    (!bException))
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends RAISERROR at severity 16, inside the required 11 to 19 range, with the error
        /// state's byte value as the state.
        /// </summary>
        static void RaiseError(ErrorState error, string msg)
        {
            // The severity must be 11-19 inclusive to set ERROR_MESSAGE 
            string strError, strMessage, strSql;
            strError = ((byte)error).ToString();
            // Doubling single quotes keeps the message one SQL literal; for example, can't becomes
            // 'can''t'.
            strMessage = string.Format("'{0}'", msg.Replace("'", "''"));

            strSql = Build("RAISERROR (", strMessage, ",16,", strError, ")");
            using (var cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// Create a DataRecord with the right metadata to return the data
        /// </summary>
        /// <returns>The DataRecord</returns>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaList = new List<SqlMetaData>();
            
            var columns = GetColumns(groupBy);
            foreach (var column in columns)
            {
                var field = column.GetType().GetField(column.ToString());
                ColumnAttribute attr = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                // A column field with no ColumnAttribute gets no metadata, which leaves the record
                // with fewer fields than columns.
                if (attr != null)
                {
                    // Decimal columns take MaxLength as the precision, with scale 0. A Decimal
                    // column without MaxLength throws here.
                    if (attr.Type == System.Data.SqlDbType.Decimal)
                    {
                        metaList.Add(new SqlMetaData(Build(column).Trim(), attr.Type,
                                                        (byte)(attr.MaxLength.Value), // precision
                                                        0)); // scale
                    }
                    else
                    {
                        metaList.Add(attr.MaxLength.HasValue ?
                                        new SqlMetaData(Build(column).Trim(), attr.Type, attr.MaxLength.Value) :
                                       new SqlMetaData(Build(column).Trim(), attr.Type));
                    }
                }
            }
            return new SqlDataRecord(metaList.ToArray());
        }

        /// <summary>
        /// Publish the query result through SQL and C# connection
        /// </summary>
        /// <param name="reader">The data reader holding the query result</param>
        /// <param name="record">The record to fill and send</param>
        /// <param name="conn">The connection used for tracing</param>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            // The read count comes from the metadata, so reader columns beyond it are ignored.
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);
            object[] oValue = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                oValue[iRecord] = reader[iRecord];
                // SQL NULL arrives as DBNull.Value, so GetType here does not throw.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}",
                    iRecord, oValue[iRecord], oValue[iRecord].GetType());
            }

            // SetValues throws if a value does not match the type in the record metadata.
            record.SetValues(oValue);
        }

        /// <summary>
        /// Method that maps the output column from database query into column enum
        /// This is used by Execute to map query result output into output column enum
        /// </summary>
        /// <param name="groupBy">The column by group the result</param>
        /// <returns>Tuple in which ordinal is item1 and the column enum is item2</returns>
        /// <remarks>
        /// The list of columns in the select command of the query must match the metadata list creation seq. otherwise the result
        /// will be incorrect or throw exception.
        /// </remarks>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            var columns = GetColumns(groupBy);
            for (int iColumn = 0, numColumns = columns.Length; iColumn < numColumns; iColumn++)
            {
                // The map holds one entry: ordinal 0 maps to Username when groupBy is exactly
                // "User", otherwise to Machine.
                map[iColumn] = columns[iColumn];
            }

            return map;
        }

        /// <summary>
        /// Method that runs the query based
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="input">Query criteria</param>
        /// <returns>Database stored procedure execution result</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Get the needed Audit Store Id by the given database Id
            int intAuditStoreId = -1;
            // Execute is an iterator, so these lookups and the query run only when enumeration
            // begins. Their exceptions are thrown from MoveNext, not from the call.
            int intAuditDatabaseId = input.AuditDatabaseId;

            // Build output column map
            Dictionary<int, Enum> dictionaryOrdinal2Column = GetOrdinalToColumnMap(input.GroupBy);

            // Verify parameter
            AuditStoreDatabaseGetById.Output databaseGetByIdOutput = AuditStoreDatabaseGetById.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(intAuditDatabaseId));
            // A count of zero means no audit store database exists for the given id.
            if (databaseGetByIdOutput.Count <= 0)
            {
                string strMessage = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", intAuditDatabaseId);
                throw new Exception(strMessage);
            }

            AuditStoreGetByIdV3.Output storeGetByIdOutput = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(databaseGetByIdOutput.AuditStoreId));
            // The owning store must resolve too, otherwise the call stops before any connection is
            // opened.
            if (storeGetByIdOutput.Count <= 0)
            {
                string strMessage = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", databaseGetByIdOutput.AuditStoreId);
                throw new Exception(strMessage);
            }
            // This is reached only when both lookups succeeded, so the -1 default is never sent.
            intAuditStoreId = databaseGetByIdOutput.AuditStoreId;
            
            // The connection stays open across yields and is disposed when enumeration ends or the
            // enumerator is disposed early.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = SqlHelper.CreateCommand(connection, "GroupByZoneAdminReportQueryV2", true))
                {
                    // The name matches the SqlProcedure name declared on StoredProcedure above, so
                    // this call runs that server-side method.
                    command.CommandType = System.Data.CommandType.StoredProcedure;
                    // Add all parameter
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@eventType", input.EventType);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", intAuditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // A row for which no output can be built comes back as null and is not
                            // yielded.
                            QueryRun.Output queryRunOutput = QueryRun.Output.CreateFromQueryRunResult2(dictionaryOrdinal2Column, reader);
                            if (queryRunOutput != null)
                            {
                                yield return queryRunOutput;
                            }
                        }
                    }
                    finally
                    {
                        // The reader is closed even if the consumer abandons enumeration early.
                        reader.Close();
                    }
                }
            }
            yield break;
        }
    }
    #endregion

}
