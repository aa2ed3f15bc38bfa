/*
 * Returns the distinct user names or machine names that have audited activity, through a SQL CLR
 * stored procedure and a client-side Execute method that calls it by name. StoredProcedure checks
 * the client version and audit permission, then builds a UNION of two DISTINCT selects: one over
 * WashEvent rows limited by the caller's Windows audit-trail rights, one over Command rows limited
 * by Unix audit-trail rights. It runs that query on the audit store database's own connection and
 * streams each row back through SqlContext.Pipe, reusing one SqlDataRecord whose one-column shape
 * comes from GetColumns. Execute first resolves the audit store id through two lookups, then calls
 * the procedure and maps each row with the same column list.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.Common.Program;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Transactions;
using System.Reflection;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByUserActivityReportQuery
    {
        public struct Input
        {
            public Input(
                string user,
                string machine,
                string timeSqlWashEvent,
                string timeSqlCommand,
                string groupBy,
                Int32 auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.TimeSqlWashEvent = timeSqlWashEvent;
                this.TimeSqlCommand = timeSqlCommand;
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
             }

            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public string GroupBy;
            public int AuditDatabaseId;
        }

       /// <summary>
       /// Only the exact, case-sensitive value "User" selects UserName; any other value, including
       /// null or "user", selects MachineName. The SELECT list, the result metadata and the ordinal
       /// map all use this same test, so they stay aligned on one column.
       /// </summary>
       static private Enum[] GetColumns(string groupBy)
        {
                return groupBy == "User" ?
                    new Enum[] { Session.UserName } :
                    new Enum[] { Session.MachineName };
        }

        [StoredProcedure(
                ExecuteAs = WellKnownSidType.LocalSystemSid,
                ExecuteBy = "user"
             )]
        [SqlProcedure(
              Name="GroupByUserActivityReportQuery"
        )]
        public static void StoredProcedure(
            string clientVersion,
            string user, 
            string machine, 
            string timeSqlWashEvent, 
            string timeSqlCommand,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId)
        {
            // The version check runs before any permission check, connection or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // Permissions are read over the context connection, that is, the caller's own session.
            AccessRight right = new AccessRight("context connection=true");
            // A caller without audit permission gets a severity-16 RAISERROR with state 127, and
            // the procedure returns before any result set is started.
            if (!right.CanPerformAudit)
            {
                Byte errorNumber = 127;
                string cmd = string.Format(
                    "RAISERROR('{0}',16,{1})",
                    "Access Denied",
                    errorNumber);
                using (SqlCommand command = SqlHelper.CreateCommand(cmd))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            // Each branch of the UNION gets its own filter: the WashEvent branch uses the
            // Windows-audit clause and the Command branch uses the Unix-audit clause.
            string windowsAuditWhere = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(WindowsAudit), false);
            string unixAuditWhere = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(UnixAudit), false);

            // Build search condition.
            List<SqlParameter> lstParam = new List<SqlParameter>();

            // The helpers may add SqlParameters to lstParam by ref. Each fragment is appended
            // right after "Session.IsDuplicated = 0", so it must be empty or carry its own
            // connector. Both branches reuse these fragments, so the same parameters are
            // referenced twice but added once.
            string usernameSearch = SearchHelper.BuildSearchConditionSql(
                Session.UserName, user, "username", ref lstParam, true);

            string machinenameSearch = SearchHelper.BuildSearchConditionSql(
                Session.MachineName, machine, "machine", ref lstParam, true);

            // The time filters differ by branch: Command.Time for the Command select and
            // WashEvent.SystemTime for the WashEvent select.
            string timeSearchCommand = SearchHelper.BuildTimeSearchConiditionSql(
               Command.Time, timeSqlCommand, false);

            string timeSearchWashEvent = SearchHelper.BuildTimeSearchConiditionSql(
               WashEvent.SystemTime, timeSqlWashEvent, true);

            // UNION removes duplicates across the two branches, so a name found in both appears
            // once. DISTINCT collapses any repeated rows that the LEFT OUTER JOINs produce within
            // a branch.
            string strSql = SqlHelper.Build(
                  "(SELECT",
                  "DISTINCT",
                  groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName),
                  "FROM", typeof(WashEvent),
                  "INNER JOIN", typeof(Session), "WITH (NOLOCK)", // add WITH (NOLOCK) to improve the performance 
                  "ON", Session.SessionId, "=", WashEvent.SessionId,
            "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                  "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                  "WHERE", windowsAuditWhere, "AND",
                  WashEvent.Event, "IN (1, 3, 4, 12)",
                  " AND Session.IsDuplicated = 0 ",
                  usernameSearch,
                  machinenameSearch,
                  timeSearchWashEvent,
                  ")",
                  "UNION",
                  "(SELECT",
                  "DISTINCT",
                  groupBy == "User" ? SqlHelper.Build(Session.UserName) : SqlHelper.Build(Session.MachineName),
                  "FROM", typeof(Command),
                  "INNER JOIN", typeof(Session), "WITH (NOLOCK)", // add WITH (NOLOCK) to improve the performance 
                  "ON", Session.SessionId, "=", Command.SessionId,
                  "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                  "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                  "WHERE", unixAuditWhere,
                  " AND Session.IsDuplicated = 0 ",
                  usernameSearch,
                  machinenameSearch,
                  timeSearchCommand,
                  ")");

            // Set when an exception is rethrown, so the finally block does not call SendResultsEnd
            // on a result set that is being abandoned.
            SqlConnection conn = null;
            bool sending = false;

            // A single record instance holds the metadata sent by SendResultsStart and is refilled
            // for every row.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // The query runs on a separate connection to the audit store database chosen by
                // auditDatabaseId, not on the context connection.
                conn = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                // Send metadata for return result.
                // The record created by NULLs will be replaced by record read from SQL.
                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Once this call is made, a RAISERROR can no longer replace the result, which is
                // why the catch blocks check IsSendingResults.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(conn, strSql))
                {
                    // Adds the parameters collected by the search helpers, which the username and
                    // machine fragments refer to.
                    command.Parameters.AddRange(lstParam.ToArray());

                    SqlDataReader reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Each row's values overwrite the shared record and are sent before
                            // the next Read.
                            PublishDataRecord(reader, record, conn);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling first stops reader.Close from reading the rest of the results
                        // after a failure.
                        command.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }


            }
            catch (SqlException se)
            {
                // If the result set has already started, the error propagates as is and
                // SendResultsEnd is skipped.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    sending = true;
                    throw;  // can't change the result in this case
                }

                // An error that happens before the result set starts, such as failing to open the
                // store connection, becomes a RAISERROR. For example, number 208 with message
                // "Invalid object name" is sent as "208 - Invalid object name".
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", se.Number, se.Message));
            }
            catch (Exception)
            {
                // Non-SQL exceptions always propagate and suppress SendResultsEnd, whether or not
                // rows were being sent.
                sending = true;
                throw;  // we can't report, because raising an error will discard the rowset.
            }
            finally
            {
                // The store connection is closed on every path, including after an error.
                if (conn != null)
                {
                    conn.Close();
                }

                // SendResultsEnd will cause an exception if the SendResultsStart was never called.
                if (SqlContext.Pipe.IsSendingResults && !sending)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends a severity-16 RAISERROR whose state is the byte value of error. Apostrophes are
        /// doubled so the message cannot end the string literal early; for example, can't becomes
        /// 'can''t'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            Byte errorNumber = (byte)error;
            string strParam1 = errorNumber.ToString();

            string strParam2 = string.Format("'{0}'", msg.Replace("'", "''"));
            string sql = SqlHelper.Build("RAISERROR (", strParam2, ",16,", strParam1, ")");

            using (SqlCommand command = SqlHelper.CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        // Since the meta data of record is fixed, it can be generated by analyzing record destructure.
        // Don't have to generate by the resultset of SQL.
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            // The metadata comes from the ColumnAttribute on each column's enum field, read
            // through reflection. A column with no attribute is skipped. A Decimal column is also
            // skipped when it has no MaxLength, so the record can end up with fewer fields than
            // GetColumns returns.
            var cols = new List<SqlMetaData>();

            Enum[] columns = GetColumns(groupBy);
            foreach (var column in columns)
            {
                // Only need to send one record, so this process is not time consuming.
                FieldInfo fi = column.GetType().GetField(column.ToString());
                var attributes = (ColumnAttribute)Attribute.GetCustomAttribute(fi, typeof(ColumnAttribute));
                if (attributes != null)
                {
                    if (attributes.Type == SqlDbType.Decimal)
                    {
                        // For Decimal, MaxLength is used as the precision with scale 0; other
                        // types use it as the maximum length only when it is set.
                        if (attributes.MaxLength!=null)
                            cols.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attributes.Type, (byte)attributes.MaxLength, 0));
                    }
                    else
                        cols.Add(attributes.MaxLength == null ? new SqlMetaData(SqlHelper.Build(column).Trim(), attributes.Type) : new SqlMetaData(SqlHelper.Build(column).Trim(), attributes.Type, (Int64)(attributes.MaxLength)));
                }
            }

            return new SqlDataRecord(cols.ToArray());
        }

        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            // Reader columns are copied by ordinal up to the record's field count, so the SELECT's
            // column order must match GetColumns.
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);

            object[] values = new object[numRecordField];
            for (int i = 0; i < numRecordField; i++)
            {
                values[i] = reader[i];
                // DBNull.Value is an object, so a NULL column still has a type to trace.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", i, values[i], values[i].GetType());
            }
            record.SetValues(values);
        }

        static private Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // Maps each ordinal to its column enum; for example, "User" gives {0:
            // Session.UserName}.
            var map = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            for (int count = columns.Length, i = 0; i < count; i++)
            {
                map[i] = columns[i];
            }
            return map;
        }

        /// <summary>
        /// Execute is an iterator, so the lookups, their exceptions and the query all run only when
        /// the result is first enumerated.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            string connectionString,
            Input input)
        {
             int auditStoreId = -1;
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);

            // Resolves the audit store database by id; a Count of zero or less means it was not
            // found and throws.
            var getAuditStoreIdOutput = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(
                connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(input.AuditDatabaseId));

            if (0 >= getAuditStoreIdOutput.Count)
            {
                string errorString = string.Format(
                    "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                    input.AuditDatabaseId);
                throw new Exception(errorString);
            }

            // Confirms that the audit store behind the database exists before calling the
            // procedure.
            var getAuditStoreOutputs = AuditStoreGetByIdV3.ExecuteNonQuery(
                connectionString,
                new AuditStoreGetByIdV3.Input(getAuditStoreIdOutput.AuditStoreId));

            if (0 >= getAuditStoreOutputs.Count)
            {
                string errorString = string.Format(
                    "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                    getAuditStoreIdOutput.AuditStoreId);
                throw new Exception(errorString);
            }

            auditStoreId = getAuditStoreIdOutput.AuditStoreId;

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                // Calls the procedure by its SqlProcedure name; the parameter names must match the
                // procedure's parameters.
                using (SqlCommand command = SqlHelper.CreateCommand(conn, "GroupByUserActivityReportQuery", true))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                    command.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    var reader = command.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            // Rows are yielded one at a time. If the caller stops enumerating
                            // early, disposing the iterator still runs the finally block and the
                            // using blocks, so the reader and connection are closed.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap,reader);
                        }
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
        }
    }
}
