/*
 * Serves a per-user activity report as a SQL CLR stored procedure. It merges recorded Unix
 * commands and Windows events for matching sessions into one result set ordered by time. The
 * procedure checks the client version and the caller's audit right, builds a UNION query from
 * filter helpers, runs it against the audit store database and streams each row back through the
 * SqlContext pipe in a record shaped by GetColumns. Execute is the client-side counterpart: it
 * resolves the audit store for a database id through two lookup procedures, then calls this
 * procedure by name and converts each row using the same column list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

using System.Reflection;
using System.Diagnostics;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures {
    [ContainsStoredProcedure]
    public class UserActivityReportEventGet {

        /// <summary>
        /// Both select lists must yield six columns in the same order, because UNION matches
        /// columns by position and the streamed record copies them by ordinal. The WashEvent time
        /// is converted from its big-integer form so it can share ActivityTime with Command.Time.
        /// </summary>
        private static string GetWashEventSelectList() {
            return "Session.UserName,Session.MachineName, dbo.BigIntToDateTimeFunction(WashEvent.SystemTime) AS ActivityTime, WashEvent.Module, WashEvent.Text, WashEvent.Event";
        }

        private static string GetCommandSelectList() {
            // Command rows fill the last two positions with a literal marker and a zero tinyint,
            // so their shape matches WashEvent's Text and Event columns.
            return "Session.UserName,Session.MachineName, Command.Time AS ActivityTime, Command.Command, '$unix-command$' AS col1, Convert(tinyint, 0) AS col2";
        }

        [SqlProcedure(Name = "UserActivityReportEventGet")]
        [StoredProcedure(
             ExecuteBy = "user",
             ExecuteAs = WellKnownSidType.LocalSystemSid
       )]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string timeSqlWashEvent,
            string timeSqlCommand,            
            int auditStoreId,
            int auditDatabaseId) {

            StoredProcedureHelper.CheckVersion(clientVersion);

            // The access check runs on the in-process context connection; the report query later
            // uses a separate connection to the audit store database.
            var access = new AccessRight("context connection=true");
            if (!access.CanPerformAudit) {
                byte error = 127;
                // The access-denied error is sent with severity 16 and state 127.
                string strCmd = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", error);
                using (var sqlAccDenied = SqlHelper.CreateCommand(strCmd)) {
                    SqlContext.Pipe.ExecuteAndSend(sqlAccDenied);
                }
            }

            // A separate read filter is built for each trail type because each UNION branch reads
            // a different table.
            string wEventIdCondition = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                typeof(WindowsAudit), false);
            string cmdIdCondition = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                typeof(UnixAudit), false);
            string wEventSelectList = GetWashEventSelectList();
            string cmdSelectList = GetCommandSelectList();

            List<SqlParameter> parameters = new List<SqlParameter>();
            // The user and machine conditions are built once and placed in both UNION branches, so
            // any parameters they add to this list are bound once and shared by both.
            string userCondition = SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref parameters, true);
            string machineCondition = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine", ref parameters, true);
            // Each branch gets its own time filter string from the caller, one for commands and
            // one for Windows events.
            string cmdTimeCondition = SearchHelper.BuildTimeSearchConiditionSql(Command.Time, timeSqlCommand, false);
            
            string wTimeCondition = SearchHelper.BuildTimeSearchConiditionSql(WashEvent.SystemTime, timeSqlWashEvent, true);

            // Each branch is limited to 65536 rows and the outer SELECT limits the combined result
            // to 65536 again. UNION, rather than UNION ALL, also drops rows that are identical in
            // all six columns. Both branches exclude sessions flagged as duplicated.
            string strSql = SqlHelper.Build(
                "SELECT TOP (65536) * FROM (SELECT TOP (65536)", cmdSelectList, "FROM", typeof(Command),
                "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", cmdIdCondition, " AND Session.IsDuplicated = 0 ",
                userCondition, machineCondition, cmdTimeCondition,
                "UNION",
                "SELECT TOP (65536)", wEventSelectList, "FROM", typeof(WashEvent),
                "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE", wEventIdCondition, "AND", WashEvent.Event, "IN (1, 3, 4, 12)", " AND Session.IsDuplicated = 0 ",
                userCondition, machineCondition, wTimeCondition,
                "ORDER BY", "ActivityTime", "ASC) AS A");

            SqlConnection conn = null;
            // Set when an error is rethrown, so the finally block does not call SendResultsEnd on
            // a result set being abandoned.
            bool sendResultsStart = false;
            var record = CreateDataRecord();

            try {
                conn = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();
                SqlTrace.Trace(conn, "strSql = {0}", strSql);
                // Results start before the query runs, so a search with no matches still sends the
                // column layout with zero rows.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql)) {
                    cmd.Parameters.AddRange(parameters.ToArray());

                    SqlDataReader dr = cmd.ExecuteReader();
                    try {
                        while (dr.Read()) {
                            PublishDataRecord(dr, record);                            
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    } catch (Exception) {
                        // Cancelling before Close keeps the reader from draining the remaining
                        // rows when streaming fails partway.
                        cmd.Cancel();
                        throw;
                    } finally {
                        dr.Close();
                    }
                }
            } catch (SqlException ex) {
                // A SqlException from conn.Open happens before SendResultsStart and becomes a
                // RAISERROR carrying "number - message". Once results are being sent, the
                // exception is rethrown instead.
                if (SqlContext.Pipe.IsSendingResults) {
                    sendResultsStart = true;
                    throw;
                } else {
                    RaiseError(
                       ErrorState.EmbeddedError,
                       string.Format("{0} - {1}", ex.Number, ex.Message)
                    );
                }
            } catch (Exception) {
                sendResultsStart = true;
                throw;
            } finally {
                if (conn != null) {
                    conn.Close();
                }
                // Only a successful run reaches this point with results open and the flag clear.
                // The handled SqlException path never started results, and the rethrow paths set
                // the flag.
                if (SqlContext.Pipe.IsSendingResults && !sendResultsStart) {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Sends a severity-16 RAISERROR whose state is the ErrorState value. Single quotes are
        /// doubled so the message fits inside the SQL string literal, e.g. it's becomes 'it''s'.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg) {
            byte errNum = (byte)error;
            var errNumStr = errNum.ToString();
            var errMsg = string.Format("'{0}'", msg.Replace("'", "''"));
            var strCmd = SqlHelper.Build("RAISERROR (", errMsg, ",16,", errNumStr, ")"); 
            using (var cmdError = SqlHelper.CreateCommand(strCmd)) {
                SqlContext.Pipe.ExecuteAndSend(cmdError);
            }
        }

        /// <summary>
        /// Builds the result-set metadata from the ColumnAttribute on each GetColumns value, naming
        /// each column by SqlHelper.Build of that value. Values without the attribute, and Decimal
        /// columns without MaxLength, are left out of the record.
        /// </summary>
        private static SqlDataRecord CreateDataRecord() {
            var columns = new List<SqlMetaData>();

            var columns2 = GetColumns();
            foreach (Enum col in columns2) {
                // The enum value's name locates its declaring field, which carries the
                // ColumnAttribute.
                var fieldInfo = col.GetType().GetField(col.ToString());
                var columnAttr = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttr != null) {
                    if (columnAttr.Type == SqlDbType.Decimal) {
                        if (columnAttr.MaxLength.HasValue) {
                            // For Decimal, MaxLength serves as the precision with scale 0, so a
                            // MaxLength of 18 gives decimal(18,0).
                            columns.Add(new SqlMetaData(SqlHelper.Build(col).Trim(),
                                columnAttr.Type,
                                (byte)(columnAttr.MaxLength.Value),
                                0));
                        }
                    } else {
                        int lengthData = 0;
                        if (columnAttr.MaxLength.HasValue) { 
                            lengthData = columnAttr.MaxLength.Value; 
                        }
                        // Other types get a length only when MaxLength is set; otherwise the
                        // type's own form of SqlMetaData is used.
                        columns.Add(columnAttr.MaxLength == null
                            ? new SqlMetaData(SqlHelper.Build(col).Trim(), columnAttr.Type)
                                : new SqlMetaData(SqlHelper.Build(col).Trim(), columnAttr.Type, lengthData)
                        );
                    }
                }
            }
            return new SqlDataRecord(columns.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader values by ordinal, so the select lists must keep
        /// GetColumns order; any extra reader columns are ignored.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record) {
            var fieldCount = record.FieldCount;
            var values = new object[fieldCount];

            for (int i = 0; i < fieldCount; i++) {
                values[i] = reader[i];
            }
            record.SetValues(values);
        }

        /// <summary>
        /// This order sets the streamed column names and types and also the ordinal map used by
        /// Execute. Position 2 carries ActivityTime under the Command.Time definition. Position 3
        /// carries either the command or the event module.
        /// </summary>
        private static Enum[] GetColumns() {
            Enum[] columns = {
                      Session.UserName,                
                      Session.MachineName,
                      Command.Time,
                      Command.Command,
                      WashEvent.Text,
                      WashEvent.Event
            };

            return columns;
        }

        /// <summary>
        /// Maps each result ordinal to its column value, e.g. 0 to Session.UserName and 2 to
        /// Command.Time, so QueryRun.Output can read the reader's columns.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap() {
            var ordinalToColumnMap = new Dictionary<int, Enum>();
            var columns = GetColumns();
            for (int i = 0, count = columns.Length; i < count; i++) {
                ordinalToColumnMap[i] = columns[i];
            }
            return ordinalToColumnMap;
        }

        /// <summary>
        /// Filter values for Execute; the two time strings are passed to the procedure unchanged.
        /// </summary>
        public struct Input {
            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public int AuditDatabaseId;

            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand, int auditDatabaseId) {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until enumeration starts. Lookup failures
        /// surface on the first MoveNext, and the connection stays open until enumeration ends or
        /// the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input) {
            // Stays -1 until both lookups succeed.
            int auditStoreId = -1;
            {
                int auditDatabaseId = input.AuditDatabaseId;
                var ordinalToColumnMap = GetOrdinalToColumnMap();

                AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseResult
                    = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input,
                        AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>
                        .ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
                // A count of zero means the server returned no row for this database id, so the
                // audit store cannot be resolved.
                if (auditStoreDatabaseResult.Count <= 0) {
                    string errorMsg = string.Format(
                        "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                        auditDatabaseId);
                    throw new Exception(errorMsg);
                }

                // The second lookup confirms that the audit store named by the database row exists
                // before its id is used.
                AuditStoreGetByIdV3.Output auditStoreResult
                    = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input,
                        AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
                        .ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDatabaseResult.AuditStoreId));
                if (auditStoreResult.Count <= 0) {
                    string errorMsg = string.Format(
                        "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                        auditStoreDatabaseResult.AuditStoreId);
                    throw new Exception(errorMsg);
                }
                auditStoreId = auditStoreDatabaseResult.AuditStoreId;

                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // The procedure is called by name, and SQL Server binds these parameters by
                    // their names.
                    using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "UserActivityReportEventGet", true))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@user", input.User);
                        cmd.Parameters.AddWithValue("@machine", input.Machine);
                        cmd.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                        cmd.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);                        
                        cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                        cmd.Parameters.AddWithValue("@auditDatabaseId", auditDatabaseId);

                        using (SqlDataReader queryRunResult = cmd.ExecuteReader()) {
                            while (queryRunResult.Read()) {
                                // Each row is converted through the ordinal map, so the map must
                                // follow the column order the procedure streams.
                                yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, queryRunResult);
                            }
                        }
                    }
                }
            }
        }
    }
}
