/*
 * Builds and runs a report of the distinct user names, or machine names, that show privileged
 * activity, drawn from three kinds of records joined with UNION. On the server, StoredProcedure
 * checks the client version and builds the SQL text from table enums. It runs that text on its own
 * connection to the audit store database and streams each row back through SqlContext.Pipe, in a
 * record shaped by GetColumns. On the client, Execute first checks the audit store database and
 * its store through two other stored procedures, then calls this procedure by name and maps rows
 * with the same column list, so both sides agree on the result layout.
 */
using System;
using System.Collections.Generic;
using System.Data; //for CommandType
using System.Data.SqlClient;
using System.Reflection; //for FieldInfo
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Provides objects used to read data from Database.
    /// </summary>
    [Obsolete("19.73.0.0")]
    [ContainsStoredProcedure]
    public class GroupByPrivilegedActivityReportQuery
    {
        #region Constant
        /// <summary>
        /// Inserted into the third SELECT's WHERE clause as a quoted literal through string.Format,
        /// alongside DZWIN_CATEGORY.
        /// </summary>
        const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        const string DZWIN_CATEGORY = "DirectAuthorize - Windows";
        /// <summary>
        /// Already carries its single quotes, so it goes into the SQL text as a complete literal
        /// for the DesktopName comparison.
        /// </summary>
        const string defaultDesktop = "'Default'";
        #endregion
        #region GetColums

        /// <summary>
        /// The comparison with "User" is exact and case-sensitive; any other value, including null,
        /// selects MachineName. CreateDataRecord and GetOrdinalToColumnMap both call this, which
        /// keeps the streamed schema and the client's ordinal map in step.
        /// </summary>
        static Enum[] GetColumns(string groupBy)
        {
            Enum[] columns;
            if (groupBy == "User")
            {
                columns = new Enum[] { Tables.Session.UserName };
            }
            else
            {
                columns = new Enum[] { Tables.Session.MachineName };
            }
            return (columns);
        }

        #endregion GetColumns
        /// <summary>
        /// Query the distinct users or machines with privileged activity.
        /// </summary>
        [SqlProcedure(Name = "GroupByPrivilegedActivityReportQuery")]
        [StoredProcedure(
            ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,
            string timeSqlAuditEvent,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId
            )
        {
            // Runs before any connection or query work, so a client version that fails the check
            // stops the procedure at once.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // Built on the context connection; it is used only to resolve the connection string
            // for auditDatabaseId.
            AccessRight auditStoreAccess = new AccessRight("context connection=true");

            // Three DISTINCT SELECTs are joined by UNION, which also removes names repeated across
            // branches. Each optional filter becomes an empty fragment when its argument is null
            // or empty. For example, groupBy "User", user null and machine "srv1" make every
            // branch select the user name column and add AND machine = N'srv1'. The third branch
            // filters on AuditTrailEvent columns rather than Session columns. Each time argument
            // has its own branch and is passed through GetFirstSQLString before being appended
            // after AND.
            string strSql = SqlHelper.Build(
                // DirectAuthorize Session Logs
                "(SELECT", "DISTINCT", (groupBy == "User") ?
                SqlHelper.Build(Tables.Session.UserName) : SqlHelper.Build(Tables.Session.MachineName),
                "FROM", typeof(Tables.Session),
                "INNER JOIN", typeof(Tables.WashEvent), "WITH (NOLOCK)", "ON", Tables.Session.SessionId, "=", Tables.WashEvent.SessionId,
                "INNER JOIN", typeof(Tables.DesktopInfo), "ON", Tables.WashEvent.DesktopGuid, "=", Tables.DesktopInfo.DesktopGuid,
                "WHERE", Tables.WashEvent.Event, "IN (1, 3, 4, 12)",
                "AND", Tables.DesktopInfo.DesktopName, "<>", defaultDesktop,
                string.IsNullOrEmpty(user) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", Tables.Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                string.IsNullOrEmpty(machine) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", Tables.Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                string.IsNullOrEmpty(timeSqlWashEvent) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlWashEvent)),
                ")",
                "UNION",
                // DirectControl Sessions Logs
                "(SELECT", "DISTINCT", (groupBy == "User") ?
                SqlHelper.Build(Tables.Session.UserName) : SqlHelper.Build(Tables.Session.MachineName),
                "FROM", typeof(Tables.Session),
                "INNER JOIN", typeof(Tables.Command), "WITH (NOLOCK)", "ON", Tables.Session.SessionId, "=", Tables.Command.SessionId,
                "WHERE (", Tables.Command.Command, "LIKE", "N'dzdo %'", "OR", Tables.Command.Command, "LIKE", "N'sudo %')",
                string.IsNullOrEmpty(user) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", Tables.Session.UserName, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                string.IsNullOrEmpty(machine) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", Tables.Session.MachineName, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                string.IsNullOrEmpty(timeSqlCommand) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlCommand)),
                ")",
                "UNION",
                // DirectAudit Event Logs
                "(SELECT", "DISTINCT", (groupBy == "User") ? SqlHelper.Build(Tables.AuditTrailEvent.Username) : SqlHelper.Build(Tables.AuditTrailEvent.Machine),
                "FROM", typeof(Tables.AuditTrailEvent),
                "INNER JOIN", typeof(Tables.BaseAuditTrailEvent), "ON", Tables.BaseAuditTrailEvent.Id, "=", Tables.AuditTrailEvent.Id,
                "INNER JOIN", typeof(Tables.AuditEventStrings), "ON", Tables.AuditEventStrings.Id, "=", Tables.BaseAuditTrailEvent.Id,
                "INNER JOIN", typeof(Tables.AuditTrailCategory), "ON", Tables.AuditTrailCategory.UniqueID, "=",
                           Tables.BaseAuditTrailEvent.CategoryID,
                "INNER JOIN", typeof(Tables.AuditTrailProduct), "ON", Tables.AuditTrailProduct.ProductID, "=",
                           Tables.AuditTrailCategory.ProductID,
                "WHERE", Tables.AuditTrailProduct.Name, "=", string.Format("'{0}'", ZALMEVIK_SUITE_PRODUCTNAME), "AND",
                         Tables.AuditTrailCategory.Category, "=", string.Format("'{0}'", DZWIN_CATEGORY), "AND",
                         Tables.BaseAuditTrailEvent.EventID, "IN (5,6,12,13)",
                string.IsNullOrEmpty(user) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", Tables.AuditTrailEvent.Username, "=", "N'" + StringPredicate.EscapeNormalString(user) + "'"),
                string.IsNullOrEmpty(machine) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", Tables.AuditTrailEvent.Machine, "=", "N'" + StringPredicate.EscapeNormalString(machine) + "'"),
                string.IsNullOrEmpty(timeSqlAuditEvent) ?
                    SqlHelper.Build(string.Empty) :
                    SqlHelper.Build("AND", StringPredicate.GetFirstSQLString(timeSqlAuditEvent)),
                ")");

            // conn starts as null so the finally block can tell whether a connection was ever
            // created.
            SqlConnection conn = null;
            // Set before a rethrow, so the finally block does not end a result set while an
            // exception is propagating.
            bool errored = false;
            // Created before the try block because the same record supplies the metadata for
            // SendResultsStart and is refilled for every row.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // We have to create our own connection because it has to be closed before we can send results.
                conn = new SqlConnection(auditStoreAccess.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                // Traces the final SQL text through the opened connection, before the result set
                // starts.
                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Starts the result set before the command runs; from here IsSendingResults is
                // true, and both the SqlException handler and the finally block depend on that.
                SqlContext.Pipe.SendResultsStart(record);
                using (SqlCommand command = SqlHelper.CreateCommand(conn, strSql))
                {
                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Overwrites the shared record with the current row, which
                            // SendResultsRow then sends; the record is reused, not rebuilt, for
                            // each row.
                            PublishDataRecord(reader, record, conn);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling first means closing the reader in finally does not read
                        // through the remaining rows before the exception propagates.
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
                // Once results have started, the exception is rethrown with errored set. Otherwise
                // it is swallowed and reported as a RAISERROR carrying "Number - Message", so the
                // caller still receives an error.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    errored = true;
                    throw;
                }
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", exception.Number, exception.Message));
            }
            catch (Exception)
            {
                // Every non-SQL exception is rethrown, whatever state the pipe is in.
                errored = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    // The private connection is closed before SendResultsEnd, matching the comment
                    // on the connection above.
                    conn.Close();
                }
                // The result set is ended only if it was started and no exception is on its way
                // out.
                if (SqlContext.Pipe.IsSendingResults && !errored)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Reports an error back to the caller by running RAISERROR through the pipe.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            // The ErrorState value, cast to byte, becomes RAISERROR's state argument; the severity
            // is fixed at 16.
            string state = ((byte)error).ToString();
            // Doubling single quotes keeps the message a single SQL literal; for example, can't
            // becomes 'can''t'.
            string errorMessage = string.Format("'{0}'", msg.Replace("'", "''"));
            string strSql = SqlHelper.Build("RAISERROR (", errorMessage, ",16,", state, ")");

            using (SqlCommand command = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Builds one SqlMetaData for each enum from GetColumns, reading ColumnAttribute from the
        /// enum field by reflection. The column name is the enum's SQL text from SqlHelper.Build,
        /// trimmed. A column whose field has no ColumnAttribute is skipped, which leaves the record
        /// with fewer fields.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> metaData = new List<SqlMetaData>();

            Enum[] fields = GetColumns(groupBy);
            foreach (Enum item in fields)
            {
                FieldInfo memberInfo = item.GetType().GetField(item.ToString());
                ColumnAttribute attribute =
                    Attribute.GetCustomAttribute(memberInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attribute != null)
                {
                    // For Decimal, MaxLength is used as the precision byte with scale 0, so a
                    // Decimal column needs MaxLength set.
                    if (attribute.Type == SqlDbType.Decimal)
                    {
                        metaData.Add(new SqlMetaData(SqlHelper.Build(item).Trim(),
                            attribute.Type,
                            (byte)attribute.MaxLength.Value,
                            0));
                    }
                    else
                    {
                        // Other types carry a maximum length only when the attribute gives one.
                        metaData.Add(
                        attribute.MaxLength.HasValue ?
                           new SqlMetaData(SqlHelper.Build(item).Trim(), attribute.Type, attribute.MaxLength.Value) :
                           new SqlMetaData(SqlHelper.Build(item).Trim(), attribute.Type));
                    }
                }
            }
            return new SqlDataRecord(metaData.ToArray());
        }

        /// <summary>
        /// Copies values by ordinal, from 0 to the record's FieldCount, so the SELECT list order
        /// must match the record built by CreateDataRecord.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);

            object[] objects = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                objects[iRecord] = reader[iRecord];
                // Traces each value's type; the reader returns DBNull.Value for SQL NULL, so
                // GetType has an object to work on.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, objects[iRecord], objects[iRecord].GetType());
            }
            record.SetValues(objects);
        }

        /// <summary>
        /// Maps each result ordinal to its column enum; for the single-column case this gives {0:
        /// UserName} or {0: MachineName}.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            Dictionary<int, Enum> columnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns(groupBy);
            for (int iColumn = 0, length = columns.Length; iColumn < length; iColumn++)
            {
                columnMap[iColumn] = columns[iColumn];
            }
            return columnMap;
        }
        #region Execute

        /// <summary>
        /// Query By PrivilegedActivityReport by IDs.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="input"></param>
        public static IEnumerable<QueryRun.Output> Execute(
            string connectionString, GroupByPrivilegedActivityReportQuery.Input input)
        {
            // Execute is an iterator, so none of its body runs until the caller starts
            // enumerating; lookup failures surface on the first MoveNext. auditStoreId stays -1
            // until both lookups succeed.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            Dictionary<int, Enum> ordinal2Column = GetOrdinalToColumnMap(input.GroupBy);

            AuditStoreDatabaseGetById.Input auditStoreDatabaseGetByIdInput = new AuditStoreDatabaseGetById.Input(auditDatabaseId);

            AuditStoreDatabaseGetById.Output auditStoreDatabaseGetByIdOutput =
                StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
                .ExecuteNonQuery(connectionString, auditStoreDatabaseGetByIdInput);

            // A zero count means the audit database id is unknown to the server, and execution
            // stops before the report runs.
            if (auditStoreDatabaseGetByIdOutput.Count <= 0)
            {
                throw new Exception(String.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId));
            }

            // The store id comes from the database lookup; this second lookup only confirms,
            // through its Count, that the store exists.
            AuditStoreGetByIdV3.Input auditStoreGetByIdInput = new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetByIdOutput.AuditStoreId);
            AuditStoreGetByIdV3.Output auditStoreGetByIdOutput =
                StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
                .ExecuteNonQuery(connectionString, auditStoreGetByIdInput);

            if (auditStoreGetByIdOutput.Count <= 0)
            {
                throw new Exception(String.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseGetByIdOutput.AuditStoreId));
            }

            auditStoreId = auditStoreDatabaseGetByIdOutput.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The connection and command stay open while the caller enumerates and are
                // disposed when enumeration finishes or the enumerator is disposed.
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "GroupByPrivilegedActivityReportQuery", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Parameters are bound by name to the server procedure's arguments; the store
                    // id resolved above goes in as @AuditStoreId.
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@timeSqlAuditEvent", input.TimeSqlAuditEvent);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // The factory can return null, and such rows are skipped rather than
                            // yielded.
                            QueryRun.Output output = QueryRun.Output.CreateFromQueryRunResult2(ordinal2Column, reader);
                            if (output != null)
                            {
                                yield return output;
                            }
                        }
                    }
                    finally
                    {
                        // Runs even when the caller stops enumerating early, because disposing the
                        // iterator executes this finally block.
                        reader.Close();
                    }
                }
            }
        }
        #endregion

        #region Input

        /// <summary>
        /// Input of the privileged activity report query.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The fields match the procedure's arguments except the client version and the audit
            /// store id; Execute resolves the store id from AuditDatabaseId.
            /// </summary>
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string TimeSqlAuditEvent;
            /// <summary>
            /// The same "User" rule as in GetColumns applies here; any other value groups by
            /// machine.
            /// </summary>
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand, string timeSqlAuditEvent, string groupBy, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                TimeSqlAuditEvent = timeSqlAuditEvent;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        #endregion
    }
}
