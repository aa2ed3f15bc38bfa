/*
 * Runs a grouped command-detail report on audited Unix commands, both as a SQL CLR stored
 * procedure and through a client-side wrapper that calls that procedure. StoredProcedure checks
 * the client version and the caller's audit right. It then builds a DISTINCT query that returns
 * either user names or machine names, limited to the audit trails the caller may read and to the
 * search arguments. It runs the query against the audit store database and streams each row back
 * through the SqlContext pipe. CreateDataRecord and PublishDataRecord shape those rows into a
 * record whose columns come from GetColumns. Execute resolves the audit store from the database
 * id, calls the procedure and yields each row mapped through GetOrdinalToColumnMap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByCommandDetailReportQuery
    {
        /// <summary>
        /// Bundles the arguments Execute forwards to the stored procedure. AuditDatabaseId serves
        /// both to look up the audit store and as the procedure's own parameter.
        /// </summary>
        public struct Input
        {
            public string User;
            public string Machine;
            public string RunAsUser;
            public string TimeSql;
            public string CommandAql;
            /// <summary>
            /// A value of -1 turns off the success filter; any other value is compared with the
            /// Succeeded column.
            /// </summary>
            public int Result;
            /// <summary>
            /// Only the exact string "User" groups by user name; any other value, null included,
            /// groups by machine name.
            /// </summary>
            public string GroupBy;
            public int AuditDatabaseId;

            public Input(string user, string machine, string runAsUser, string timeSql, string commandAql, int result, string groupBy, int auditDatabaseId)
            {
                this.User = user;
                this.Machine = machine;
                this.RunAsUser = runAsUser;
                this.TimeSql = timeSql;
                this.CommandAql = commandAql;
                this.Result = result;
                this.GroupBy = groupBy;
                this.AuditDatabaseId = auditDatabaseId;
            }
        }

        /// <summary>
        /// Returns the groupBy parameter SqlClr Column attribute
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            // The comparison is exact and case-sensitive, so "user" falls to the machine-name
            // branch. This choice must agree with the SELECT list in StoredProcedure, because
            // PublishDataRecord copies reader columns into the record by position.
            if (groupBy == "User")
                return new Enum[] { SyscallCommand.UserName };
            else
                return new Enum[] { SyscallCommand.MachineName };
        }

        [SqlProcedure(Name = "GroupByCommandDetailReportQuery")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string runAsUser,
            string timeSql, string commandAql, int result, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            // The version check comes before any privilege or query work.
            StoredProcedureHelper.CheckVersion(clientVersion);

            // Check privilege
            AccessRight accessRight = new AccessRight("context connection=true");
            // Without the audit right the caller gets a severity 16 error and no result set, and
            // the procedure returns.
            if (!accessRight.CanPerformAudit)
            {
                byte errorCode = 127;
                // This yields RAISERROR('Access Denied',16,127), with the error code used as the
                // state.
                string raiseError = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorCode);
                using (var comm = SqlHelper.CreateCommand(raiseError))
                {
                    SqlContext.Pipe.ExecuteAndSend(comm);
                }
                return;
            }

            // Constructing the where clause for the retrieving the Unix Command records
            string whereClause = accessRight.GetAuditTrailsWhereClause(
                    auditDatabaseId,
                    AuditTrailRight.Read,
                    typeof(Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes.UnixAudit),
                    false);

            // Each search-condition builder takes this list by ref and appends its own parameters.
            // That way every placeholder in the final statement is bound on the one command.
            var parameters = new List<SqlParameter>();

            // User
            var userSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref parameters, true);
            // Machine
            var machineSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref parameters, true);
            // RunAsUser
            var runAsUserSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref parameters, true);

            // Time option
            var timeSearchSql = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);
            // Command AQL
            var commandAqlSql = SearchHelper.BuildSearchSql(commandAql, "command",
                new UnixSyscallCommandPredicateFactory(), new UnixCommandNamePredicateFactory());

            // The statement is wrapped in parentheses and returns one row per distinct user name
            // or machine name that passes every filter. Only rows with IsMonitored = 0 are kept,
            // and the Succeeded clause is left out when result is -1.
            var strSql = SqlHelper.Build(
                "(SELECT",
                "DISTINCT",
                groupBy == "User" ? SqlHelper.Build(SyscallCommand.UserName) : SqlHelper.Build(SyscallCommand.MachineName),
                "FROM", typeof(SyscallCommand),
                "INNER JOIN", typeof(Command),
                "ON", Command.SessionId, "=", SyscallCommand.SessionId,
                "LEFT OUTER JOIN", typeof(SessionReviewer),
                "ON", SyscallCommand.SessionId, "=", SessionReviewer.SessionId,
                "LEFT OUTER JOIN", typeof(Session),
                "ON", SyscallCommand.SessionId, "=", Session.SessionId,
                "LEFT OUTER JOIN", typeof(Status),
                "ON", SyscallCommand.SessionId, "=", Status.SessionId,
                "WHERE", whereClause,
                SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 0),
                userSql, machineSql, runAsUserSql, timeSearchSql,
                commandAqlSql,
                result == -1 ? SqlHelper.Build(string.Empty) : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result),
                ")");

            // Declared outside the try so that finally can close the connection whatever step
            // fails.
            SqlConnection conn = null;
            // Set whenever an exception propagates out of the procedure, so that finally does not
            // end the result set on an error path.
            bool bRaisedErrorException = false;
            // Built before connecting; SendResultsStart sends its schema, and the same record
            // object is refilled for every row.
            SqlDataRecord record = CreateDataRecord(groupBy);

            try
            {
                // The query runs on a separate connection to the audit store database named by
                // auditDatabaseId, not on the context connection.
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // Results start only after the connection opens. A failure to open therefore
                // reaches the SqlException handler while no results are being sent, and comes back
                // as an embedded error.
                SqlContext.Pipe.SendResultsStart(record);

                using (var cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());

                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record, conn);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancels the running command before the reader is closed in finally, then
                        // rethrows to the outer handlers.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException sqlException)
            {
                // Once results have started, the SqlException is rethrown rather than converted,
                // and the flag keeps SendResultsEnd from running. Before that point it becomes an
                // embedded error carrying the number and message, for example "208 - Invalid
                // object name ...".
                if (SqlContext.Pipe.IsSendingResults)
                {
                    bRaisedErrorException = true;
                    throw;
                }
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, sqlException.Number + " - " + sqlException.Message);
            }
            catch(Exception)
            {
                bRaisedErrorException = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

                // Ends the result set only if one was started and no exception is on its way out.
                if (SqlContext.Pipe.IsSendingResults && !bRaisedErrorException)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Create the sql data record for the input groupby  parameter
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            // Collects one SqlMetaData for each column from GetColumns that carries a Column
            // attribute. Columns without that attribute are left out of the record.
            List<SqlMetaData> sqlMetaDatas = new List<SqlMetaData>();

            Enum[] columns = GetColumns(groupBy);

            foreach (Enum column in columns)
            {
                // Finds the enum member's field by its name so that its Column attribute can be
                // read.
                var fieldInfo = column.GetType().GetField(column.ToString());
                ColumnAttribute columnAttribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ColumnAttribute)) as ColumnAttribute;

                if (columnAttribute != null)
                {
                    // Special signature for Decimal type
                    if (columnAttribute.Type == SqlDbType.Decimal)
                    {
                        // Ignore decimals without the max length attribute
                        if (columnAttribute.MaxLength.HasValue)
                        {
                            // For decimals, MaxLength is used as the precision, cast to byte, with
                            // a scale of 0. A MaxLength of 18 gives decimal(18,0). Decimal columns
                            // without MaxLength are skipped. The column name is the trimmed SQL
                            // text that SqlHelper.Build produces for the enum member.
                            sqlMetaDatas.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type,
                                (byte)columnAttribute.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        // Other types use MaxLength as the size when it is set, and otherwise only
                        // the type.
                        sqlMetaDatas.Add(columnAttribute.MaxLength.HasValue
                          ? new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type,
                              columnAttribute.MaxLength.Value)
                          : new SqlMetaData(SqlHelper.Build(column).Trim(), columnAttribute.Type));
                    }
                }
            }

            return new SqlDataRecord(sqlMetaDatas.ToArray());
        }

        /// <summary>
        /// Set the data value in the sqldatarecord for publishing
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            // Copies the first FieldCount reader columns in order, so the reader's column order
            // must match the record's.
            int numRecordField = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);

            object[] vals = new object[numRecordField];

            for (int i = 0; i < numRecordField; i++)
            {
                vals[i] = reader[i];
                // Traces each value with its runtime type; a database null shows up here as
                // DBNull.
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", i, vals[i], vals[i].GetType());
            }

            // Sets all fields of the reused record at once before the caller sends it.
            record.SetValues(vals);
        }
        // From the sql column index in the reader to the enum column
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // Maps each reader ordinal to its enum column. For example, groupBy "User" gives {0:
            // UserName} and any other value gives {0: MachineName}.
            Dictionary<int, Enum> ordinalToColumnMap = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns(groupBy);

            int length = columns.Length;
            for (int ordinal = 0; ordinal < length; ordinal++)
            {
                ordinalToColumnMap[ordinal] = columns[ordinal];
            }

            return ordinalToColumnMap;
        }
        /// <summary>
        /// Created enumerable from the stored procedure with a connecting string and input
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Execute is an iterator, so none of these lookups or the procedure call run until
            // enumeration starts. A missing row therefore throws on the first MoveNext, not at the
            // call.
            int auditStoreDatabaseId = input.AuditDatabaseId;
            var ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);

            // Fails fast when the audit store database id is unknown to the audit server, before
            // the procedure is called.
            var auditStoreDatabaseRow = AuditStoreDatabaseGetByIdV1.ExecuteNonQuery(connectionString,
                new AuditStoreDatabaseGetByIdV1.Input(auditStoreDatabaseId));
            if (auditStoreDatabaseRow.Count <= 0)
            {
                string error = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditStoreDatabaseId);
                throw new System.Exception(error);
            }

            // Resolves the owning audit store; its id is passed to the procedure as @auditStoreId.
            var auditStoreRow = AuditStoreGetByIdV3.ExecuteNonQuery(connectionString,
                new AuditStoreGetByIdV3.Input(auditStoreDatabaseRow.AuditStoreId));
            if (auditStoreRow.Count <= 0)
            {
                string error = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDatabaseRow.AuditStoreId);
                throw new System.Exception(error);
            }

            var auditStoreId = auditStoreDatabaseRow.AuditStoreId;
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (var cmd = SqlHelper.CreateCommand(conn, "GroupByCommandDetailReportQuery", true))
                {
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

                    // The connection and reader stay open while the caller enumerates, and
                    // disposing the enumerator closes both.
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is turned into an Output using the ordinal map, so columns
                            // are read by position.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }
        }
    }
}
