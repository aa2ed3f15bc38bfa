/*
 * Implements a SQL CLR stored procedure that returns the distinct user names or machine names of
 * unmonitored Unix syscall commands that match the caller's search filters, along with a
 * client-side Execute method that calls the procedure by name. The procedure checks the client
 * version and audit rights, then builds one dynamic SELECT from search-helper fragments and a
 * shared parameter list. It runs that query against the audit store database and streams each row
 * back through SqlContext.Pipe. GetColumns picks the single grouped column for the SELECT, the
 * result metadata and Execute's ordinal map, so all three stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByCommandDetailReportQuery
    {
        /// <summary>
        /// Get group by columns
        /// </summary>
        private static Enum[] GetColumns(string groupBy)
        {
            // The comparison is exact and case-sensitive, so only "User" selects the user name;
            // "Machine", "user", null or any other value falls through to the machine name.
            if (groupBy == "User")
            {
                return new Enum[] { SyscallCommand.UserName };
            }
            return new Enum[] { SyscallCommand.MachineName };
        }

        /// <summary>
        /// Stored procedure GroupByCommandDetailReportQuery.
        /// </summary>
        /// <param name="clientVersion">The version string sent by the calling application for GPO sync check. Optional. empty string bypasses GPO sync check.</param>
        /// <param name="user">User name</param>
        /// <param name="machine">Machine name</param>
        /// <param name="runAsUser">Run as</param>
        /// <param name="timeSql">Time query expression.</param>
        /// <param name="commandAql">The AQL of the command</param>
        /// <param name="result">Command result; -1 for all result</param>
        /// <param name="groupBy">Group by User or Machine.</param>
        /// <param name="auditStoreId">Audit store id</param>
        /// <param name="auditDatabaseId">Audit database id</param>
        [SqlProcedure(Name = "GroupByCommandDetailReportQuery")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string user,
            string machine,
            string runAsUser,
            string timeSql,
            string commandAql,
            int result,
            string groupBy,
            int auditStoreId,
            int auditDatabaseId)
        {
            // The version check runs before any rights lookup or database work.
            StoredProcedureHelper.CheckVersion(clientVersion);
            // Rights are read over the context connection, which is the calling session's own
            // connection.
            AccessRight access = new AccessRight("context connection=true");
            // A caller without audit permission gets a severity 16 error with state 127, and the
            // method returns before any result set is started.
            if (!access.CanPerformAudit)
            {
                byte errorCode = 127;
                string script = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", errorCode);
                using (SqlCommand command = SqlHelper.CreateCommand(script))
                {
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
                return;
            }

            // Restricts rows to the audit trails the caller may read in the given audit database
            // for the Unix audit target type, and serves as the first condition after WHERE.
            string whereClause = access.GetAuditTrailsWhereClause(auditDatabaseId, AuditTrailRight.Read, typeof(Query.TargetTypes.UnixAudit), false);

            // build dynamic sql
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The user, machine and run-as filters share one parameter list, passed by ref, under
            // the distinct prefixes "username", "machine" and "runAsUser". That list is attached
            // to the command in one step later on.
            string userCondition = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref parameters, true);
            string machineCondition = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine, "machine", ref parameters, true);
            string runAsCondition = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser, "runAsUser", ref parameters, true);
            // Unlike the filters above, the time condition is built without the parameter list,
            // only from the column and the time expression.
            string timeCondition = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql, false);
            // The command AQL is turned into SQL using two predicate factories, one for syscall
            // command fields and one for command names.
            string commandCondition = SearchHelper.BuildSearchSql(commandAql, "command",
                new PredicateFactory[]
                {
                    new UnixSyscallCommandPredicateFactory(),
                    new UnixCommandNamePredicateFactory()
                });

            // Selects one DISTINCT column, matching GetColumns. The inner join to Command keeps
            // only syscall commands whose session has a Command row. The outer joins to
            // SessionReviewer, Session and Status make those tables available to the filters
            // without dropping rows. When result is -1, an empty fragment is added, so no success
            // filter applies; a result of 1 adds "AND Succeeded = 1".
            string strSql = SqlHelper.Build("(SELECT",
                "DISTINCT",
                groupBy == "User"
                    ? SqlHelper.Build(SyscallCommand.UserName)
                    : SqlHelper.Build(SyscallCommand.MachineName),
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
                userCondition,
                machineCondition,
                runAsCondition,
                timeCondition,
                commandCondition,
                result == -1
                    ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result),
                ")");

            // The failed flag decides in the finally block whether the open result set is ended
            // normally.
            SqlConnection conn = null;
            bool failed = false;
            // The record is built before the try block because its metadata must be sent by
            // SendResultsStart before any row.
            SqlDataRecord record = CreateDataRecord(groupBy);
            try
            {
                // The query runs on a separate connection to the audit store database chosen by
                // auditDatabaseId, not on the context connection.
                conn = new SqlConnection(access.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);

                // From this point on, metadata has already gone to the client, so later errors can
                // no longer be reported through RaiseError; this is why the failed flag exists.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand command = SqlHelper.CreateCommand(conn, strSql))
                {
                    command.Parameters.AddRange(parameters.ToArray());
                    SqlDataReader reader = command.ExecuteReader();

                    try
                    {
                        while (reader.Read())
                        {
                            // One record instance is reused: each row overwrites its values, and
                            // the row is sent before the next Read.
                            PublishDataRecord(reader, record, conn);

                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        command.Cancel();  // Cancel the command if any exception. Server will close the socket if we don't cancel it
                        throw; // rethrow the exception
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                if (SqlContext.Pipe.IsSendingResults)
                {
                    // Delay the exception since we have already send the meta data and can't send out the exception to client.
                    failed = true;
                    throw;
                }
                else
                {
                    // Before any result set starts, a SqlException is reported as an embedded
                    // error built as "number - message"; for example, number 50000 with message
                    // "boom" gives "50000 - boom".
                    StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                // Any other exception also marks the run as failed and is rethrown, so the finally
                // block skips SendResultsEnd.
                failed = true;
                throw;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
                // The result set is ended only if it was started and nothing failed.
                if (SqlContext.Pipe.IsSendingResults && !failed)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Column metadata comes from the ColumnAttribute on each enum field, and the column name
        /// is the trimmed SQL text for that enum. An enum without the attribute adds no column. A
        /// Decimal column uses MaxLength as precision with scale 0 and is skipped when MaxLength is
        /// absent. Other types use MaxLength as the length when present, and the bare type
        /// otherwise.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            List<SqlMetaData> cols = new List<SqlMetaData>();

            Enum[] columns = GetColumns(groupBy);
            foreach (Enum col in columns)
            {
                FieldInfo field = col.GetType().GetField(col.ToString());
                ColumnAttribute attribute = Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;
                if (attribute != null)
                {
                    if (attribute.Type == SqlDbType.Decimal)
                    {
                        if (attribute.MaxLength.HasValue)
                        {
                            cols.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), attribute.Type, (byte)attribute.MaxLength.Value, 0));
                        }
                    }
                    else
                    {
                        cols.Add(attribute.MaxLength.HasValue
                            ? new SqlMetaData(SqlHelper.Build(col).Trim(), attribute.Type, attribute.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(col).Trim(), attribute.Type));
                    }
                }
            }

            return new SqlDataRecord(cols.ToArray());
        }

        /// <summary>
        /// Copies the first FieldCount reader columns into the record by position, which relies on
        /// the SELECT column order matching the metadata order. Each value is traced with its
        /// runtime type; a database NULL arrives as DBNull.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int fieldCount = record.FieldCount;
            SqlTrace.Trace(conn, "numRecordField = {0}", fieldCount);
            object[] values = new object[fieldCount];
            for (int i = 0; i < fieldCount; ++i)
            {
                values[i] = reader[i];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", i, values[i], values[i].GetType());
            }

            record.SetValues(values);
        }

        /// <summary>
        /// Build mapping between column number and enum
        /// </summary>
        /// <param name="groupBy">Group by User or Machine.</param>
        /// <returns>column number and enum mapping</returns>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // With the single-column list from GetColumns, the map has one entry that sends
            // ordinal 0 to UserName or MachineName.
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            for (int i = 0, count = columns.Length; i < count; ++i)
            {
                map[i] = columns[i];
            }
            return map;
        }

        /// <summary>
        /// The set of input parameters for this stored procedure. This code supports unit-testing.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// User name
            /// </summary>
            public string User;

            /// <summary>
            /// Machine name
            /// </summary>
            public string Machine;

            /// <summary>
            /// Run as
            /// </summary>
            public string RunAsUser;

            /// <summary>
            /// Time query expression.
            /// </summary>
            public string TimeSql;

            /// <summary>
            /// The AQL of the command
            /// </summary>
            public string CommandAql;

            /// <summary>
            /// Command result; -1 for all result
            /// </summary>
            public int Result;

            /// <summary>
            /// Group by
            /// </summary>
            public string GroupBy;

            /// <summary>
            /// Audit Database Id
            /// </summary>
            public int AuditDatabaseId;

            /// <summary>
            /// Input holds no audit store id; Execute looks that up from AuditDatabaseId.
            /// </summary>
            public Input(string user, string machine, string runAsUser, string timeSql, string commandAql, int result, string groupBy, int auditDatabaseId)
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
        /// Enumerate records resulted by executing stored procedure.
        /// </summary>
        /// <param name="connectionString">Database connection string</param>
        /// <param name="input">Parameters needed to run the stored procedure</param>
        /// <returns>Return records one at a time</returns>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            // Stays -1 until the audit store lookup below succeeds.
            int auditStoreId = -1;
            int auditDatabaseId = input.AuditDatabaseId;

            Dictionary<int, Enum> gOrdinalToColumn = GetOrdinalToColumnMap(input.GroupBy);

            // Because Execute is an iterator, this lookup and both exceptions run only when
            // enumeration starts, not when Execute is called.
            AuditStoreDatabaseGetByIdV1.Output databaseOutput = StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input, AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));
            if (databaseOutput.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", auditDatabaseId);
                throw new Exception(msg);
            }

            // The store is looked up from the database's AuditStoreId, and its id is sent only
            // after the lookup confirms it exists.
            AuditStoreGetByIdV3.Output storeOutput = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(databaseOutput.AuditStoreId));
            if (storeOutput.Count <= 0)
            {
                string msg = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", databaseOutput.AuditStoreId);
                throw new Exception(msg);
            }
            else
            {
                auditStoreId = databaseOutput.AuditStoreId;
            }

            // The connection, command and reader stay open while the caller enumerates, and are
            // closed when enumeration finishes or the enumerator is disposed.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = SqlHelper.CreateCommand(connection, "GroupByCommandDetailReportQuery", true))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.AddWithValue("@user", input.User);
                    command.Parameters.AddWithValue("@machine", input.Machine);
                    command.Parameters.AddWithValue("@runAsUser", input.RunAsUser);
                    command.Parameters.AddWithValue("@timeSql", input.TimeSql);
                    command.Parameters.AddWithValue("@commandAql", input.CommandAql);
                    command.Parameters.AddWithValue("@result", input.Result);
                    command.Parameters.AddWithValue("@groupby", input.GroupBy);
                    command.Parameters.AddWithValue("@auditStoreId", auditStoreId);
                    command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row is converted with the ordinal map, so column 0 is read as
                            // the grouped user name or machine name column.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(gOrdinalToColumn, reader);
                        }
                    }
                }
            }
        }
    }
}
