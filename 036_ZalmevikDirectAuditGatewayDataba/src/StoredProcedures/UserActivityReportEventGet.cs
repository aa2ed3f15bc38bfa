/*
 * Builds a per-user activity report by running one SQL query that unions Unix command rows with
 * selected Windows event rows from an audit store database, and streams the rows to the caller
 * through the SQL CLR pipe. The stored procedure first checks the client version and the caller's
 * audit right, then assembles access filters, search conditions and the union text, and then
 * copies each reader row into a record whose columns come from GetColumns. Execute is the
 * client-side counterpart: it resolves the audit store for a database id through two lookup
 * procedures, calls the procedure by name and maps each result row by ordinal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.Common.SqlClr.Helpers;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr.ExtensionsMethods;
using Zalmevik.DirectAudit.Common;


namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Every member is static; the procedure's output record layout, the ordinal map used by
    /// Execute and the column order of both union branches all depend on the same six-column order.
    /// </summary>
    [ContainsStoredProcedure]
    public class UserActivityReportEventGet
    {
        /// <summary>
        /// Six columns whose positions must line up with GetCommandSelectList and GetColumns;
        /// SystemTime is converted by BigIntToDateTimeFunction so it can share the ActivityTime
        /// column with Command.Time.
        /// </summary>
        private static string GetWashEventSelectList()
        {
            string selectlist = "Session.UserName," +
                                "Session.MachineName, " +
                                "dbo.BigIntToDateTimeFunction(WashEvent.SystemTime) AS ActivityTime, " +
                                "WashEvent.Module, " +
                                "WashEvent.Text, " +
                                "WashEvent.Event";

            return selectlist;
        }

        /// <summary>
        /// Pads the command branch to six columns with a fixed literal and a tinyint zero, so they
        /// fall in the positions Text and Event take in the event branch.
        /// </summary>
        private static string GetCommandSelectList()
        {
            string selectlist = "Session.UserName," +
                                "Session.MachineName, " +
                                "Command.Time AS ActivityTime, " +
                                "Command.Command, " +
                                "'$unix-command$' AS col1, " +
                                "Convert(tinyint, 0) AS col2";

            return selectlist;
        }

        /// <summary>
        /// Runs as the local system account; the caller's own rights are checked through
        /// AccessRight before any audit data is read, and the actual query runs on a separate
        /// connection to the audit store database, not on the context connection.
        /// </summary>
        [SqlProcedure(Name = "UserActivityReportEventGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string timeSqlWashEvent, string timeSqlCommand, int auditStoreId, int auditDatabaseId)
        {
            // Check the client version.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Retrieve data from the gateway store.
            var right = new AccessRight("context connection=true");

            //Verify user is member of the audit administrator or audit manager role
            if (!right.CanPerformAudit)
            {
                // RAISERROR with severity 16 and state 127 reaches the caller as an error, and the
                // early return means no result set is started.
                byte errorCode = 127;
                string accessDeniedSql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorCode);
                using (var cmd = SqlHelper.CreateCommand(accessDeniedSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // Generate filter for Auditee Host level security
            string whereClauseWindowsAudit = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                                                                             typeof (WindowsAudit), false);
            // The Unix clause limits the command branch and the Windows clause limits the event
            // branch, both for read access on the given audit database.
            string whereClauseUnixAudit = right.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read,
                                                                          typeof (UnixAudit), false);


            string washEventSelectList = GetWashEventSelectList();
            string commandSelectList = GetCommandSelectList();

            // One parameter list is filled by both search-condition calls, and the resulting user
            // and machine filters are placed in both union branches, so each parameter is added
            // once but referenced twice.
            var parameters = new List<SqlParameter>();

            // Audit Trail filtering
            string userFilter =
                SearchHelper.BuildSearchConditionSql(Session.UserName, user, "username", ref parameters, true);

            string machineFilter = SearchHelper.BuildSearchConditionSql(Session.MachineName, machine, "machine",
                                                                        ref parameters, true);


            // Time filtering for Command table
            string commandTimeFilter =
                SearchHelper.BuildTimeSearchConiditionSql(Tables.Command.Time, timeSqlCommand, false);

            // Time filtering for WashEvent table
            string washEventTimeFilter =
                SearchHelper.BuildTimeSearchConiditionSql(Tables.WashEvent.SystemTime, timeSqlWashEvent, true);

            // The filter strings are appended directly after the duplicate check, so each must be
            // empty or carry its own connector; only the event values listed in the IN clause come
            // from the event branch, each branch and the outer select are capped at 65536 rows,
            // and the union's column names come from the command branch.
            string strSql = SqlHelper.Build(
                // Start of union
                "SELECT TOP (65536) * FROM (SELECT TOP (65536)",
                // Command select list
                commandSelectList, "FROM", typeof(Command), "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", Command.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE",
                //Audit Trail filtering
                whereClauseUnixAudit, " AND Session.IsDuplicated = 0 ", userFilter, machineFilter, commandTimeFilter,
                // Union Select
                "UNION",
                "SELECT TOP (65536)", washEventSelectList, "FROM", typeof(WashEvent), "INNER JOIN", typeof(Session), "WITH (NOLOCK)", "ON", Session.SessionId, "=", WashEvent.SessionId,
                "LEFT OUTER JOIN SessionReviewer ON Session.SessionId = SessionReviewer.SessionId",
                "LEFT OUTER JOIN Status ON Session.SessionId = Status.SessionId",
                "WHERE",
                //Audit Trail filtering
                whereClauseWindowsAudit, "AND",
                WashEvent.Event, "IN (1, 3, 4, 12)", " AND Session.IsDuplicated = 0 ", userFilter, machineFilter, washEventTimeFilter,
                // Order by
                "ORDER BY", "ActivityTime", "ASC) AS A"
                );

            // The flag tells the finally block whether ending the result set must be skipped
            // because an exception is already propagating.
            SqlConnection conn = null;
            bool sqlExceptionOccured = false;

            // Create the output record.
            SqlDataRecord output = CreateDataRecord();
            // Both the connection and the pipe state are settled in the finally block whatever
            // path leaves this block.
            try
            {
                // The target database is picked by auditDatabaseId through the access object, so
                // the report reads a different database from the one hosting the procedure.
                conn = new SqlConnection(right.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));

                // Open the connection.
                conn.Open();

                // Trace the SQL command.
                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Once the result set has begun, a later error can no longer be reported with
                // RaiseError, which is why the handlers below test IsSendingResults.
                SqlContext.Pipe.SendResultsStart(output);

                // Execute the command.
                using (var cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    // The same parameters serve both union branches because their names appear in
                    // both filters.
                    cmd.Parameters.AddRange(parameters.ToArray());
                    using (var reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                PublishDataRecord(reader, output);
                                SqlContext.Pipe.SendResultsRow(output);
                            }
                        }
                        catch (Exception)
                        {
                            // Cancelling before rethrowing stops the server from continuing the
                            // query while the reader is being disposed.
                            cmd.Cancel();
                            throw;
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // After results have started, the exception is rethrown and the flag stops
                // SendResultsEnd from running on a broken result set.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    sqlExceptionOccured = true;
                    throw;
                }

                // Before any row was sent, the SQL error number and message are turned into a
                // fresh RAISERROR, e.g. number 208 with its text becomes "208 - " followed by that
                // text.
                RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                // Every non-SQL exception propagates unchanged and also suppresses SendResultsEnd.
                sqlExceptionOccured = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

                // The result set is only closed when it was opened and no exception is in flight;
                // on the access-denied path nothing was started, so nothing is closed.
                if (SqlContext.Pipe.IsSendingResults && !sqlExceptionOccured)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Severity is fixed at 16 and the state is the numeric value of the ErrorState member, so
        /// callers can tell error sources apart by state.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            int errorCode = (byte) error;
            string errorCodeId = errorCode.ToString();

            // Single quotes are doubled so the text stays inside one T-SQL literal, e.g. can't
            // becomes 'can''t'.
            string msgId = string.Format("'{0}'", msg.Replace("'", "''")); // sql unicode prefix ("N") omitted

            string strSql = SqlHelper.Build("RAISERROR (", msgId, ",16,", errorCodeId, ")");
            using (var cmd = SqlHelper.CreateCommand(strSql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }

        /// <summary>
        /// The metadata is read by reflection from the ColumnAttribute on each enum field returned
        /// by GetColumns, and each column name is the trimmed text SqlHelper.Build gives for that
        /// member.
        /// </summary>
        private static SqlDataRecord CreateDataRecord()
        {
            var metadataList = new List<SqlMetaData>();
            Enum[] columns = GetColumns();
            foreach (Enum column in columns)
            {
                var fieldInfo = column.GetType().GetField(column.ToString());
                var attr = Attribute.GetCustomAttribute(fieldInfo, typeof (ColumnAttribute)) as ColumnAttribute;
                if (attr != null)
                {
                    // For decimals MaxLength serves as the precision, with scale 0; a decimal
                    // column without MaxLength adds no field.
                    if (attr.Type == SqlDbType.Decimal)
                    {
                        if (attr.MaxLength != null)
                        {
                            metadataList.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type,
                                                             (byte) attr.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        // Non-decimal columns use the length form only when a MaxLength is given,
                        // otherwise the type alone.
                        metadataList.Add(attr.MaxLength != null
                                             ? new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type,
                                                               attr.MaxLength.Value)
                                             : new SqlMetaData(SqlHelper.Build(column).Trim(), attr.Type));
                    }
                }
            }

            return new SqlDataRecord(metadataList.ToArray());
        }

        /// <summary>
        /// Values are copied by position for record.FieldCount columns, so a WashEvent row puts
        /// Module under the Command column and a command row puts the literal under Text.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count = record.FieldCount;
            var values = new object[count];
            for (int i = 0; i < count; ++i)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Carries Execute's arguments; the audit store id is not part of it because Execute looks
        /// it up from AuditDatabaseId.
        /// </summary>
        public struct Input
        {
            public Input(string user, string machine, string timeSqlWashEvent, string timeSqlCommand, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                TimeSqlWashEvent = timeSqlWashEvent;
                TimeSqlCommand = timeSqlCommand;
                AuditDatabaseId = auditDatabaseId;
            }

            public string User;
            public string Machine;
            public string TimeSqlWashEvent;
            public string TimeSqlCommand;
            public int AuditDatabaseId;
        }

        /// <summary>
        /// Declares the output column order, which must match the positions of both select lists.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns =
                {
                    Tables.Session.UserName, Tables.Session.MachineName, Tables.Command.Time, Tables.Command.Command,
                    Tables.WashEvent.Text, Tables.WashEvent.Event
                };
            return columns;
        }

        /// <summary>
        /// Maps each ordinal to its column, e.g. 0 to Session.UserName and 3 to Command.Command,
        /// for use when Execute converts reader rows.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap()
        {
            var ordinalToColumnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();

            int columnCount = columns.Length;
            for (int i = 0; i < columnCount; ++i)
            {
                ordinalToColumnMap[i] = columns[i];
            }
            return ordinalToColumnMap;
        }

        /// <summary>
        /// Because this is an iterator, neither lookup nor the query runs until enumeration starts,
        /// and the connection stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, UserActivityReportEventGet.Input input)
        {
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap();
            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabaseGetByIdOutput =
                    StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input,
                        AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.
                        ExecuteNonQuery(connectionString,
                                        new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            // A database id with no matching entry raises an exception naming that id, before any
            // query runs.
            if (auditStoreDatabaseGetByIdOutput.Count > 0)
            {
                AuditStoreGetByIdV3.Output auditStoreGetByIdOutput =
                    StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output,
                        AuditStoreGetByIdV3.Variables>.
                        ExecuteNonQuery(connectionString,
                                        new AuditStoreGetByIdV3.Input(auditStoreDatabaseGetByIdOutput.AuditStoreId));

                // The database entry exists but its audit store does not, so the store id is
                // reported instead.
                if (auditStoreGetByIdOutput.Count == 0)
                {
                    string errorMsg =
                        string.Format(
                            "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                            auditStoreDatabaseGetByIdOutput.AuditStoreId);
                    throw new Exception(errorMsg);
                }
                else
                {
                    auditStoreId = auditStoreDatabaseGetByIdOutput.AuditStoreId;
                }
            }
            else
            {
                string errorMsg =
                    string.Format(
                        "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                        auditDatabaseId);
                throw new Exception(errorMsg);
            }

            {
                // The procedure is called by name with named parameters, so their names must match
                // the procedure's parameter names.
                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (var cmd = SqlHelper.CreateCommand(conn, "UserActivityReportEventGet", true))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@user", input.User);
                        cmd.Parameters.AddWithValue("@machine", input.Machine);
                        cmd.Parameters.AddWithValue("@timeSqlWashEvent", input.TimeSqlWashEvent);
                        cmd.Parameters.AddWithValue("@timeSqlCommand", input.TimeSqlCommand);
                        cmd.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
                        cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row is converted through the ordinal map and yielded as
                                // soon as it is read, without buffering the whole result.
                                yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                            }
                        }
                    }
                }
            }
        }
    }
}
