/*
 * Builds a distinct list of user names or machine names from monitored syscall command rows,
 * filtered by user, machine, run-as user, time, a command expression and the success flag, and
 * streams that list through the SQL pipe. Execute is the caller's side: it resolves the audit
 * store for an audit database id, then calls the procedure and yields one output per row. Inside
 * the procedure, access is checked first, then filter fragments and their parameters are gathered
 * into one query, which runs on a separate connection to the audit store database. The groupBy
 * value picks the single output column in three places: the SELECT list, the record metadata and
 * the ordinal map. Each of these compares it with "User", and any other value means machine name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

using SyscallCommand = Zalmevik.DirectAudit.GatewayDatabase.Tables.SyscallCommand;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByMonitoredCommandReportQuery
    {
        /// <summary>
        /// Only the exact, case-sensitive string "User" selects the user name column; "user", an
        /// empty string or null all fall to machine name.
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            if (groupBy == "User")
            {
                return new Enum[] { SyscallCommand.UserName };
            }
            else
            {
                return new Enum[] { SyscallCommand.MachineName };
            }
        }

        [SqlProcedure(Name = "GroupByMonitoredCommandReportQuery")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, string user, string machine, string runAsUser,
            string timeSql, string commandAql, int result, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // The version check runs before any access check or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            var rights = new AccessRight("context connection=true");

            // Access is read through the context connection, so it reflects the calling session.
            if (!rights.CanPerformAudit)
            {
                // State 127 marks this error as the access-denied case. The method returns once
                // the error is sent, so no report is produced.
                byte errorState = 127;
                var error = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorState);
                using (var cmd = SqlHelper.CreateCommand(error))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }
                return;
            }

            // This fragment is the first WHERE condition and limits rows to audit trails the
            // caller may read for the Unix audit type in this database; the later fragments that
            // are shown start with their own AND.
            var auditPathConstraset = rights.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.UnixAudit), false);

            // The search helpers add their SqlParameters to this list through ref, and the whole
            // list is attached to the command before it runs, so each name a helper uses must
            // appear here.
            var queryParameters = new List<SqlParameter>();

            var userSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref queryParameters, true);

            var machineSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref queryParameters, true);

            var runAsUserSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref queryParameters, true);

            var timeSearchSql = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);

            var commandString = SearchHelper.BuildSearchSql(commandAql, "command", new UnixSyscallCommandPredicateFactory());

            // DISTINCT makes each user or machine appear once. The selected column must match the
            // one in CreateDataRecord, because PublishDataRecord copies by ordinal. Result -1 adds
            // no success filter; any other value compares Succeeded to it, so 0 adds "AND
            // Succeeded = 0".
            var strSql = SqlHelper.Build(
                "(SELECT", "DISTINCT", groupBy == "User" ? SqlHelper.Build(SyscallCommand.UserName) : SqlHelper.Build(SyscallCommand.MachineName),
                "FROM", typeof(Tables.SyscallCommand),
                "LEFT OUTER JOIN", typeof(SessionReviewer),
                "ON", SyscallCommand.SessionId, "=", SessionReviewer.SessionId,
                "LEFT OUTER JOIN", typeof(Session),
                "ON", SyscallCommand.SessionId, "=", Session.SessionId,
                "LEFT OUTER JOIN", typeof(Tables.Status),
                "ON", SyscallCommand.SessionId, "=", Tables.Status.SessionId,
                "LEFT OUTER JOIN", typeof(Tables.Command),
                "ON", SyscallCommand.SessionId, "=", Tables.Command.SessionId,
                "WHERE", auditPathConstraset,
                SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 1),
                userSql, machineSql, runAsUserSql, timeSearchSql, commandString,
                result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result),
                ")");

            // The flag is set to true only when an exception is about to be rethrown, so that
            // finally leaves the open result set alone.
            SqlConnection conn = null;
            bool queryResultSuccessful = false;
            // The record is built before connecting so that its metadata is ready for
            // SendResultsStart.
            var record = CreateDataRecord(groupBy);
            try
            {
                //here we must re-connect again, otherwise it would raise error as below: "Another Command object is already open" when using conn in Getting Audits
                conn = new SqlConnection(rights.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();
                SqlTrace.Trace(conn, @"strSql = {0}", strSql);
                
                // Starting the result set before the query runs means a query with no rows still
                // returns an empty result set that has the column.
                SqlContext.Pipe.SendResultsStart(record);

                using (var cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(queryParameters.ToArray());
                    using (var reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            // Loop through the results
                            while (reader.Read())
                            {
                                PublishDataRecord(reader, record, conn);

                                // Send the new row to output
                                SqlContext.Pipe.SendResultsRow(record);
                            }
                        }
                        catch (Exception)
                        {
                            // The command is cancelled before the exception is passed on.
                            cmd.Cancel();
                            throw;
                        }
                    }
                }

                return;
            }
            catch (SqlException ex)
            {
                // Trap any errors and send them back to the client
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // Once the pipe is sending results, a SqlException is rethrown rather than
                    // raised as a message, and the flag keeps finally from ending the result set.
                    queryResultSuccessful = true;
                    throw;
                }
                // Failures before SendResultsStart, such as opening the connection, become a
                // raised error of the form "number - message"; number 50000 with message "x" gives
                // "50000 - x". The procedure then returns normally.
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                return;
            }
            catch (Exception)
            {
                // Other exceptions are rethrown with the flag set, for the same reason as above.
                queryResultSuccessful = true;
                throw;
            }
            finally
            {
                // The connection is closed on every path, including rethrown errors.
                if (conn != null)
                {
                    conn.Close();
                }
                // This is reached with the flag false on the normal path and after a raised error,
                // and in those cases it ends any result set that was started.
                if (SqlContext.Pipe.IsSendingResults && !queryResultSuccessful)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Builds one SqlMetaData per column returned by GetColumns, taking the column's name from
        /// SqlHelper.Build and its type from the ColumnAttribute on the enum field. A decimal
        /// column uses MaxLength as precision with scale 0 and is left out when MaxLength is
        /// absent. Other types use MaxLength when it is present. A column without the attribute is
        /// left out, so the record can have fewer fields than GetColumns returns.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            var columns = new List<SqlMetaData>();
            var tableColumns = GetColumns(groupBy);
            foreach(var tableColumn in tableColumns)
            {
                // The enum value's own field is found by its name, because the attribute sits on
                // that field and not on the enum type.
                var field = tableColumn.GetType().GetField(tableColumn.ToString());
                var columnAttribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (columnAttribute != null)
                {
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        if (columnAttribute.MaxLength.HasValue)
                        {
                            columns.Add(new SqlMetaData(SqlHelper.Build(tableColumn).Trim(), columnAttribute.Type, (byte)columnAttribute.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        columns.Add(columnAttribute.MaxLength.HasValue ? new SqlMetaData(SqlHelper.Build(tableColumn).Trim(), columnAttribute.Type, columnAttribute.MaxLength.Value) : new SqlMetaData(SqlHelper.Build(tableColumn).Trim(), columnAttribute.Type));
                    }
                }
            }
            return new SqlDataRecord(columns.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount values of the current reader row into the record by ordinal,
        /// tracing each value and its runtime type, and then sets them all at once.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            var fieldCount = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", fieldCount);
            var values = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                values[i] = reader[i];
                SqlTrace.Trace(conn, @"iRecord={0} value={1} type={2}", i, values[i], values[i].GetType());
            }
            record.SetValues(values);
        }

        /// <summary>
        /// Maps each column's position to its enum value, for example {0: UserName} when groupBy is
        /// "User", so that Execute can turn reader ordinals back into columns.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            var result = new Dictionary<int, Enum>();
            var columns = GetColumns(groupBy);
            for (int i = 0, count = columns.Length; i < count; ++i)
            {
                result[i] = columns[i];
            }
            return result;
        }

        /// <summary>
        /// Bundles Execute's arguments; the audit store id is not part of it, because Execute
        /// resolves that id itself.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string CommandAql;
            public int Result;
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(
                string user, string machine, string runAsUser, string timeSql, 
                string commandAql, int result, string groupBy, int auditDatabaseId)
            {
                User = user;
                Machine = machine;
                RunAsUser = runAsUser;
                TimeSql = timeSql;
                CommandAql = commandAql;
                Result = result;
                GroupBy = groupBy;
                AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// As an iterator, this runs nothing until it is enumerated. It first looks up the audit
        /// store database and then its audit store, throwing if either lookup returns no rows. It
        /// then calls the stored procedure through the given connection string and yields one
        /// output per row.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(
            string connectionString,
            Input input)
        {
            // -1 is kept only until the audit store is resolved.
            var auditStoreId = -1;
            var auditDatabaseId = input.AuditDatabaseId;
            var mapOrdinalToColumn = GetOrdinalToColumnMap(input.GroupBy);
            var auditStoreDb = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (auditStoreDb.Count <= 0)
            {
                var message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(message);
            }
            else
            {
                var auditStoreResult = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDb.AuditStoreId));
                if (auditStoreResult.Count <= 0)
                {
                    var message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDb.AuditStoreId);
                    throw new Exception(message);
                }
                else
                {
                    // The id comes from the audit store database record, after the second lookup
                    // has confirmed that the store exists.
                    auditStoreId = auditStoreDb.AuditStoreId;
                    /* NOTE : connection string of audit database has been changed into connection string of main database */
                    using (var conn = new SqlConnection(connectionString))
                    {
                        conn.Open();
                        using (var cmd = SqlHelper.CreateCommand(conn, "GroupByMonitoredCommandReportQuery", true))
                        {
                            // These parameter names line up with the procedure's parameters,
                            // including the audit store id, which the procedure receives but does
                            // not use in its query.
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@user", input.User);
                            cmd.Parameters.AddWithValue("@machine", input.Machine);
                            cmd.Parameters.AddWithValue("@runAsUser", input.RunAsUser);
                            cmd.Parameters.AddWithValue("@timeSql", input.TimeSql);
                            cmd.Parameters.AddWithValue("@commandAql", input.CommandAql);
                            cmd.Parameters.AddWithValue("@result", input.Result);
                            cmd.Parameters.AddWithValue("@groupby", input.GroupBy);
                            cmd.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                            cmd.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                            using (var reader = cmd.ExecuteReader())
                            {
                                try
                                {
                                    while (reader.Read())
                                    {
                                        // Because this yields, the connection and reader stay open
                                        // until enumeration ends or the enumerator is disposed.
                                        yield return QueryRun.Output.CreateFromQueryRunResult2(mapOrdinalToColumn, reader);
                                    }
                                }
                                finally
                                {
                                    // Always call Close when done reading.
                                    reader.Close();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
