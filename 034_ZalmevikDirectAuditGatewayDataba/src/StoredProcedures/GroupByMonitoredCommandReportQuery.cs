/*
 * Returns the distinct user names or machine names of monitored syscall commands, grouping by user
 * only when groupBy is exactly "User". The server-side stored procedure checks the client version
 * and the caller's audit rights, builds one SQL query from the search inputs plus an access
 * filter, runs it against the audit database resolved by id, and streams each row back through the
 * SQL CLR pipe. The client-side Execute resolves the audit store with two lookups, then calls that
 * procedure by name and converts each row using an ordinal map. GetColumns shapes the sent record
 * and the client map, while the SELECT picks its column with its own check, so the two must agree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.TargetTypes;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [ContainsStoredProcedure]
    public class GroupByMonitoredCommandReportQuery
    {
        /// <summary>
        /// Get columns projected by the query based on the group by criteria
        /// </summary>
        /// <param name="groupBy"></param>
        /// <returns></returns>
        private static Enum[] GetColumns(string groupBy)
        {
            // COLUMN: USERNAME, MACHINENAME
            // NOTE: Be sure to update the below query if any additional columns are added.
            if (groupBy == "User")
                return new Enum[] {SyscallCommand.UserName};

            // Any other value, including null or a different casing of "User", falls through to
            // grouping by machine name.
            return new Enum[] {SyscallCommand.MachineName};
        }

        /// <summary>
        /// The stored procedure for GroupByMonitoredCommandReportQuery
        /// </summary>
        [SqlProcedure(Name = "GroupByMonitoredCommandReportQuery")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string user, string machine, string runAsUser,
            string timeSql,
            string commandAql, int result, string groupBy, int auditStoreId, int auditDatabaseId)
        {
            StoredProcedureHelper.CheckVersion(clientVersion);

            // The context connection reuses the caller's own session inside SQL Server, so rights
            // are evaluated for whoever executed the procedure.
            AccessRight accessRight = new AccessRight("context connection=true");
            if (!accessRight.CanPerformAudit)
            {
                int severity = 127;
                // RAISERROR with severity 16 sends "Access Denied" to the client as an error. The
                // variable named severity actually fills the state argument. The procedure then
                // returns without opening any result set.
                string raiseErrorSql = string.Format("RAISERROR('{0}',16,{1})", "Access Denied", severity);
                using (SqlCommand cmd = SqlHelper.CreateCommand(raiseErrorSql))
                {
                    SqlContext.Pipe.ExecuteAndSend(cmd);
                }

                return;
            }

            // The clause restricts rows to audit trails in this audit database that the caller
            // holds Read rights on.
            string auditTrailWhereClause = accessRight.GetAuditTrailsWhereClause(auditDatabaseId,
                AuditTrailRight.Read, typeof (UnixAudit), false);

            // Each search builder below is handed this same list so it can add the parameters its
            // SQL fragment refers to. The list is attached to the command before execution, so
            // fragment and parameter names must match.
            var parameters = new List<SqlParameter>();
            string userSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.UserName, user, "username", ref parameters, true);
            string machineSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.MachineName, machine,
                "machine", ref parameters, true);
            string runAsUserSql = SearchHelper.BuildSearchConditionSql(SyscallCommand.EffectiveUserId, runAsUser,
                "runAsUser", ref parameters, true);
            // Unlike the three builders above, the time condition takes no parameter list, so
            // whatever it returns is placed into the query text as is.
            string timeSearchSql = SearchHelper.BuildTimeSearchConiditionSql(SyscallCommand.CapturedTime, timeSql,
                false);
            // The command filter is parsed from an AQL string, and its predicates are produced by
            // the Unix syscall command factory.
            string commandAqlCondition = SearchHelper.BuildSearchSql(commandAql, "command",
                new PredicateFactory[]
                {
                    new UnixSyscallCommandPredicateFactory ()
                });
            // DISTINCT over the single grouped column gives one row per user or per machine. The
            // left outer joins on session id keep syscall rows that have no match in the joined
            // tables. The monitored filter is always applied, and the builders' fragments are
            // appended after it. A result of -1 adds no success filter, while for example a result
            // of 1 adds "AND Succeeded = 1".
            string strSql = SqlHelper.Build(
                "(SELECT", "DISTINCT", (groupBy == "User") ? SqlHelper.Build(SyscallCommand.UserName) : SqlHelper.Build(SyscallCommand.MachineName),
                "FROM", typeof(SyscallCommand),
                "LEFT OUTER JOIN", typeof(SessionReviewer), "ON",
                SyscallCommand.SessionId, "=", SessionReviewer.SessionId,
                "LEFT OUTER JOIN", typeof (Session), "ON",
                SyscallCommand.SessionId, "=", Session.SessionId,
                "LEFT OUTER JOIN", typeof (Status), "ON",
                SyscallCommand.SessionId, "=", Status.SessionId,
                "LEFT OUTER JOIN", typeof (Command), "ON",
                SyscallCommand.SessionId, "=", Command.SessionId,
                "WHERE", auditTrailWhereClause,
                SqlHelper.Build("AND", SyscallCommand.IsMonitored, "=", 1),
                userSql,
                machineSql,
                runAsUserSql,
                timeSearchSql,
                commandAqlCondition,
                result == -1 ? SqlHelper.Build(string.Empty)
                    : SqlHelper.Build("AND", SyscallCommand.Succeeded, "=", result),
                ")"
                );

            // The failed flag records that an error escaped while results were being sent, so the
            // finally block does not try to end a broken result set.
            SqlConnection conn = null;
            bool failed = false;
            // Create the record interactively
            SqlDataRecord rec = CreateDataRecord(groupBy);
            try
            {
                // Query the connection of the Audit DB
                conn = new SqlConnection(accessRight.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                conn.Open();

                SqlTrace.Trace(conn, "strSql = {0}", strSql);
                // begin to generate the results
                SqlContext.Pipe.SendResultsStart(rec);
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, strSql))
                {
                    cmd.Parameters.AddRange(parameters.ToArray());
                    SqlDataReader sqlReader = cmd.ExecuteReader();
                    try
                    {
                        while (sqlReader.Read())
                        {
                            // make sure the data read is in the same record format with the SqlDataRecord
                            PublishDataRecord(sqlReader, rec, conn);
                            // send the record to the client
                            SqlContext.Pipe.SendResultsRow(rec);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancelling before rethrowing lets the finally block close the reader
                        // without first reading through the rows that remain.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        // Close Reader, but keep pipeline open
                        sqlReader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // When raising error from SQLCLR, we cannot raise error for the pipe is being occupied by SendResultStart
                // will throw a exception which will cause incorrect clean up in a finally block.
                // So we raise the error before finally block to avoid the problem.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    failed = true;
                    throw;
                }
                // This is reached only when no result set has been started. The SQL error number
                // and message are passed on together, for example "208 - Invalid object name ...".
                StoredProcedureHelper.RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
            }
            catch (Exception)
            {
                // Errors other than SqlException are marked failed and rethrown unchanged.
                failed = true;
                throw;
            }
            finally
            {
                if (conn != null) conn.Close();
                // The result set is ended only after a successful read loop. If the connection
                // never opened, no results were started and this is skipped.
                if (SqlContext.Pipe.IsSendingResults && !failed)
                    SqlContext.Pipe.SendResultsEnd();
            }
        }

        /// <summary>
        /// Builds the record layout from the columns GetColumns returns. The name comes from
        /// SqlHelper.Build on the enum value, and the type and length come from the ColumnAttribute
        /// on its enum field. A column without that attribute is left out. For Decimal, MaxLength
        /// is used as the precision with scale 0, and a Decimal with no MaxLength adds no field.
        /// For "User" the record has one field, for UserName.
        /// </summary>
        private static SqlDataRecord CreateDataRecord(string groupBy)
        {
            // Create the structure of the record interactively
            var sqlRecords = new List<SqlMetaData>();
            Enum[] columns = GetColumns(groupBy);
            foreach (var column in columns)
            {
                // Reflection finds the enum member's field by its name so the attributes declared
                // on that member can be read.
                FieldInfo columnInfo = column.GetType().GetField(column.ToString());
                var attribute = Attribute.GetCustomAttribute(columnInfo, typeof (ColumnAttribute)) as ColumnAttribute;
                if (attribute != null)
                {
                    if (attribute.Type == SqlDbType.Decimal)
                    {
                        if (attribute.MaxLength != null)
                        {
                            sqlRecords.Add(new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type,
                                (byte) attribute.MaxLength, 0));
                        }
                    }
                    else
                    {
                        sqlRecords.Add(attribute.MaxLength != null
                            ? new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type, attribute.MaxLength.Value)
                            : new SqlMetaData(SqlHelper.Build(column).Trim(), attribute.Type));
                    }
                }
            }
            return new SqlDataRecord(sqlRecords.ToArray());
        }

        /// <summary>
        /// Copies values by position for as many fields as the record has. It relies on the query
        /// projecting its columns in the same order and with compatible types as CreateDataRecord.
        /// Any extra reader columns are ignored. Each value and its runtime type are traced.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record, SqlConnection conn)
        {
            int numRecordField = record.FieldCount;

            SqlTrace.Trace(conn, "numRecordField = {0}", numRecordField);

            var allValues = new object[numRecordField];
            for (int iRecord = 0; iRecord < numRecordField; iRecord++)
            {
                allValues[iRecord] = reader[iRecord];
                SqlTrace.Trace(conn, "iRecord={0} value={1} type={2}", iRecord, allValues[iRecord],
                    allValues[iRecord].GetType());
            }
            record.SetValues(allValues);
        }

        /// <summary>
        /// Pairs each position with its column from GetColumns, for example {0: UserName} for
        /// "User" and {0: MachineName} otherwise. Execute uses this map to label the procedure's
        /// result columns.
        /// </summary>
        private static Dictionary<int, Enum> GetOrdinalToColumnMap(string groupBy)
        {
            // Map ordinal to Enum which is defined in each query
            var ordinalToColumnMap = new Dictionary<int, Enum>();
            Enum[] columns = GetColumns(groupBy);
            for (int i = 0, max = columns.Length; i < max; ++i)
            {
                ordinalToColumnMap[i] = columns[i];
            }

            return ordinalToColumnMap;
        }

        /// <summary>
        /// Carries the report arguments for Execute. The audit store id is not part of it, because
        /// Execute looks that id up from AuditDatabaseId.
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

            public Input(string user, string machine, string runAsUser, string timeSql,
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
        /// Because this is an iterator, neither the lookups nor the query run until enumeration
        /// starts. The connection stays open until enumeration finishes or the enumerator is
        /// disposed. It first finds the audit store database by id to get its store id and throws
        /// if nothing is found. It then confirms that store exists, and only then calls the stored
        /// procedure.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(string connectionString, Input input)
        {
            int auditStoreId = -1;

            #region Read Input

            Int32 auditDatabaseId = input.AuditDatabaseId;
            Dictionary<int, Enum> ordinalToColumnMap = GetOrdinalToColumnMap(input.GroupBy);

            #endregion

            #region Query

            AuditStoreDatabaseGetByIdV1.Output auditStoreDatabase =
                StoredProcedure<AuditStoreDatabaseGetByIdV1, AuditStoreDatabaseGetByIdV1.Input,
                    AuditStoreDatabaseGetByIdV1.Output, AuditStoreDatabaseGetByIdV1.Variables>.ExecuteNonQuery(
                        connectionString,
                        new AuditStoreDatabaseGetByIdV1.Input(auditDatabaseId));

            // A count of zero means no audit store database has that id. The id is put in the
            // message.
            if (auditStoreDatabase.Count <= 0)
            {
                string result =
                    string.Format(
                        "Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}",
                        auditDatabaseId);
                throw new Exception(result);
            }

            // This lookup confirms the store exists before the report is run. Only its Count is
            // checked.
            AuditStoreGetByIdV3.Output auditStore =
                StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output,
                    AuditStoreGetByIdV3.Variables>.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(
                        auditStoreDatabase.AuditStoreId));

            if (auditStore.Count <= 0)
            {
                string result =
                    string.Format(
                        "Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}",
                        auditStoreDatabase.AuditStoreId);
                throw new Exception(result);
            }

            auditStoreId = auditStoreDatabase.AuditStoreId;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // The procedure is called by the name given in its SqlProcedure attribute.
                using (SqlCommand cmd = SqlHelper.CreateCommand(conn, "GroupByMonitoredCommandReportQuery", true))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // These parameter names follow the stored procedure's argument names, and
                    // AddWithValue infers each SQL type from the .NET value.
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
                        while (reader.Read())
                        {
                            // Each row is turned into an output using the map, so the values are
                            // labelled with the same grouped column that the server projected.
                            yield return QueryRun.Output.CreateFromQueryRunResult2(ordinalToColumnMap, reader);
                        }
                    }
                }
            }

            #endregion
        }
    }
}
